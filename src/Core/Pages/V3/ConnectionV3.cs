/*
 * Content page whose constructor only builds its XAML-declared layout via InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviFen.Core.Pages.V3
{
    public partial class ConnectionV3 : ContentPage
    {
        public ConnectionV3()
        {
            InitializeComponent();
        }
    }
}
