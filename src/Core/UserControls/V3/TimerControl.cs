/*
 * Responds to TimePicker property changes while the MainScreenViewModel's scheduler is visible.
 * When a picker loses focus and no save is under way, timers are saved over Bluetooth, then to
 * local storage. A picker that becomes visible showing 22:00 or 6:00 is given focus, so its later
 * unfocus triggers that save.
 */
using System;
using System.ComponentModel;
using JalviFen.Core.ViewModels.V3;
using Xamarin.Forms;

namespace JalviFen.Core.UserControls.V3

{
    public partial class TimerControl : ContentView
    {
        public TimerControl()
        {
            InitializeComponent();
        }

        void TimePicker_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // If the binding context is not a MainScreenViewModel, casting the null result
                // throws, and the empty catch ends the handler.
                if ((bool)(BindingContext as MainScreenViewModel)?.IsSchedulerVisible)
                {

                    //save timers only once all Pickers are done
                    if (e.PropertyName == IsFocusedProperty.PropertyName && !App.IsSaving && !((TimePicker)sender).IsFocused)
                    {
                        (BindingContext as MainScreenViewModel)?.SaveTimersBluetooth();
                        (BindingContext as MainScreenViewModel)?.SaveTimersLocalStorage();

                    }

                    if (e.PropertyName == IsVisibleProperty.PropertyName && ((TimePicker)sender).IsVisible)
                    {
                        // For example, a picker shown at 06:00 gets focus, while one at 07:30 does
                        // not.
                        if (((TimePicker)sender).Time == new TimeSpan(22, 0, 0) || ((TimePicker)sender).Time == new TimeSpan(6, 0, 0))
                        {
                            ((TimePicker)sender).Focus();
                        }
                    }

                }
            }
            catch (Exception)
            {
            }

        }
    }
}
