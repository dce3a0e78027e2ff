/*
 * Content view whose layout is declared in paired XAML markup.
 */
using Xamarin.Forms;

namespace JalviFen.Core.UserControls.V3
{
    public partial class DecibelsControl : ContentView
    {
		public DecibelsControl()
		{
			// Builds the XAML-declared child views.
			InitializeComponent();
		}
	}
}
