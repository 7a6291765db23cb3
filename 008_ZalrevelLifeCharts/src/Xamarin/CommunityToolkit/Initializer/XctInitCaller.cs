using Xamarin.CommunityToolkit.Helpers;

namespace Xamarin.CommunityToolkit.Initializer
{
	/// <summary>
	/// This internal class allows us to call Xamarin.CommunityToolkit internal Init() method without breaking
	/// the Xamarin.CommunityToolkit issue: https://github.com/xamarin/XamarinCommunityToolkit/issues/296
	/// </summary>
	/// <remarks>It was not possible to call the Init() directly because it is internal only
	/// </remarks>
	internal sealed class XCTInitCaller
	{
		/// <summary>
		/// Starts the toolkit through its internal XCT.Init.
		/// </summary>
		public void CallInit()
		{
			XCT.Init();
		}
	}
}
