/*
 * Runs an hours-and-minutes timer picker built from two scrolling lists. Each scroll handler
 * mirrors the list's vertical offset onto a companion scroll view, plays a click haptic every 30
 * units of travel, and sets the selected value to the centred item index minus 3. The disabled
 * start button stays visible only while both values are zero. Both handlers cast both lists'
 * SelectedItem to int, so each must already hold an int before either list scrolls.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviFen.Core.UserControls.V3
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimerStop : ContentView
    {
        private int LastHourScrollYPosition;
        private int LastMinScrollYPosition;
        private int HourSelected;
        private int MinSelected;

        public TimerStop()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Any haptic failure is swallowed, so a scroll event never stops on it.
        /// </summary>
        void TriggerHaptic()
        {
            try
            {
                HapticFeedback.Perform(HapticFeedbackType.Click);
            }
            catch (FeatureNotSupportedException)
            {
                // Feature not supported on device
            }
            catch (Exception)
            {
                // Other error has occurred.
            }
        }

        void ShouldEnableStart()
        {
            var min = (int)MinCollection.SelectedItem;
        }

        void OnHourCollectionScrolled(object sender, ItemsViewScrolledEventArgs e)
        {
            ScrollTimerHours.ScrollToAsync(ScrollTimerHours.ScrollX, e.VerticalOffset, false);

            if (Math.Abs(e.VerticalOffset - LastHourScrollYPosition) >= 30)
            {
                // Snaps the reference to the nearest multiple of 30, e.g. offset 95 gives 3.17,
                // rounded 3, stored 90; the next click needs 120 or 60.
                LastHourScrollYPosition = (int)Math.Round(e.VerticalOffset / 30) * 30;
                TriggerHaptic();
            }

            // Index 4 maps to a value of 1, so only one hour gets the singular label.
            if (e.CenterItemIndex == 4)
            {
                HourLabel.Text = "hour";
            }
            else
            {
                HourLabel.Text = "hours";
            }

            // Index 3 maps to 0 and index 5 to 2.
            HourCollection.SelectedItem = e.CenterItemIndex - 3;

            if ((int)MinCollection.SelectedItem > 0 || (int)HourCollection.SelectedItem > 0)
            {
                DisabledtartButton.IsVisible = false;
            }
            else
            {
                DisabledtartButton.IsVisible = true;
            }
        }

        void OnMinuteCollectionScrolled(object sender, ItemsViewScrolledEventArgs e)
        {
            ScrollTimerMinutes.ScrollToAsync(ScrollTimerMinutes.ScrollX, e.VerticalOffset, false);

            if (Math.Abs(e.VerticalOffset - LastMinScrollYPosition) >= 30)
            {
                LastMinScrollYPosition = (int)Math.Round((e.VerticalOffset / 30)) * 30;
                TriggerHaptic();
            }

            // The minute value is also kept in MinSelected.
            MinCollection.SelectedItem = MinSelected = e.CenterItemIndex - 3;

            if ((int)MinCollection.SelectedItem > 0 || (int)HourCollection.SelectedItem > 0)
            {
                DisabledtartButton.IsVisible = false;
            }
            else
            {
                DisabledtartButton.IsVisible = true;
            }
        }
    }
}
