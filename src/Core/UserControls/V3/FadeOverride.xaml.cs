/*
 * Code-behind for a XAML view that adds no behavior of its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviFen.Core.UserControls.V3
{
    public partial class FadeOverride : ContentView
    {
        public FadeOverride()
        {
            // Loads the content declared in the XAML; without it, the view stays empty.
            InitializeComponent();
        }
    }
}
