/*
 * Backs a what's-new screen. Three text properties pick platform-specific resource strings, and
 * two async commands each log a tap event under AnalyticsTitle. One command opens an external page
 * in the browser and the other navigates to the main screen. Building the view model already marks
 * the screen as shown in settings.
 */
using System.Threading.Tasks;
using Zalrevel.Events.Models.Enums;
using MvvmCross.Commands;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Presentation.ViewModels.Base;
using SkillReporter.Core.Services;
using SkillReporter.Core.Services.Analytics;
using Xamarin.Essentials;

namespace SkillReporter.Core.Presentation.ViewModels
{
    public class WhatsNewViewModel : BaseViewModel
    {
        public override string AnalyticsTitle => "Whats New";

        public string GuidelineSupportText
        {
            get
            {
                // On every platform except UWP, the resource mask is filled with AedTrainerLabel;
                // UWP gets a fixed guideline string instead. The two properties below follow the
                // same split.
                if (DeviceInfo.Platform != DevicePlatform.UWP)
                    return string.Format(Resources.WhatsNewView_Aed_Trainer_Support_Mask, AedTrainerLabel);
                return Resources.WhatsNewView_Guideline_Support;
            }
        }

        public string GuidelineSupportDescription
        {
            get
            {
                if (DeviceInfo.Platform != DevicePlatform.UWP)
                    return string.Format(Resources.WhatsNewView_Aed_Trainer_Support_Mask_Description_Mask, AedTrainerLabel);
                return Resources.WhatsNewView_Guideline_Support_Description;
            }
        }

        public string DeviceManagementDescription
        {
            get
            {
                if (DeviceInfo.Platform != DevicePlatform.UWP)
                    return string.Format(Resources.WhatsNewView_In_App_Remote_Description_Mask, AedTrainerLabel);
                return Resources.WhatsNewView_Device_Management_Description;
            }
        }

        public MvxAsyncCommand ContinueCommand { get; }
        public MvxAsyncCommand ReadMoreCommand { get; }
        
        public WhatsNewViewModel()
        {
            // This is set in the constructor, before any command runs, so leaving the screen
            // without tapping either button still counts as shown.
            SettingService.HasWhatsNewShown = true;
            ContinueCommand = new MvxAsyncCommand(OnContinueAsync);
            ReadMoreCommand = new MvxAsyncCommand(OnReadMoreAsync);
        }

        private Task OnReadMoreAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Tap, "What Is New Read More Button");
            // SystemPreferred lets the platform choose between an in-app and a system browser.
            return Browser.OpenAsync("https://www.manufacturer.example/aedtrainer/", BrowserLaunchMode.SystemPreferred);
        }

        private Task OnContinueAsync()
        {
            AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Tap, "What Is New Continue Button");
            // The navigation task is returned, so the command awaits it.
            return NavigationService.NavigateMainAsync();
        }
    }
}
