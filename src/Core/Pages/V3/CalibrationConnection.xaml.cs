/*
 * Xamarin.Forms page code-behind whose layout is defined in XAML and compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviFen.Core.Pages.V3
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalibrationConnection : ContentPage
    {
        public CalibrationConnection()
        {
            // Builds the XAML-declared content; named elements are unavailable before this call.
            InitializeComponent();
        }
    }
}
