using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviFen.Core.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrirozoStyle : ResourceDictionary
    {
        public PrirozoStyle()
        {
            // Loads the compiled XAML resources; without it the dictionary stays empty.
            InitializeComponent();
        }
    }
}
