/*
 * Code-behind for a Xamarin.Forms view whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviFen.Core.UserControls.V3
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoonControl : ContentView
    {
        public MoonControl()
        {
            // Builds the XAML children, which stay null until this runs.
            InitializeComponent();
        }
    }
}
