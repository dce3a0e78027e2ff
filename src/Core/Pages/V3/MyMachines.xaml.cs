/*
 * Loads the page's XAML layout, then logs one App Center event for each page instance created, not
 * each time it appears.
 */
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms;

namespace JalviFen.Core.Pages.V3
{
    public partial class MyMachines : ContentPage
    {
        public MyMachines()
        {
            InitializeComponent();
            
            Analytics.TrackEvent("MyMachines Accessed");
        }
    }
}
