/*
 * Shows a popup whose two tap handlers close it with a numeric result: 1 for rename, 2 for delete.
 */
using System;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviFen.Core.Pages.PopUps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyDevicePopup : Popup
    {
        public MyDevicePopup()
        {
            InitializeComponent();
        }

        private void RenamePrirozo_Tapped(object sender, EventArgs e)
        {
            // Dismiss hands this number back as the popup's result to the code that awaited it.
            Dismiss(1);
        }

        private void DeletePrirozo_Tapped(object sender, EventArgs e)
        {
            Dismiss(2);
        }
    }
}
