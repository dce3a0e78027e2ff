/*
 * Xamarin.Forms content view whose layout comes from its paired XAML markup.
 */
using Xamarin.Forms;

namespace JalviFen.Core.UserControls.V3
{
    public partial class LightControl : ContentView
    {
        public LightControl()
        {
            // Builds the XAML-declared children; must run before they're used.
            InitializeComponent();
        }
    }
}
