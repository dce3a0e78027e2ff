// Stand-in for Xamarin.CommunityToolkit's XCT.Init, and for the Animations namespace the app imports and
// does not use. Calling Init loads this assembly, which XAML parsed at run time needs before it looks up
// the toolkit's XAML namespace.
namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        public static void Init()
        {
        }
    }
}

namespace Xamarin.CommunityToolkit.Animations
{
    internal static class NamespaceHolder
    {
    }
}
