/*
 * A Xamarin.Forms page that loads its XAML layout and sends an App Center analytics event each
 * time one is constructed.
 */
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviFen.Core.Pages.V3
{
    public partial class ButtonSupport : ContentPage
    {
        public ButtonSupport()
        {
            InitializeComponent();
            // Comes after InitializeComponent, so no event is sent if loading the XAML throws.
            Analytics.TrackEvent("ButtonSupport Accessed");
        }
    }
}
