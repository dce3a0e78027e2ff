/*
 * Colors a button from one of two color pairs depending on IsOn. All five properties share one
 * change handler that recomputes both the background and the text color from the current values,
 * so changing any of them re-applies the pair for the current state.
 */
using Xamarin.Forms;

namespace JalviFen.Controls
{
    public class ProTimerSetButton : Button
    {
        public static readonly BindableProperty OnColorProperty = BindableProperty.Create(nameof(OnColor), typeof(Color), typeof(ProTimerSetButton), default(Color), propertyChanged: OnChange);
        public Color OnColor
        {
            get { return (Color)GetValue(OnColorProperty); }
            set { SetValue(OnColorProperty, value); }
        }

        public static readonly BindableProperty OffColorProperty = BindableProperty.Create(nameof(OffColor), typeof(Color), typeof(ProTimerSetButton), default(Color), propertyChanged: OnChange);
        public Color OffColor
        {
            get { return (Color)GetValue(OffColorProperty); }
            set { SetValue(OffColorProperty, value); }
        }

        public static readonly BindableProperty OnTextColorProperty = BindableProperty.Create(nameof(OnTextColor), typeof(Color), typeof(ProTimerSetButton), default(Color), propertyChanged: OnChange);
        public Color OnTextColor
        {
            get { return (Color)GetValue(OnTextColorProperty); }
            set { SetValue(OnTextColorProperty, value); }
        }

        public static readonly BindableProperty OffTextColorProperty = BindableProperty.Create(nameof(OffTextColor), typeof(Color), typeof(ProTimerSetButton), default(Color), propertyChanged: OnChange);
        public Color OffTextColor
        {
            get { return (Color)GetValue(OffTextColorProperty); }
            set { SetValue(OffTextColorProperty, value); }
        }


        /// <summary>
        /// Defaults to true, so the On pair is the one applied when a color is set first.
        /// </summary>
        public static readonly BindableProperty IsOnProperty = BindableProperty.Create(nameof(IsOn), typeof(bool), typeof(ProTimerSetButton), true, propertyChanged: OnChange);
        public bool IsOn
        {
            get { return (bool)GetValue(IsOnProperty); }
            set { SetValue(IsOnProperty, value); }
        }

        /// <summary>
        /// Runs only when a value actually changes, so nothing is applied at construction and the
        /// colors stay untouched until one of the five gets a new value. It reads IsOn rather than
        /// newValue, so the order of assignments doesn't matter: setting OffColor while IsOn is
        /// true re-applies OnColor and OnTextColor, and the Off pair appears once IsOn becomes
        /// false.
        /// </summary>
        private static void OnChange(BindableObject bindable, object oldValue, object newValue)
        {
            var proSetTimerButton = bindable as ProTimerSetButton;

            if (proSetTimerButton != null)
            {
                if (proSetTimerButton.IsOn)
                {
                    proSetTimerButton.BackgroundColor = proSetTimerButton.OnColor;
                    proSetTimerButton.TextColor = proSetTimerButton.OnTextColor;
                }
                else
                {
                    proSetTimerButton.BackgroundColor = proSetTimerButton.OffColor;
                    proSetTimerButton.TextColor = proSetTimerButton.OffTextColor;
                }
            }
        }
    }
}
