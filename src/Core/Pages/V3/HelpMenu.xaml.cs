/*
 * Builds a XAML-defined page and logs an App Center analytics event each time one is constructed.
 */
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviFen.Core.Pages.V3
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class HelpMenu : ContentPage
	{
		public HelpMenu()
		{
			InitializeComponent();

            // Fires once per instance, not each time the page reappears.
            Analytics.TrackEvent("HelpMenu Accessed");
        }
	}
}
