// Stand-in for MvvmCross.Forms' Android setup and activity: they fill the IoC container, run the core
// application's Initialize, create the Xamarin.Forms application and start the app.
using Android.App;
using Android.OS;
using MvvmCross.Base;
using MvvmCross.Forms.Core;
using MvvmCross.Forms.Platforms.Android.Core;
using MvvmCross.Forms.Presenters;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Android;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Android
{
    public interface IMvxAndroidCurrentTopActivity
    {
        Activity Activity { get; }
    }
}

namespace MvvmCross.Forms.Platforms.Android.Core
{
    public class MvxFormsAndroidSetup<TApplication, TFormsApplication> : IMvxFormsViewPresenter, IMvxAndroidCurrentTopActivity
        where TApplication : class, IMvxApplication, new()
        where TFormsApplication : Xamarin.Forms.Application, new()
    {
        private TFormsApplication formsApplication;

        /// <summary>The activity on top: the one that ran the setup, or the last one created after it.</summary>
        public Activity Activity { get; set; }

        /// <summary>Created on first use, once Xamarin.Forms is initialised.</summary>
        public Xamarin.Forms.Application FormsApplication => formsApplication ??= new TFormsApplication();

        /// <summary>
        /// Platform registrations (InitializeFirstChance), the core application's Initialize, then the
        /// presenter and the navigation service.
        /// </summary>
        public virtual void Initialize(Activity activity)
        {
            Activity = activity;
            var ioc = MvxIoCProvider.Initialize();
            InitializeFirstChance();

            var application = new TApplication();
            ioc.RegisterSingleton<IMvxApplication>(application);
            application.Initialize();

            ioc.RegisterSingleton<IMvxViewPresenter>(CreateFormsPagePresenter(this));
            ioc.RegisterSingleton<IMvxViewModelLoader>(new MvxViewModelLoader());
            ioc.LazyConstructAndRegisterSingleton<IMvxNavigationService, MvxNavigationService>();
        }

        protected virtual void InitializeFirstChance()
        {
            MvxMainThreadDispatcher.Instance = new MvxFormsMainThreadDispatcher();
            Mvx.IoCProvider.RegisterSingleton<IMvxAndroidCurrentTopActivity>(this);
            Mvx.IoCProvider.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
        }

        protected virtual IMvxFormsPagePresenter CreateFormsPagePresenter(IMvxFormsViewPresenter viewPresenter) =>
            new MvxFormsPagePresenter(viewPresenter);
    }
}

namespace MvvmCross.Forms.Platforms.Android.Views
{
    /// <summary>
    /// The app's activity: on creation it runs the setup (once per process), initialises Xamarin.Forms,
    /// loads the Forms application and starts the app (IMvxAppStart).
    /// </summary>
    public abstract class MvxFormsAppCompatActivity<TSetup, TApplication, TFormsApplication> : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
        where TSetup : MvxFormsAndroidSetup<TApplication, TFormsApplication>, new()
        where TApplication : class, IMvxApplication, new()
        where TFormsApplication : Xamarin.Forms.Application, new()
    {
        private static TSetup setup;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (setup == null)
                (setup = new TSetup()).Initialize(this);
            setup.Activity = this;

            InitializeForms(savedInstanceState);
            LoadApplication(setup.FormsApplication);
            Mvx.IoCProvider.Resolve<IMvxAppStart>().StartAsync().ContinueWith(
                task => System.Console.Error.WriteLine($"App start failed: {task.Exception}"),
                System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
        }

        protected virtual void InitializeForms(Bundle bundle)
        {
            Xamarin.Forms.Forms.Init(this, bundle);
        }
    }
}
