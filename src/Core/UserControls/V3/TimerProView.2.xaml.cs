using Prism.Services.Dialogs;
using JalviFen.Core.ViewModels;
using PrirozoBackendLib.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviFen.Core.UserControls.V3
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TimerProView : ContentView
	{
		public TimerProView()
		{
			InitializeComponent();
		}
	}
}
