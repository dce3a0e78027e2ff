using Microsoft.AppCenter.Analytics;
using Xamarin.Forms;

namespace JalviFen.Core.UserControls.V3
{
  public partial class AddDeviceView : ContentView
  {
    public AddDeviceView()
    {
      // Loads the XAML-declared layout; it has to run before any child element is used.
      InitializeComponent();

      // Fires once per constructed instance, not each time the view appears.
      Analytics.TrackEvent("Add Device Accessed");
    }
  }
}
