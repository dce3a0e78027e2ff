/*
 * Shows a popup whose entry offers the given placeholder text, closing with the typed text on save
 * or with null on cancel.
 */
namespace JalviFen.Core.Pages.PopUps {
    using System;
    using Xamarin.CommunityToolkit.UI.Views;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RenameDevicePopup : Popup {
        public RenameDevicePopup(string placeholder) {
            InitializeComponent();
            RenameDeviceEntry.Placeholder = placeholder;
        }

        private void CancelButton_Clicked(object sender, EventArgs e) {
            Dismiss(null);
        }

        private void SaveButton_Clicked(object sender, EventArgs e) {
            Dismiss(RenameDeviceEntry.Text);
        }

        private void RenameDeviceEntry_TextChanged(object sender, TextChangedEventArgs e) {

            // Re-checked on every edit, so clearing the entry disables save again and
            // whitespace-only text keeps it enabled.
            SaveButton.IsEnabled = !string.IsNullOrEmpty(RenameDeviceEntry.Text);
        }
    }
}
