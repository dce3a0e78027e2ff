/*
 * Code-behind for a Xamarin.Forms page that loads its XAML layout and logs an App Center event.
 */
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;


namespace JalviFen.Core.Pages.V3
{
    public partial class HelpDevice : ContentPage
    {
        public HelpDevice()
        {
            InitializeComponent();

            // Runs in the constructor, so each new instance of the page records one access.
            Analytics.TrackEvent("HelpDevice Accessed");
        }
    }
}
