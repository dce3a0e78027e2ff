/*
 * Slides the menuBoxView highlight sideways under whichever menu button was tapped, using a 150 ms
 * linear animation.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviFen.Core.UserControls.V3
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuBarTN : ContentView
    {
        readonly uint animationDuration = 150;

        public MenuBarTN()
        {
            InitializeComponent();
        }

        public void SoundButton_Clicked(object sender, EventArgs e)
        {
            // A translation of zero returns the highlight to its own laid-out position, which is
            // the first slot.
            menuBoxView.TranslateTo(0, 0, animationDuration, Easing.Linear);
        }

        void LightButton_Clicked(object sender, EventArgs e)
        {
            // TranslateTo measures from the view's laid-out position, so subtracting its X gives
            // the target slot's offset; for example, X 10 and slot X 100 gives 90.
            menuBoxView.TranslateTo(menuBoxView2.X - menuBoxView.X, 0, animationDuration, Easing.Linear);
        }

        void TimerButton_Clicked(object sender, EventArgs e)
        {
            menuBoxView.TranslateTo(menuBoxView3.X - menuBoxView.X, 0, animationDuration, Easing.Linear);
        }

        void SettingsButton_Clicked(object sender, EventArgs e)
        {
            menuBoxView.TranslateTo(menuBoxView4.X - menuBoxView.X, 0, animationDuration, Easing.Linear);
        }

    }
}
