/*
 * A Xamarin.Forms content view whose compiled XAML markup defines all of its layout, with no logic
 * here.
 */
using Prism.Ioc;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using JalviFen.Extensions;
using Xamarin.CommunityToolkit.Effects;

namespace JalviFen.Core.UserControls.V3
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuBar : ContentView
    {
        public MenuBar()
        {
            // Builds the child elements declared in the paired XAML; without this call the view
            // stays empty.
            InitializeComponent();
        }
    }
}
