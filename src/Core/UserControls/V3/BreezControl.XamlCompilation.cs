using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviFen.Core.UserControls.V3
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BreezControl : ContentView
	{
	}
}
