/*
 * Code-behind for a XAML resource dictionary that is compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace JalviFen.Core.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrirozoStyle : Xamarin.Forms.ResourceDictionary
    {
        public PrirozoStyle()
        {
            // Loads the resources defined in the XAML; without it the dictionary stays empty.
            InitializeComponent();
        }
    }
}
