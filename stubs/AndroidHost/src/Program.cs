// The phone: loads the app's assembly, starts its [Application] class and MainLauncher activity on
// the phone's UI thread as Android does (OnCreate, OnStart, OnResume), then reads commands from
// standard input, one a line, runs them on the UI thread and prints the screen after each. At the end
// of input the activity is paused, stopped and destroyed, and the phone exits.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using System.Threading;
using Android.App;
using Xamarin.Forms.Platform.Android;

namespace AndroidHost
{
    public static class Program
    {
        private const string Usage = "usage: AndroidHost [--app <assembly path or name>] [--data <app data folder>]";
        private const string Commands = "screen | tap <text> | type <field> <text> | select <item> | back | wait <ms> | snapshot <folder> | " + DeviceCommands.Help;

        private static UiThread ui;
        private static Activity activity;

        public static int Main(string[] args)
        {
            var app = "SkillReporter.App.Droid";
            for (var i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--app" when i + 1 < args.Length:
                        app = args[++i];
                        break;
                    case "--data" when i + 1 < args.Length:
                        // Xamarin.Essentials has no HostFolder, since Android fixes where an app's
                        // data lives; this stub lets the folder be chosen with --data.
                        Xamarin.Essentials.FileSystem.HostFolder = Path.GetFullPath(args[++i]);
                        break;
                    default:
                        Console.Error.WriteLine(Usage);
                        return 2;
                }
            }

            // Android's LocalApplicationData is the app's files folder (the database, exported files): here under --data.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Xamarin.Essentials.FileSystem.AppDataDirectory);
            HttpRequests.Watch();
            ui = new UiThread();
            Android.App.Application.SynchronizationContext = ui;
            // Xamarin.Essentials' MainThread has no settable dispatcher and posts to Android's
            // main looper; in this stub it runs work on the host's UiThread.
            Xamarin.Essentials.MainThread.Dispatcher = ui;
            Console.WriteLine($"[phone] app data in {Xamarin.Essentials.FileSystem.HostFolder}");

            try
            {
                ui.Run(() => Start(LoadApp(app)));
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"[phone] the app did not start: {(e is FileNotFoundException ? e.Message : e.ToString())}");
                return 1;
            }
            Show();

            string line;
            while (!activity.IsFinishing && (line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                Console.WriteLine($"> {line}");
                var space = line.IndexOf(' ');
                var verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
                var argument = space < 0 ? "" : line.Substring(space + 1).Trim();
                try
                {
                    var message = Run(verb, argument);
                    if (message != null)
                        Console.WriteLine($"[phone] {message}");
                }
                catch (Exception e)
                {
                    Console.WriteLine($"[phone] {verb} failed: {(e is ArgumentException || e is FormatException || e is IndexOutOfRangeException ? e.Message : e.ToString())}");
                }
                Show();
            }

            ui.Run(() =>
            {
                Call("OnPause");
                Call("OnStop");
                Call("OnDestroy");
            });
            ui.Settle();
            Console.WriteLine("[phone] the app was closed");
            return 0;
        }

        private static string Run(string verb, string argument)
        {
            switch (verb)
            {
                case "screen":
                    return null;
                case "tap":
                    return ui.Run(() => Screen.Tap(argument));
                case "type":
                    return ui.Run(() => Screen.Type(argument));
                case "select":
                    return ui.Run(() => Screen.Select(argument));
                case "back":
                    ui.Run(() =>
                    {
                        if (!Screen.ClosePickerDialog())
                            activity.OnBackPressed();
                    });
                    return null;
                case "wait":
                    Thread.Sleep(int.Parse(argument));
                    return null;
                case "snapshot":
                    ui.Settle();
                    var files = ui.Run(() => Screen.Snapshot(argument).ToList());
                    return files.Count == 0 ? "no canvas on screen" : "saved " + string.Join(", ", files);
                default:
                    return DeviceCommands.Run(verb, argument, ui) ? null : $"unknown command '{verb}'; commands: {Commands}";
            }
        }

        /// <summary>Lets the app finish what the last command started, brings the screen up to date and prints it.</summary>
        private static void Show()
        {
            ui.Settle();
            ui.Run(() => Platform.Current?.Update());
            ui.Settle();
            Console.WriteLine(ui.Run(() => Platform.Current == null ? "(no screen)" : Screen.Print()));
        }

        /// <summary>The app's assembly from a path, else by name; its other assemblies (and native libraries) are looked for beside it.</summary>
        private static Assembly LoadApp(string app)
        {
            var directory = File.Exists(app) ? Path.GetDirectoryName(Path.GetFullPath(app)) : AppContext.BaseDirectory;
            AssemblyLoadContext.Default.Resolving += (context, name) =>
            {
                var path = Path.Combine(directory, name.Name + ".dll");
                return File.Exists(path) ? context.LoadFromAssemblyPath(path) : null;
            };
            AssemblyLoadContext.Default.ResolvingUnmanagedDll += (assembly, name) =>
            {
                var path = Path.Combine(directory, "runtimes", RuntimeInformation.RuntimeIdentifier, "native", (name.StartsWith("lib") ? name : "lib" + name) + ".so");
                return File.Exists(path) ? NativeLibrary.Load(path) : IntPtr.Zero;
            };
            return File.Exists(app) ? AssemblyLoadContext.Default.LoadFromAssemblyPath(Path.GetFullPath(app)) : Assembly.Load(new AssemblyName(app));
        }

        /// <summary>As Android starts an app: its Application class (if it declares one), then the MainLauncher activity.</summary>
        private static void Start(Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }

            var applicationType = types.FirstOrDefault(t => t.IsDefined(typeof(ApplicationAttribute)) && typeof(Android.App.Application).IsAssignableFrom(t));
            if (applicationType != null)
            {
                var application = (Android.App.Application)Activator.CreateInstance(applicationType);
                Android.App.Application.Context = application;
                application.OnCreate();
            }

            var activityType = types.FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException($"{assembly.GetName().Name} has no activity with MainLauncher = true");
            activity = (Activity)Activator.CreateInstance(activityType);
            Call("OnCreate", new object[] { null });
            Call("OnStart");
            Call("OnResume");
            activity.OnWindowFocusChanged(true);
        }

        /// <summary>Calls one of the activity's lifecycle methods, as Android does.</summary>
        private static void Call(string method, params object[] arguments)
        {
            try
            {
                typeof(Activity).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(activity, arguments);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }
}
