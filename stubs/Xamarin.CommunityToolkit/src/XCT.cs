// Stand-in for Xamarin.CommunityToolkit.Helpers.XCT: its internal Init, which the app calls
// through its XCTInitCaller copies only so that their assemblies reference the toolkit (XamlC
// resolves the xct: XAML namespace only in assemblies so referenced).
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Zalrevel.Life.Charts")]
[assembly: InternalsVisibleTo("SkillReporter.Forms")]

namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        internal static void Init()
        {
        }
    }
}
