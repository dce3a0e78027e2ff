/*
 * A Button whose background and text colors follow three boolean states. All six bindable
 * properties register the same OnChange callback. That callback recomputes BackgroundColor and
 * TextColor from the current values of every property, so the final look does not depend on the
 * order in which they are set. When IsChecked or IsOn is true, the button shows CheckedColor if
 * IsActive and OnColor otherwise, both with black text. When both are false, it shows OffColor
 * with white text.
 */
using Xamarin.Forms;

namespace JalviFen.Controls
{
    public class ColorToggleButtoniOS : Button
    {
        public static readonly BindableProperty OnColorProperty =
            BindableProperty.Create(nameof(OnColor), typeof(Color), typeof(ColorToggleButtoniOS), default, propertyChanged: OnChange);
        public static readonly BindableProperty OffColorProperty =
            BindableProperty.Create(nameof(OffColor), typeof(Color), typeof(ColorToggleButtoniOS), default, propertyChanged: OnChange);
        public static readonly BindableProperty CheckedColorProperty =
            BindableProperty.Create(nameof(CheckedColor), typeof(Color), typeof(ColorToggleButtoniOS), default, propertyChanged: OnChange);
        public static readonly BindableProperty IsCheckedProperty =
            BindableProperty.Create("IsChecked", typeof(bool), typeof(ColorToggleButtoniOS), false, propertyChanged: OnChange);
        public static readonly BindableProperty IsOnProperty =
            BindableProperty.Create("IsOn", typeof(bool), typeof(ColorToggleButtoniOS), true, propertyChanged: OnChange);
        public static readonly BindableProperty IsActiveProperty =
            BindableProperty.Create("IsActive", typeof(bool), typeof(ColorToggleButtoniOS), false, propertyChanged: OnChange);

        public Color OnColor
        {
            get => (Color)GetValue(OnColorProperty);
            set => SetValue(OnColorProperty, value);
        }
        public Color OffColor
        {
            get => (Color)GetValue(OffColorProperty);
            set => SetValue(OffColorProperty, value);
        }
        public Color CheckedColor
        {
            get => (Color)GetValue(CheckedColorProperty);
            set => SetValue(CheckedColorProperty, value);
        }
        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }
        public bool IsOn
        {
            get => (bool)GetValue(IsOnProperty);
            set => SetValue(IsOnProperty, value);
        }
        public bool IsActive
        {
            get => (bool)GetValue(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }


        /// <summary>
        /// Runs only when a value really changes, and ignores which property changed and its old
        /// and new values.
        /// </summary>
        private static void OnChange(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ColorToggleButtoniOS s)
            {
                // IsChecked takes precedence. When it is true, IsOn is not read at all.
                if (s.IsChecked)
                {
                    if (s.IsActive)
                    {
                        s.BackgroundColor = s.CheckedColor;
                        s.TextColor = Color.Black;
                    }
                    else
                    {
                        s.BackgroundColor = s.OnColor;
                        s.TextColor = Color.Black;
                    }
                }
                else
                {
                    // Same outcome as the checked branch. For example, IsChecked false, IsOn true
                    // and IsActive true gives CheckedColor on black text.
                    if (s.IsOn)
                    {
                        if (s.IsActive)
                        {
                            s.BackgroundColor = s.CheckedColor;
                            s.TextColor = Color.Black;
                        }
                        else
                        {
                            s.BackgroundColor = s.OnColor;
                            s.TextColor = Color.Black;
                        }
                    }
                    else
                    {
                        // Only this case, with both IsChecked and IsOn false, uses OffColor.
                        // IsActive is ignored here.
                        s.BackgroundColor = s.OffColor;
                        s.TextColor = Color.White;
                    }
                }
            }

        }
    }
}
