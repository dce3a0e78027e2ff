/*
 * Builds a Xamarin.Forms page from its XAML and logs an App Center event whenever one is
 * constructed.
 */
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using JalviFen.Core.ViewModels;
using JalviFen.Core.ViewModels.V3;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviFen.Core.Pages.V3
{
	public partial class ProSupport : ContentPage
	{
		public ProSupport()
		{
			InitializeComponent();
			// Fires once per construction, not each time the page appears.
			Analytics.TrackEvent("ProSupport Accessed");
		}

    }
}
