// Stand-in for Xamarin.Forms' Android platform services: Forms.Init installs them. The UI thread is
// the phone's (Android.App.Application.SynchronizationContext, set by the host), timers and the
// animation ticker post to it, named font sizes and native sizes are Android's, the screen is the
// simulated phone's display.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            if (IsInitialized)
                return;

            Device.PlatformServices = new AndroidPlatformServices(global::Android.App.Application.SynchronizationContext);
            Device.Info = new AndroidDeviceInfo();
            Device.SetIdiom(Xamarin.Essentials.DeviceInfo.Idiom == Xamarin.Essentials.DeviceIdiom.Tablet ? TargetIdiom.Tablet : TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    internal sealed class AndroidPlatformServices : IPlatformServices
    {
        private static readonly HashSet<Timer> Timers = new HashSet<Timer>();
        private readonly SynchronizationContext uiThread;

        public AndroidPlatformServices(SynchronizationContext uiThread)
        {
            this.uiThread = uiThread;
        }

        public bool IsInvokeRequired => uiThread != null && SynchronizationContext.Current != uiThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light here, while Xamarin.Forms on Android follows the phone's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        /// <summary>Queued to the UI thread, as Android's main looper does (inline when there is no UI thread).</summary>
        public void BeginInvokeOnMainThread(Action action)
        {
            if (uiThread == null)
                action();
            else
                uiThread.Post(_ => action(), null);
        }

        public Ticker CreateTicker() => new AndroidTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        /// <summary>Android's text sizes in dp.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return useOldSizes ? 17 : 18;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default:
                    return typeof(Entry).IsAssignableFrom(targetElementType) || typeof(Editor).IsAssignableFrom(targetElementType) ? 18 : 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
                return new MemoryStream(await client.GetByteArrayAsync(uri, cancellationToken));
        }

        /// <summary>
        /// Throws here, while Xamarin.Forms on Android returns the app's isolated store.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() =>
            throw new NotSupportedException("The phone stand-in keeps no isolated storage.");

        /// <summary>
        /// Only printed here; Xamarin.Forms on Android starts an activity to view the URI.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine($"[Browser] open {uri}");

        /// <summary>Calls back on the UI thread after each interval for as long as the callback returns true.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => BeginInvokeOnMainThread(() =>
            {
                if (callback())
                {
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                    return;
                }
                lock (Timers) Timers.Remove(timer);
                timer.Dispose();
            }));
            lock (Timers) Timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => Console.WriteLine("[App] quit requested (Android keeps the app)");

        /// <summary>
        /// What Android's native views would measure: text by its length and size, controls at their
        /// touch size; a plain view takes the space it is offered.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            Size Text(string text, double fontSize, double padX, double padY, double minHeight)
            {
                var width = (text ?? "").Length * fontSize * 0.55 + padX;
                var lines = double.IsInfinity(widthConstraint) || width <= widthConstraint ? 1 : Math.Ceiling(width / widthConstraint);
                return new Size(Math.Min(width, widthConstraint), Math.Max(minHeight, lines * fontSize * 1.2 + padY));
            }

            var size = view switch
            {
                Label label => Text(label.FormattedText?.ToString() ?? label.Text, label.FontSize, 0, 0, 0),
                Button button => Text(button.Text, button.FontSize, 32, 12, 48),
                Entry entry => Text(string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text, entry.FontSize, 8, 12, 48),
                Editor editor => Text(editor.Text ?? editor.Placeholder, editor.FontSize, 8, 12, 48),
                Picker picker => Text(picker.SelectedItem?.ToString() ?? picker.Title, picker.FontSize, 8, 12, 48),
                Switch _ or CheckBox _ or ActivityIndicator _ => new Size(48, 48),
                ProgressBar _ => new Size(double.IsInfinity(widthConstraint) ? 100 : widthConstraint, 4),
                Slider _ => new Size(double.IsInfinity(widthConstraint) ? 100 : widthConstraint, 48),
                _ => new Size(double.IsInfinity(widthConstraint) ? 0 : widthConstraint, double.IsInfinity(heightConstraint) ? 0 : heightConstraint),
            };
            return new SizeRequest(size);
        }
    }

    /// <summary>Animation frames every 16 ms on the UI thread while animations run.</summary>
    internal sealed class AndroidTicker : Ticker
    {
        private Timer timer;

        protected override void EnableTimer()
        {
            timer = new Timer(_ => Device.BeginInvokeOnMainThread(() => SendSignals()), null, 0, 16);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    /// <summary>The simulated phone's screen.</summary>
    internal sealed class AndroidDeviceInfo : DeviceInfo
    {
        private static Xamarin.Essentials.DisplayInfo Display => Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;

        public override Size PixelScreenSize => new Size(Display.Width, Display.Height);

        public override Size ScaledScreenSize => new Size(Display.Width / Display.Density, Display.Height / Display.Density);

        public override double ScalingFactor => Display.Density;
    }

    /// <summary>The Device.Styles text styles, at Android's text appearance sizes.</summary>
    internal sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            Style LabelStyle(double fontSize) => new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = fontSize } } };

            return new ResourceDictionary
            {
                [Device.Styles.TitleStyleKey] = LabelStyle(24),
                [Device.Styles.SubtitleStyleKey] = LabelStyle(16),
                [Device.Styles.BodyStyleKey] = LabelStyle(16),
                [Device.Styles.CaptionStyleKey] = LabelStyle(12),
                [Device.Styles.ListItemTextStyleKey] = LabelStyle(16),
                [Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14),
            };
        }
    }
}
