/*
 * Base for dialog view models: holds a bindable message and exposes positive and negative commands
 * whose default handlers only record a click analytics event, for derived dialogs to override and
 * extend.
 */
using MvvmCross.Commands;
using SkillReporter.Core.Services.Analytics;
using System.Threading.Tasks;

namespace SkillReporter.Core.Presentation.ViewModels.Base
{
    ///<inheritdoc cref="BaseViewModel"/>
    public abstract class BaseDialogViewModel : BaseViewModel
    {
        private string _message;
        public virtual string Message
        {
            get => _message;
            set
            {
                // Compares the text ordinally, so assigning the same text again raises no change
                // notification.
                if (string.Equals(_message, value))
                    return;

                _message = value;
                RaisePropertyChanged(() => Message);
            }
        }

        public virtual bool CanPositiveTap => true;
        public MvxAsyncCommand PositiveTapCommand { get; }
        public MvxCommand NegativeTapCommand { get; }

        public BaseDialogViewModel()
        {
            // CanPositiveTap is read as the command's can-execute check, so overriding it can
            // disable the positive button.
            PositiveTapCommand = new MvxAsyncCommand(OnPositiveTapAsync, () => CanPositiveTap);
            NegativeTapCommand = new MvxCommand(OnNegativeTap);
        }

        protected virtual Task OnPositiveTapAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, Zalrevel.Events.Models.Enums.InteractionType.Click, "Positive Button");
            return Task.CompletedTask;
        }

        protected virtual void OnNegativeTap()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, Zalrevel.Events.Models.Enums.InteractionType.Click, "Negative Button");
        }
    }
}
