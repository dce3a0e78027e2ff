/*
 * Shows a popup about Bluetooth being off or unauthorized, choosing at construction which labels
 * and button are visible from two App flags, and lets the user open a support email or the app's
 * settings.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviFen.Core.Pages.V3
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BTOffPopUp : Rg.Plugins.Popup.Pages.PopupPage
    {
        public BTOffPopUp()
        {
            InitializeComponent();
            // Hides the permission parts and the Android label first, so the flag checks below
            // only switch parts on or off.
            BTPermissionOffHeaderLabel.IsVisible = false;
            BTOffPermissionLabel.IsVisible = false;
            BTOffAndroidLabel.IsVisible = false;
            BTOffPermissionButton.IsVisible = false;

            if (!App.CanCloseBluetoothPopup)
            {
                BTOffLabel.IsVisible = false;
                BTOffAndroidLabel.IsVisible = true;
            }

            // Runs after the close check, so the unauthorized layout wins and hides the Android
            // label even if the block above showed it.
            if (App.IsBluetoothUnauthorized)
            {
                BTOffHeaderLabel.IsVisible = false;
                BTPermissionOffHeaderLabel.IsVisible = true;
                BTOffLabel.IsVisible = false;
                BTOffAndroidLabel.IsVisible = false;
                BTOffPermissionLabel.IsVisible = true;
                BTOffPermissionButton.IsVisible = true;
            }
        }

        void NeedSupportClicked(object sender, System.EventArgs e)
        {
            Launcher.OpenAsync("mailto:support@vendor.example");
        }

        void BTPermissionsButtonClicked(object sender, System.EventArgs e)
        {
            Launcher.OpenAsync("app-settings:");
        }
    }
}
