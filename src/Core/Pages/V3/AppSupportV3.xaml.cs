/*
 * Loads the page's XAML, then records an App Center event for every page instance created.
 */
using Microsoft.AppCenter.Analytics;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;


namespace JalviFen.Core.Pages.V3
{
	public partial class AppSupportV3 : ContentPage
	{
		public AppSupportV3 ()
		{
			InitializeComponent ();
			// If InitializeComponent throws, no event is recorded.
			Analytics.TrackEvent ("AppSupportV3 Accessed");
		}
    }
}
