/*
 * Shows a dialog with a single text entry and returns the typed text. Prepare fills the title,
 * message, initial value, placeholder and view type from the parameter, and the positive action is
 * enabled only while Value holds non-whitespace text. Confirming completes the awaited result with
 * an EntryTextResult and navigates back, while cancelling puts the result into the canceled state.
 */
using System.Threading.Tasks;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Presentation.Navigation.Parameters;
using SkillReporter.Core.Presentation.Navigation.Results;
using SkillReporter.Core.Presentation.ViewModels.Base;

namespace SkillReporter.Core.Presentation.Dialogs
{
    public class EntryTextViewModel : BaseDialogViewModel<EntryTextParameter, EntryTextResult>
    {
        private string _value;

        public override string AnalyticsTitle => "Entry Text View";

        public string Value
        {
            get => _value;
            set
            {
                if (string.Equals(_value, value, System.StringComparison.Ordinal))
                    return;

                // Raising CanExecuteChanged makes the bound confirm command re-query
                // CanPositiveTap after each edit, and the extra notification refreshes bindings to
                // the flag itself.
                SetProperty(ref _value, value);
                PositiveTapCommand.RaiseCanExecuteChanged();
                RaisePropertyChanged(() => CanPositiveTap);
            }
        }

        private string _placeholder;

        public string Placeholder
        {
            get => _placeholder;
            private set
            {
                if (string.Equals(_placeholder, value, System.StringComparison.Ordinal))
                    return;

                _placeholder = value;
                RaisePropertyChanged(() => Placeholder);
            }
        }

        /// <summary>
        /// Lets the view hide the message area when the parameter gave no usable text.
        /// </summary>
        public bool IsMessageAvailable => !string.IsNullOrWhiteSpace(Message);

        private AlertObjectViewType? _alertObjectViewType;

        public AlertObjectViewType? AlertObjectViewType
        {
            get => _alertObjectViewType;
            private set
            {
                if (_alertObjectViewType == value)
                    return;

                _alertObjectViewType = value;
                RaisePropertyChanged(() => AlertObjectViewType);
            }
        }

        /// <summary>
        /// Whitespace-only input counts as empty, so "  " keeps the confirm action disabled.
        /// </summary>
        public override bool CanPositiveTap => !string.IsNullOrWhiteSpace(Value);

        public override void Prepare(EntryTextParameter parameter)
        {
            Title = parameter.Title;
            Message = parameter.Message;
            Value = parameter.Value;
            Placeholder = parameter.Placeholder;
            AlertObjectViewType = parameter.AlertObjectViewType;
        }

        protected override void OnNegativeTap()
        {
            base.OnNegativeTap();

            // Cancelling instead of setting a result means an awaiting caller sees a canceled
            // task; navigation back is started without being awaited.
            CloseCompletionSource.TrySetCanceled();

            GoBack.ExecuteAsync().Forget();
        }

        protected override Task OnPositiveTapAsync()
        {
            base.OnPositiveTapAsync();

            // Only the first result is kept; a tap after the dialog already completed is ignored.
            if (!CloseCompletionSource.TrySetResult(new EntryTextResult(Value)))
                return Task.CompletedTask;

            return GoBack.ExecuteAsync();
        }
    }
}
