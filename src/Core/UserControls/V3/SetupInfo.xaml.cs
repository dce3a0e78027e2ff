/*
 * Builds a Xamarin.Forms view from its compiled XAML, then sets TapLabel's font size to 13 about
 * 100 ms after construction.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace JalviFen.Core.UserControls.V3
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetupInfo : ContentView
    {
        public SetupInfo()
        {
            InitializeComponent();
            // Not awaited, so the constructor returns before the font size is set.
            iOSTextUnderlineFix();
        }

        protected async void iOSTextUnderlineFix()
        {
            await Task.Delay(100);
            TapLabel.FontSize = 13;
        }
    }
}
