using Xamarin.Forms;
using System.Windows.Input;

namespace JalviFen.Controls
{
    /// <summary>
    /// Custom time picker that supports events from picker control.
    /// </summary>
    public class CustomTimePicker : TimePicker, ICustomTimePickerController
    {
        /// <summary>
        /// Command for Started Editing event on time picker
        /// </summary>
        public static readonly BindableProperty StartedCommandProperty = BindableProperty.Create(nameof(StartedCommand), typeof(ICommand), typeof(CustomTimePicker));
        /// <summary>
        /// Command from Exited Editing event on time picker
        /// </summary>
        public static readonly BindableProperty ExitedCommandProperty = BindableProperty.Create(nameof(ExitedCommand), typeof(ICommand), typeof(CustomTimePicker));

        /// <summary>
        /// Gets or sets the started command.
        /// </summary>
        /// <value>The started command.</value>
        public ICommand StartedCommand
        {
            get { return (ICommand)GetValue(StartedCommandProperty); }
            set { SetValue(StartedCommandProperty, value); }
        }
        /// <summary>
        /// Gets or sets the exited command.
        /// </summary>
        /// <value>The exited command.</value>
        public ICommand ExitedCommand
        {
            get { return (ICommand)GetValue(ExitedCommandProperty); }
            set { SetValue(ExitedCommandProperty, value); }
        }
        /// <summary>
        /// Requests the entry start.
        /// </summary>
        public void RequestEntryStart()
        {
            // Unfocusing first makes Focus take effect even when the picker already has focus, so
            // the picker reopens.
            this.Unfocus();
            this.Focus();
        }
        /// <summary>
        /// Raises the Time Picker Pressed event
        /// </summary>
        void ICustomTimePickerController.TimePickerPressed()
        {
            // Without a bound StartedCommand the press is ignored.
            if (StartedCommand != null && StartedCommand.CanExecute(null))
            {
                StartedCommand.Execute(null);
            }
        }
        /// <summary>
        /// Raises the Time Picker Exited event
        /// </summary>
        void ICustomTimePickerController.TimePickerExited()
        {
            // Likewise for ExitedCommand; it is called with a null parameter, and the picked time
            // is read from the Time property instead.
            if (ExitedCommand != null && ExitedCommand.CanExecute(null))
            {
                ExitedCommand.Execute(null);
            }
        }
    }
}
