/*
 * Code-behind for a Xamarin.Forms page whose XAML is compiled at build time and which adds no
 * logic of its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.PlatformConfiguration.AndroidSpecific;
using JalviFen.Core.ViewModels.V3;

namespace JalviFen.Core.Pages.V3
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Connecting : ContentPage
    {
        public Connecting()
        {
            // Builds the controls declared in the page's XAML, so code that uses named elements
            // must come after this call.
            InitializeComponent();          
        }
    }
}
