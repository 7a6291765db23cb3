// Stand-in for Mono.Android's Activity, Bundle and permission result types: the screen the app runs
// in (created by the phone host), and the plain types the plugins' Init calls and Xamarin.Essentials'
// permission results take.
namespace Android.App
{
    public class Activity : Android.Content.Context
    {
        /// <summary>Called by the phone (the host) when it creates the activity.</summary>
        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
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
