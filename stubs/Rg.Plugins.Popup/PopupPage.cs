// Stand-in for Rg.Plugins.Popup's PopupPage: a page shown above the app's pages through PopupNavigation.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
    }
}
