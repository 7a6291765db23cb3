/*
 * Reports page appearance and disappearance to analytics under the view model's AnalyticsTitle,
 * and hands hardware back presses to the view model's GoBack command.
 */
using MvvmCross.Forms.Views;
using SkillReporter.Core.Presentation.ViewModels.Base;
using SkillReporter.Core.Services.Analytics;

namespace SkillReporter.Forms.Views.Base
{
    public abstract class BaseContentPage<TViewModel> : MvxContentPage<TViewModel>
        where TViewModel : BaseViewModel
    {
        protected override void OnAppearing()
        {
            AnalyticProvider.TrackEvent(ViewModel.AnalyticsTitle);
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            AnalyticProvider.TrackEvent(ViewModel.AnalyticsTitle, Zalrevel.Events.Models.Enums.InteractionType.Touch, eventType: Zalrevel.Events.Models.Enums.EventType.Disappearing);
            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            ViewModel.GoBack?.Execute();

            // Returning true consumes the back press, so the page can leave only through GoBack;
            // if GoBack is null, back does nothing.
            return true;
        }
    }
}
