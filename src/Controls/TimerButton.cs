/*
 * Makes a Button that repaints its background and text color from three boolean flags and six
 * color properties. All nine bindable properties share one static change callback, OnChange. It
 * rereads every flag and color and sets BackgroundColor and TextColor together, so the result
 * depends only on the final values, not on the order they were set. Every flag defaults to true
 * and every color to default(Color). A change callback fires only when a value differs, so nothing
 * is repainted until some property moves off its default.
 */
using Xamarin.Forms;

namespace JalviFen.Controls
{
    public class TimerButton : Button
    {
        /// <summary>
        /// Each color property feeds one outcome of OnChange: the On pair is used when IsActive is
        /// true, the Off pair when it is false, and the Deselected pair only when IsSelected and
        /// IsOn are both false.
        /// </summary>
        public static readonly BindableProperty OnSelectedColorProperty = BindableProperty.Create(
           propertyName: "OnSelectedColor",
           returnType: typeof(Color),
           declaringType: typeof(TimerButton),
           defaultValue: default(Color),
           propertyChanged: OnChange
        );

        public static readonly BindableProperty OnSelectedTextColorProperty = BindableProperty.Create(
           propertyName: "OnSelectedTextColor",
           returnType: typeof(Color),
           declaringType: typeof(TimerButton),
           defaultValue: default(Color),
           propertyChanged: OnChange
        );

        public static readonly BindableProperty OffSelectedColorProperty = BindableProperty.Create(
           propertyName: "OffSelectedColor",
           returnType: typeof(Color),
           declaringType: typeof(TimerButton),
           defaultValue: default(Color),
           propertyChanged: OnChange
        );

        public static readonly BindableProperty OffSelectedTextColorProperty = BindableProperty.Create(
           propertyName: "OffSelectedTextColor",
           returnType: typeof(Color),
           declaringType: typeof(TimerButton),
           defaultValue: default(Color),
           propertyChanged: OnChange
        );

        public static readonly BindableProperty DeselectedColorProperty = BindableProperty.Create(
           propertyName: "DeselectedColor",
           returnType: typeof(Color),
           declaringType: typeof(TimerButton),
           defaultValue: default(Color),
           propertyChanged: OnChange
        );

        public static readonly BindableProperty DeselectedTextColorProperty = BindableProperty.Create(
           propertyName: "DeselectedTextColor",
           returnType: typeof(Color),
           declaringType: typeof(TimerButton),
           defaultValue: default(Color),
           propertyChanged: OnChange
        );

        /// <summary>
        /// All three flags default to true, so the first repaint, triggered for example by setting
        /// a color, picks the On pair until a flag is changed.
        /// </summary>
        public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(
             propertyName: "IsSelected",
               returnType: typeof(bool),
               declaringType: typeof(TimerButton),
               defaultValue: true,
               propertyChanged: OnChange
        );

        public static readonly BindableProperty IsOnProperty = BindableProperty.Create(
             propertyName: "IsOn",
               returnType: typeof(bool),
               declaringType: typeof(TimerButton),
               defaultValue: true,
               propertyChanged: OnChange
        );

        public static readonly BindableProperty IsActiveProperty = BindableProperty.Create(
             propertyName: "IsActive",
               returnType: typeof(bool),
               declaringType: typeof(TimerButton),
               defaultValue: true,
               propertyChanged: OnChange
        );

        /// <summary>
        /// These wrappers only forward to GetValue and SetValue, so assigning them in code or
        /// through a binding runs the same OnChange callback.
        /// </summary>
        public Color OnSelectedColor
        {
            get => (Color)GetValue(OnSelectedColorProperty);
            set => SetValue(OnSelectedColorProperty, value);
        }

        public Color OnSelectedTextColor
        {
            get => (Color)GetValue(OnSelectedTextColorProperty);
            set => SetValue(OnSelectedTextColorProperty, value);
        }

        public Color OffSelectedColor
        {
            get => (Color)GetValue(OffSelectedColorProperty);
            set => SetValue(OffSelectedColorProperty, value);
        }

        public Color OffSelectedTextColor
        {
            get => (Color)GetValue(OffSelectedTextColorProperty);
            set => SetValue(OffSelectedTextColorProperty, value);
        }

        public Color DeselectedColor
        {
            get => (Color)GetValue(DeselectedColorProperty);
            set => SetValue(DeselectedColorProperty, value);
        }

        public Color DeselectedTextColor
        {
            get => (Color)GetValue(DeselectedTextColorProperty);
            set => SetValue(DeselectedTextColorProperty, value);
        }

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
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
        /// Picks one of three color pairs in a fixed priority: IsSelected first, then IsOn, with
        /// IsActive choosing between On and Off in both of those cases. Example: IsSelected false,
        /// IsOn true and IsActive false give OffSelectedColor and OffSelectedTextColor, while
        /// IsSelected false and IsOn false give the Deselected pair whatever IsActive is.
        /// </summary>
        static void OnChange(BindableObject bindable, object oldValue, object newValue)
        {
            // The as cast yields null for any other bindable type, and the callback then does
            // nothing; oldValue and newValue are ignored because every property is read again.
            var button = bindable as TimerButton;

            if (button != null)
            {
                if (button.IsSelected)
                {
                    if (button.IsActive)
                    {
                        button.BackgroundColor = button.OnSelectedColor;
                        button.TextColor = button.OnSelectedTextColor;
                    }
                    else
                    {
                        button.BackgroundColor = button.OffSelectedColor;
                        button.TextColor = button.OffSelectedTextColor;
                    }
                }
                else if (button.IsOn)
                {
                    // This branch chooses the same pairs as the IsSelected branch, so while
                    // IsSelected is true the value of IsOn does not change the colors.
                    if (button.IsActive)
                    {
                        button.BackgroundColor = button.OnSelectedColor;
                        button.TextColor = button.OnSelectedTextColor;
                    }
                    else
                    {
                        button.BackgroundColor = button.OffSelectedColor;
                        button.TextColor = button.OffSelectedTextColor;
                    }
                }
                else
                {
                    // Reached only when IsSelected and IsOn are both false; IsActive is not read
                    // here.
                    button.BackgroundColor = button.DeselectedColor;
                    button.TextColor = button.DeselectedTextColor;
                }
            }
        }
    }
}
