/*
 * Shows a general alert dialog and reports which button closed it. Prepare copies the navigation
 * parameter into bindable properties, then Initialize wraps each configured bold phrase in the
 * message with HTML bold tags. AlertType drives three derived flags that decide whether a negative
 * button is available and which button is coloured red. A positive or negative tap first completes
 * CloseCompletionSource with a matching DialogResult and then navigates back, so the caller
 * awaiting the result sees the choice.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Commands;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Presentation.Navigation.Parameters;
using SkillReporter.Core.Presentation.Navigation.Results;
using SkillReporter.Core.Presentation.ViewModels.Base;

namespace SkillReporter.Core.Presentation.Dialogs
{
    public class DialogViewModel : BaseDialogViewModel<DialogParameter, DialogResult>
    {
        #region Fields

        /// <summary>
        /// Tags wrapped around bold phrases; the start tag's length is also used to shift the
        /// position of the closing tag.
        /// </summary>
        private const string StartBoldHtmlTag = "<b>";
        private const string EndBoldHtmlTag = "</b>";

        private string _acceptText;
        private string _cancelText;
        private string[] _boldText;

        #endregion

        #region Properties

        public override string AnalyticsTitle => "Dialog View";

        public virtual string AcceptText
        {
            get => _acceptText;
            set
            {
                if (string.Equals(_acceptText, value, StringComparison.Ordinal))
                    return;

                _acceptText = value;
                RaisePropertyChanged(() => AcceptText);
            }
        }

        public virtual string Canceltext
        {
            get => _cancelText;
            set
            {
                if (string.Equals(_cancelText, value, StringComparison.Ordinal))
                    return;

                _cancelText = value;
                RaisePropertyChanged(() => Canceltext);
            }
        }

        public string[] BoldText
        {
            get => _boldText;
            set
            {
                // Arrays are compared by reference, so assigning a new array with the same
                // contents still raises a change.
                if (Equals(_boldText, value))
                    return;

                _boldText = value;
                RaisePropertyChanged(() => BoldText);
            }
        }

        private AlertType _alertType;

        public AlertType AlertType
        {
            get => _alertType;
            set
            {
                if (_alertType == value)
                    return;

                _alertType = value;
                // The three derived flags have no setters of their own, so a change of type must
                // announce them here for bindings to refresh.
                RaisePropertyChanged(() => IsNegativeAvailable);
                RaisePropertyChanged(() => IsNegativeRed);
                RaisePropertyChanged(() => IsPositiveRed);
                RaisePropertyChanged(() => AlertType);
            }
        }

        private AlertObjectViewType? _alertObjectViewType;

        public AlertObjectViewType? AlertObjectViewType
        {
            get => _alertObjectViewType;
            set
            {
                if (_alertObjectViewType == value)
                    return;

                _alertObjectViewType = value;
                RaisePropertyChanged(() => AlertObjectViewType);
            }
        }

        /// <summary>
        /// True only for these four types and false for any other.
        /// </summary>
        public bool IsNegativeAvailable => AlertType == AlertType.SingOut || AlertType == AlertType.Confirm || AlertType == AlertType.Warning || AlertType == AlertType.Prompt;
        public bool IsNegativeRed => AlertType == AlertType.Warning;
        public bool IsPositiveRed => AlertType == AlertType.Confirm || AlertType == AlertType.SingOut;

        #endregion

        public override void Prepare(DialogParameter parameter)
        {
            Title = parameter.Title;
            Message = parameter.Message;
            AcceptText = parameter.AcceptText;
            Canceltext = parameter.Canceltext;
            AlertType = parameter.AlertType;
            BoldText = parameter.BoldText;
            AlertObjectViewType = parameter.AlertObjectViewType;
        }

        /// <summary>
        /// MvvmCross calls Prepare before Initialize, so Message and BoldText are already set when
        /// the bold markup is applied.
        /// </summary>
        public override Task Initialize()
        {
            InitializeBoldHtmlText();

            return base.Initialize();
        }

        protected override Task OnPositiveTapAsync()
        {
            base.OnPositiveTapAsync();

            // TrySetResult leaves an earlier result in place if the dialog has already completed.
            CloseCompletionSource.TrySetResult(new DialogResult(ResultAlertType.Positive));

            return GoBack.ExecuteAsync();
        }

        protected override void OnNegativeTap()
        {
            base.OnNegativeTap();

            CloseCompletionSource.TrySetResult(new DialogResult(ResultAlertType.Negative));

            GoBack.Execute();
        }

        private void InitializeBoldHtmlText()
        {
            if ((BoldText == null) || BoldText?.Length == 0)
                return;

            foreach (var bold in BoldText)
            {
                // Only the first occurrence of each phrase is wrapped, and phrases that are not
                // found are skipped. Example: in "Delete file now" the phrase "file" is at index
                // 7, so "<b>" goes in at 7 and "</b>" at 7 + 4 + 3 = 14, giving "Delete
                // <b>file</b> now".
                var index = Message.IndexOf(bold);

                if (index == -1)
                    continue;

                Message = Message.Insert(index, StartBoldHtmlTag)
                    .Insert(index + bold.Length + StartBoldHtmlTag.Length, EndBoldHtmlTag);
            }
        }
    }
}
