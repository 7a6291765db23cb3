using AutoMapper;
using MvvmCross;
using MvvmCross.ViewModels;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Infrastructure.Mapper;
using SkillReporter.Core.Presentation.Navigation;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.Audio;
using SkillReporter.Core.Services.Database;
using SkillReporter.Core.Services.Dialogs;
using SkillReporter.Core.Services.EnvironmentConfiguration;
using SkillReporter.Core.Services.Firmware;
using SkillReporter.Core.Services.Guidelines;
using SkillReporter.Core.Services.Manikins;
using SkillReporter.Core.Services.Manikins.Aed;
using SkillReporter.Core.Services.Network;
using SkillReporter.Core.Services.Runtime;
using SkillReporter.Core.Services.Secure;
using SkillReporter.Core.Services.Sessions;
using SkillReporter.Core.Services.Settings;
using Acr.UserDialogs;
using MvvmCross.IoC;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;

namespace SkillReporter.Core
{
    public class App : MvxApplication
    {
        public override void Initialize()
        {
            // App Center is started before any service is registered, so crashes raised while the
            // container is being filled are already reported.
            InitializeAppCenter();

            // Registered as the existing static instance rather than constructed, so code that
            // uses CrashAnalyticsService.Instance directly and code that resolves the interface
            // share one object.
            Mvx.IoCProvider.RegisterSingleton<ICrashAnalyticsService>(CrashAnalyticsService.Instance);

            // mapper
            Mvx.IoCProvider.RegisterType(typeof(IMapper), () => new Mapper(MapperConfigurationProvider.GetConfiguration()));

            // services
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISettingService, SettingService>();
            // Lazy singletons are built on first resolve, so the order of these lines does not
            // decide construction order; dependencies are resolved when needed.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IRuntimeValuesService, RuntimeValuesService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IDatabaseService, DatabaseService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<INavigationService, NavigationService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IDialogService, DialogService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IManikinsService, ManikinsService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IGuidelinesService, GuidelinesService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISessionsService, SessionsService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IApiService, ApiService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IFirmwareService, FirmwareService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IAedBroadcasteService, AedBroadcasteService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISecureService, SecureService>();
            Mvx.IoCProvider.RegisterSingleton(UserDialogs.Instance);
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IAudioPlayerService, AudioPlayerService>();

            RegisterCustomAppStart<AppStart>();
        }

        private void InitializeAppCenter()
        {
            // init app center crash analytics
            var environmentService = Mvx.IoCProvider.Resolve<IEnvironmentConfigurationService>();
            // On a platform other than Android, iOS or UWP the id stays empty and App Center is
            // still started with it.
            var appCenterId = string.Empty;
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                appCenterId = environmentService.Configuration.AndroidAppCenterIdRelease;
            }
            else if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                appCenterId = environmentService.Configuration.IOSAppCenterIdRelease;
            }
            else if (DeviceInfo.Platform == DevicePlatform.UWP)
            {
                appCenterId = environmentService.Configuration.UWPAppCenterIdRelease;
            }

            // Both Analytics and Crashes start under the same id chosen above for the current
            // platform.
            AppCenter.Start(appCenterId, typeof(Analytics), typeof(Crashes));
        }
    }
}
