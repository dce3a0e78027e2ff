using System.Windows.Input;
using Xamarin.Forms;

namespace JalviFen.Controls
{
    /// <summary>
    /// Button with a longpress command
    /// </summary>
    public class LongPressButton : Button
    {
        public static readonly BindableProperty LongPressCommandProperty =
            BindableProperty.Create(nameof(LongPressCommand), typeof(ICommand), typeof(LongPressButton), null);

        public ICommand LongPressCommand
        {
            get => (ICommand)GetValue(LongPressCommandProperty);
            set => SetValue(LongPressCommandProperty, value);
        }

        /// <summary>
        /// Expected to be called by platform code that detects the long press; without a bound
        /// LongPressCommand the press is ignored.
        /// </summary>
        public void SendLongPress()
        {
            if (LongPressCommand != null && LongPressCommand.CanExecute(null))
            {
                LongPressCommand.Execute(null);
            }
        }
    }
}
