/*
 * Builds a Xamarin.Forms page from its XAML and logs an App Center event on construction.
 */
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms;

namespace JalviFen.Core.Pages.V3
{
    public partial class LanguagePage : ContentPage
    {
        public LanguagePage()
        {
            InitializeComponent();

            // Runs once per new instance, not each time the page reappears.
            Analytics.TrackEvent("LanguagePage Accessed");
        }
    }
}
