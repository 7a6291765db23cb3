// Stand-in for Xamarin.CommunityToolkit.Helpers.XCT: its internal Init, which the app calls
// (through its XCTInitCaller) only so that the toolkit assembly is loaded before XAML names it.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Zalrevel.Life.Charts")]

namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        internal static void Init()
        {
        }
    }
}
