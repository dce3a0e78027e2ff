// Stand-in for Xamarin.CommunityToolkit's XCT.Init. Calling Init loads this assembly, which XAML parsed at
// run time needs before it looks up the toolkit's XAML namespace.
namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        public static void Init()
        {
        }
    }
}
