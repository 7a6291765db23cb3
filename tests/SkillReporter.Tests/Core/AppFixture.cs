using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.Simulation;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using SkillReporter.Core;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.ApplicationServices;
using SkillReporter.Core.Services.ApplicationServices.PhoneAction;
using SkillReporter.Core.Services.EnvironmentConfiguration;
using SkillReporter.Core.Services.Manikins;
using Xamarin.Essentials;
using Xunit;

namespace SkillReporter.Tests.Core
{
    /// <summary>
    /// The tests that share the app's statics (IoC container, preferences, Bluetooth radio and scanner) run one at a time,
    /// with the Bluetooth and firmware tests.
    /// </summary>
    [CollectionDefinition(Name)]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
        public const string Name = "Radio";
    }

    /// <summary>
    /// The app as 010's Setup and Core's App.Initialize leave it, on a fresh phone (app data in a temp folder):
    /// the platform services 010 registers are the appsettings.json configuration and fakes.
    /// </summary>
    public sealed class AppFixture : IDisposable
    {
        public AppFixture()
        {
            Folder = Directory.CreateTempSubdirectory("skillreporter-tests-").FullName;
            FileSystem.HostFolder = Folder;
            // DatabaseService keeps its file under LocalApplicationData.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Folder);

            // What Forms.Init leaves on the phone: Xamarin.Forms has its platform services.
            Xamarin.Forms.Device.PlatformServices = Fake<Xamarin.Forms.Internals.IPlatformServices>.Create();
            MvxIoCProvider.Initialize();
            Mvx.IoCProvider.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
            Mvx.IoCProvider.ConstructAndRegisterSingleton<IEnvironmentConfigurationService, EnvironmentConfigurationService>();
            Mvx.IoCProvider.RegisterSingleton(Fake<IPhoneActionService>.Create());
            Mvx.IoCProvider.RegisterSingleton(Fake<ISuspendingService>.Create());
            // The pages are not here: navigation is recorded (view model and parameter) instead of shown.
            Mvx.IoCProvider.RegisterSingleton(Fake<IMvxNavigationService>.Create());
            new SkillReporter.Core.App().Initialize();

            // AppStart configures analytics; its client names the settings' Event Hubs address (127.0.0.1, where
            // nothing answers): the app's own CloseClientAsync closes the client before any event, so each event
            // is built and its send fails at once instead of retrying (swallowed by SendEvent).
            AnalyticProvider.Configure();
            AnalyticProvider.CloseClientAsync().GetAwaiter().GetResult();
        }

        public string Folder { get; }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }

        private class EnvironmentConfigurationService : BaseEnvironmentConfigurationService
        {
            public override string ConfigurationJsonName => "appsettings.json";
        }
    }

    /// <summary>Simulated devices as the app's ManikinsService scans them.</summary>
    public static class Scanning
    {
        /// <summary>
        /// Waits (5 s at most, for all of them) until ManikinsService lists the devices in range, refreshing the list as the
        /// screens do; returns the listed manikins and AED trainers in the peripherals' order.
        /// </summary>
        public static async Task<List<ZalrevelDevice>> ScannedAsync(this IManikinsService manikins, params SimulatedPeripheral[] peripherals)
        {
            for (var waited = 0; ; waited += 50)
            {
                manikins.UpdateNewDevicesAsync(ConnectionDeviceType.Ble);
                var scanned = manikins.GetScannedManikins(ConnectionDeviceType.Ble).Concat<ZalrevelDevice>(manikins.GetScannedAedDevices()).ToList();
                var found = peripherals.Select(p => scanned.FirstOrDefault(d => d.Id == p.Address)).ToList();
                if (found.All(d => d != null))
                    return found;
                Assert.True(waited < 5000, "devices not found within 5 s");
                await Task.Delay(50);
            }
        }
    }

    /// <summary>An interface the tests only need present: records each call, answers defaults.</summary>
    public class Fake<T> : DispatchProxy where T : class
    {
        public List<MethodInfo> Calls { get; } = new List<MethodInfo>();

        public List<object[]> Arguments { get; } = new List<object[]>();

        public static T Create() => DispatchProxy.Create<T, Fake<T>>();

        public static Fake<T> Of(T proxy) => (Fake<T>)(object)proxy;

        protected override object Invoke(MethodInfo method, object[] args)
        {
            lock (Calls)
            {
                Calls.Add(method);
                Arguments.Add(args);
            }

            var type = method.ReturnType;
            if (type == typeof(Task))
                return Task.CompletedTask;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
            {
                var result = type.GetGenericArguments()[0];
                return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(result).Invoke(null, new[] { Default(result) });
            }

            return Default(type);
        }

        private static object Default(Type type) =>
            type.IsArray ? Array.CreateInstance(type.GetElementType(), 0) : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
    }
}
