// Stand-in for Mono.Android's Activity, Bundle and permission result types: the screen the app runs
// in (created by the phone host, which calls its lifecycle methods as Android does), and the plain
// types the plugins' Init calls and Xamarin.Essentials' permission results take.
namespace Android.App
{
    public class Activity : Android.Content.Context
    {
        /// <summary>The activity last created: the one on the screen.</summary>
        internal static Activity Foreground { get; private set; }

        public Activity()
        {
            Foreground = this;
        }

        /// <summary>True once the activity has been asked to finish (e.g. back on the first page).</summary>
        public bool IsFinishing { get; private set; }

        public string Title { get; set; }

        /// <summary>Called by the phone (the host) when it creates the activity.</summary>
        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual void OnWindowFocusChanged(bool hasFocus)
        {
        }

        /// <summary>The user answered the permission request the activity made.</summary>
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }

        /// <summary>The back button: by default the activity finishes.</summary>
        public virtual void OnBackPressed()
        {
            Finish();
        }

        public void Finish()
        {
            IsFinishing = true;
        }
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }
}
