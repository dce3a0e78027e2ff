/*
 * A page compiled from XAML whose constructor builds its view and logs one App Center analytics
 * event.
 */
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using JalviFen.Extensions;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using JalviFen.Core.Resources.Resx;

namespace JalviFen.Core.Pages.V3
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalibrationSetup : ContentPage
    {
        public CalibrationSetup()
        {
            InitializeComponent();
            // This runs once per instance constructed, not each time the page reappears.
            Analytics.TrackEvent("CalibrationSetup Accessed");
            
        }

    }
}
