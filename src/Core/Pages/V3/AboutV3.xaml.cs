/*
 * Builds a XAML-compiled content page and logs an analytics event whenever one is constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Analytics;

namespace JalviFen.Core.Pages.V3
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutV3 : ContentPage
    {
        public AboutV3()
        {
            InitializeComponent();
            // Sent only if InitializeComponent returned without throwing.
            Analytics.TrackEvent("AboutV3 Accessed");
        }
    }
}
