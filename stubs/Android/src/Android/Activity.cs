// Stand-in for Mono.Android's Activity and Bundle: the screen the app runs in, created by the phone host.
namespace Android.OS
{
    public class Bundle
    {
    }
}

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
