/*
 * Wraps the community toolkit's Init call in an instance method.
 */
namespace Xamarin.CommunityToolkit.Initializer
{
    internal sealed class XCTInitCaller
    {
        public void CallInit() => Xamarin.CommunityToolkit.Helpers.XCT.Init();
    }
}
