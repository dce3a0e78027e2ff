/*
 * Code-behind for a Xamarin.Forms view whose content comes from compiled XAML.
 */
using Xamarin.Forms;

namespace JalviFen.Core.UserControls.V3
{
      [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
      public partial class TimerProSet : ContentView
      {
         public TimerProSet()
         {
            // Builds the XAML-declared children, which are unavailable before this call.
            InitializeComponent();
         }
      }
}
