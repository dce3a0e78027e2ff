/*
 * Code-behind for a view whose layout comes entirely from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviFen.Core.UserControls.V3
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SetupControl : ContentView
	{
		public SetupControl()
		{
			// Builds the view from its XAML; without this call it stays empty.
			InitializeComponent();
		}
	}
}
