/*
 * Registers the parsing service as a lazily built singleton, then pauses device searching when the
 * app sleeps and restarts it on resume only if it was running before. OnSleep saves the scanner
 * state in a field that OnResume later reads, so the two calls must alternate in that order.
 */
using System.CodeDom.Compiler;
using System.Threading.Tasks;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Services.Manikins;
using SkillReporter.Core.Services.Parsing;
using SkillReporter.Core.Services.Runtime;
using MvvmCross;
using MvvmCross.IoC;
using SkillReporter.Forms.Styles;
using SkillReporter.Forms.Views.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms
{
    public partial class App : Application
    {
        /// <summary>
        /// Set only when the app sleeps; while false, resuming leaves searching off.
        /// </summary>
        private bool isRunningScannerBeforeSuspend;

        public App()
        {
            InitializeComponent();

            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IParsingService, ParsingService>();
        }

        protected override void OnResume()
        {
            base.OnResume();

            ToggleSearchingDevices(true).Forget();
        }

        protected override void OnSleep()
        {
            ToggleSearchingDevices(false).Forget();
            base.OnSleep();
        }

        private Task ToggleSearchingDevices(bool isTurnOn)
        {
            Mvx.IoCProvider.TryResolve(out IManikinsService manikinsService);
            Mvx.IoCProvider.TryResolve(out IRuntimeValuesService runtimeValuesService);
            
            if (isTurnOn)
            {
                return isRunningScannerBeforeSuspend
                    ? manikinsService?.StartSearchingDevicesAsync(runtimeValuesService.ConnectioneType)
                    : Task.CompletedTask;
            }

            // Read before the stop call so the saved state is the one from before suspension; an
            // unresolved manikins service counts as not running.
            isRunningScannerBeforeSuspend = manikinsService?.IsRunning(runtimeValuesService.ConnectioneType) ?? false;

            return manikinsService?.StopSearchingDevicesAsync(runtimeValuesService.ConnectioneType);
        }
    }
}
