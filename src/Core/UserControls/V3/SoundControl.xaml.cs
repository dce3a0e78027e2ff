/*
 * Code-behind for a Xamarin.Forms view whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace JalviFen.Core.UserControls.V3
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SoundControl : ContentView
    {
        public SoundControl()
        {
            // Builds the XAML-declared content; without it the view stays empty.
            InitializeComponent();
        }
    }
}
