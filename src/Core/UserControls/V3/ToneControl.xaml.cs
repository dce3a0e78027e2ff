/*
 * Code-behind for a XAML content view; constructing it only loads the markup-defined layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Prism.Ioc;

namespace JalviFen.Core.UserControls.V3
{
    public partial class ToneControl : ContentView
    {      
        public ToneControl()
        {
            // Builds the elements declared in the paired XAML, so it must run first.
            InitializeComponent();
        }
    }
}
