/*
 * Sets up MvvmCross with Xamarin.Forms on Android, pairing the core App with the Forms App. It
 * registers the platform services in the IoC container during the first-chance stage. It also
 * creates the custom Forms page presenter and registers that same instance so other code can
 * resolve it later.
 */
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.ViewModels;
using MvvmCross.Forms.Presenters;
using MvvmCross.Forms.Platforms.Android.Core;

using SkillReporter.Core;
using SkillReporter.Forms;
using SkillReporter.Core.Services;
using SkillReporter.Core.Services.Files;
using SkillReporter.Core.Services.Runtime;
using SkillReporter.Core.Infrastructure.Permissions;
using SkillReporter.Core.Services.EnvironmentConfiguration;
using SkillReporter.Forms.Presenters;
using SkillReporter.Core.Services.ApplicationServices;
using SkillReporter.Core.Services.ApplicationServices.PhoneAction;
using SkillReporter.App.Droid.Services;
using SkillReporter.App.Droid.DroidPermissions;

namespace SkillReporter.App.Droid
{
    public class Setup : MvxFormsAndroidSetup<Core.App, Forms.App>
    {
        protected override void InitializeFirstChance()
        {
            base.InitializeFirstChance();

            // EnvironmentConfigurationService is built right away, while the lazy registrations
            // build each service on its first resolve and reuse it after that.
            Mvx.IoCProvider.ConstructAndRegisterSingleton<IEnvironmentConfigurationService, EnvironmentConfigurationService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IPhoneActionService, PhoneActionService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IFileService, FileService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IRuntimeValuesService, SkillReporter.Core.Services.Runtime.RuntimeValuesService>();

            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISuspendingService, SuspendingService>();
            // Unlike the singleton calls, RegisterType gives a new BLEPermission for each resolve
            // of BlePermission.
            Mvx.IoCProvider.RegisterType<BlePermission, BLEPermission>();

        }

        protected override IMvxFormsPagePresenter CreateFormsPagePresenter(IMvxFormsViewPresenter viewPresenter)
        {
            var presenter = new SkillReporterMvxFormsPagePresenter(viewPresenter);
            // Registering the instance returned here lets other code resolve the exact presenter
            // the framework uses.
            Mvx.IoCProvider.RegisterSingleton<IMvxFormsPagePresenter>(presenter);

            return presenter;
        }
    }
}
