// Stand-in for Mono.Android's Activity, Bundle and permission result types: plain types the
// plugins' Init calls and Xamarin.Essentials' permission results take.
namespace Android.App
{
    public class Activity : Android.Content.Context
    {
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
