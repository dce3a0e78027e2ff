/*
 * Code-behind for a Xamarin.Forms view whose layout comes entirely from its compiled XAML.
 */
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using JalviFen.Extensions;

namespace JalviFen.Core.UserControls.V3 {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsControl : ContentView {

        public SettingsControl() {
			// Builds the XAML-declared content; skipping it leaves the view empty.
			this.InitializeComponent();
        }
    }
}
