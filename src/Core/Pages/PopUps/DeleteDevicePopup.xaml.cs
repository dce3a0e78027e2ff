/*
 * Confirmation popup whose click handlers close it with a boolean result, false from the cancel
 * handler and true from the delete handler, which is what ShowPopupAsync returns to the awaiting
 * caller.
 */
using System;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviFen.Core.Pages.PopUps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeleteDevicePopup : Popup
    {
        public DeleteDevicePopup()
        {
            InitializeComponent();
        }

        private void CancelButton_Clicked(object sender, EventArgs e)
        {
            Dismiss(false);
        }

        private void DeleteButton_Clicked(object sender, EventArgs e)
        {
            Dismiss(true);
        }
    }
}
