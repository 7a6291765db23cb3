using System;
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using FFImageLoading.Forms.Platform;
using MvvmCross.Forms.Platforms.Android.Views;
using Plugin.CurrentActivity;
using SkillReporter.App.Droid.BroadcastReceivers;

namespace SkillReporter.App.Droid
{
    /// <summary>
    /// The app's start: initialises the libraries that need the activity, then runs Setup, which
    /// starts the core and Forms apps. Tells PhoneActionService when the window regains focus.
    /// </summary>
    [Activity(Label = "SkillReporter", MainLauncher = true)]
    public class MainActivity : MvxFormsAppCompatActivity<Setup, Core.App, Forms.App>, IActivityAction
    {
        private readonly LocationProviderChangedReceiver locationProviderChangedReceiver = new LocationProviderChangedReceiver();

        public event EventHandler<bool> WindowsFocusChanged;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // These Init calls run before base.OnCreate, which runs Setup and starts the apps, so
            // the libraries have the activity first.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            UserDialogs.Init(this);
            Rg.Plugins.Popup.Popup.Init(this);
            CachedImageRenderer.Init(true);

            base.OnCreate(savedInstanceState);

            // Registered after base.OnCreate and unregistered in OnDestroy, so the receiver lives
            // exactly as long as the activity.
            this.RegisterReceiver(locationProviderChangedReceiver, new IntentFilter(LocationManager.ProvidersChangedAction));
        }

        protected override void OnDestroy()
        {
            // Undoes the registration made in OnCreate before the base teardown.
            this.UnregisterReceiver(locationProviderChangedReceiver);
            base.OnDestroy();
        }

        public override void OnWindowFocusChanged(bool hasFocus)
        {
            base.OnWindowFocusChanged(hasFocus);
            // Raised after the base handling, with the new focus state.
            WindowsFocusChanged?.Invoke(this, hasFocus);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            // Xamarin.Essentials needs the result to complete its own permission requests.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>An open popup takes the back button first.</summary>
        public override void OnBackPressed()
        {
            Rg.Plugins.Popup.Popup.SendBackPressed(base.OnBackPressed);
        }
    }
}
