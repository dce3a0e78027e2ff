/*
 * Loads the page's XAML layout, then records an App Center analytics event each time the page is
 * constructed.
 */
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms;
namespace JalviFen.Core.Pages.V3
{
    public partial class OTAUpdatePage:ContentPage
    {
        public OTAUpdatePage()
        {
            InitializeComponent();
            Analytics.TrackEvent("OTAUpdatePage Accessed");
        }
    }
}
