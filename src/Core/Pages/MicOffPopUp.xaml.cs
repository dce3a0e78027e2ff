/*
 * Code-behind for a popup whose handlers close it, open a support email, or open the app's
 * settings; the settings button appears only on iOS.
 */
using Prism.Navigation;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviFen.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MicOffPopUp : PopupPage
    {
        protected INavigationService NavigationService { get; }
        public MicOffPopUp()
        {
            InitializeComponent();

            if (Device.RuntimePlatform == Device.iOS)
            {
                iOSOpenPermissions.IsVisible = true;
            }
            else
            {
                iOSOpenPermissions.IsVisible = false;
            }
        }

        private void BackClicked(object sender, EventArgs e)
        {
            // Not awaited, so the handler returns before the popup finishes closing.
            PopupNavigation.Instance.PopAsync();
        }

        private void NeedSupportClicked(object sender, EventArgs e)
        {
            Launcher.OpenAsync("mailto:support@company.example");
        }

        private void PermissionButtonClicked(object sender, EventArgs e)
        {
            // The app-settings: URI is the iOS scheme that opens this app's page in Settings.
            Launcher.OpenAsync("app-settings:");
        }
    }
}
