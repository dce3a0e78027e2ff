/*
 * Code-behind for a Xamarin.Forms view whose layout is declared in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviFen.Core.UserControls.V3 {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StreamingMode : ContentView {
        public StreamingMode() {
            // Builds the children declared in the XAML; without this call the view stays empty.
            InitializeComponent();
        }
    }
}
