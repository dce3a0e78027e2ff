/*
 * Builds a Xamarin.Forms page from its XAML and sends an App Center analytics event each time one
 * is constructed.
 */
using Xamarin.Forms;
using Microsoft.AppCenter.Analytics;

namespace JalviFen.Core.Pages.V3
{
    public partial class Advanced : ContentPage
    {
        public Advanced()
        {
            InitializeComponent();


            Analytics.TrackEvent("Advanced Accessed");
        }
    }
}
