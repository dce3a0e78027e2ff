/*
 * Saves the V1 timer over Bluetooth through the main screen view model when its time picker loses
 * focus while the scheduler is shown and no save is running.
 */
using JalviFen.Core.ViewModels.V3;
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace JalviFen.Core.UserControls.V3

{
    public partial class TimerT1Control : ContentView
    {
        public TimerT1Control()
        {
            InitializeComponent();

        }


        private void TimePickerV1_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Focus events fire on both gain and loss, and only loss passes; a binding context
                // that is not the view model fails the check.
                if (e.PropertyName == VisualElement.IsFocusedProperty.PropertyName &&
                    (BindingContext as MainScreenViewModel)?.IsSchedulerVisible == true && !App.IsSaving
                    && !((TimePicker)sender).IsFocused
                    )
                {
                    (BindingContext as MainScreenViewModel)?.SaveV1TimerBluetooth();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
