/*
 * Shows OnText or OffText as the button's Text depending on IsChecked, and recomputes it whenever
 * either text or the checked state changes.
 */
using Xamarin.Forms;

namespace JalviFen.Controls
{
    public class TextToggleButton : Button
    {
        public static readonly BindableProperty OnTextProperty = BindableProperty.Create(nameof(OnText), typeof(string), typeof(TextToggleButton), null, propertyChanged: OnTextChanged);
        public string OnText
        {
            get { return (string)GetValue(OnTextProperty); }
            set { SetValue(OnTextProperty, value); }
        }

        public static readonly BindableProperty OffTextProperty = BindableProperty.Create(nameof(OffText), typeof(string), typeof(TextToggleButton), null, propertyChanged: OnTextChanged);
        public string OffText
        {
            get { return (string)GetValue(OffTextProperty); }
            set { SetValue(OffTextProperty, value); }
        }

        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(TextToggleButton), false, propertyChanged: OnIsCheckedChanged);
        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        private static void OnIsCheckedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var textToggleButton = bindable as TextToggleButton;

            if (textToggleButton != null)
            {
                bool isChecked = (bool)newValue;
                // Any Text assigned directly is overwritten here, or in the text handler, the next
                // time one of the three properties changes.
                textToggleButton.Text = isChecked ? textToggleButton.OnText : textToggleButton.OffText;
            }
        }

        private static void OnTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var textToggleButton = bindable as TextToggleButton;

            if (textToggleButton != null)
            {
                // Reads the current IsChecked, so setting OnText while unchecked still rewrites
                // Text, to OffText, which is null if it was never set.
                textToggleButton.Text = textToggleButton.IsChecked ? textToggleButton.OnText : textToggleButton.OffText;
            }
        }

        /// <summary>
        /// Sets no Text; with IsChecked false by default, OffText appears only after one of the
        /// three properties changes.
        /// </summary>
        public TextToggleButton()
        {
        }
    }
}
