/*
 * Defines a bindable view whose only job is to carry the volume ring's colours, gradation count,
 * lit level, on state and two diameter values to the platform renderer. The renderer does the
 * drawing. Each property is a BindableProperty with a plain CLR wrapper.
 */
using Xamarin.Forms;

namespace JalviFen.Controls
{
    /// <summary>
    /// The sound tab's volume ring: NumGradations marks round the circle, the first CurrentLevel
    /// of them lit in IndicatorColor while IsChecked (motor on). The platform renderer draws it
    /// from these properties.
    /// </summary>
    public class CircleIndicatorView : View
    {
        /// <summary>
        /// Bindings, styles and triggers write through these BindableProperty fields, not through
        /// the CLR setters below. Any logic placed in a setter would therefore be skipped by bound
        /// values and belongs in a propertyChanged callback instead.
        /// </summary>
        public static readonly BindableProperty InnerColorProperty =
            BindableProperty.Create(nameof(InnerColor), typeof(Color), typeof(CircleIndicatorView), default(Color));
        public static readonly BindableProperty OuterColorProperty =
            BindableProperty.Create(nameof(OuterColor), typeof(Color), typeof(CircleIndicatorView), default(Color));
        public static readonly BindableProperty IndicatorColorProperty =
            BindableProperty.Create(nameof(IndicatorColor), typeof(Color), typeof(CircleIndicatorView), default(Color));
        /// <summary>
        /// The ring shows 10 marks unless NumGradations is set. Example: with CurrentLevel 4 and
        /// IsChecked true, four of the ten are lit.
        /// </summary>
        public static readonly BindableProperty NumGradationsProperty =
            BindableProperty.Create(nameof(NumGradations), typeof(int), typeof(CircleIndicatorView), 10);
        /// <summary>
        /// No coercion is attached, so CurrentLevel reaches the renderer exactly as set, even if it
        /// is negative or above NumGradations.
        /// </summary>
        public static readonly BindableProperty CurrentLevelProperty =
            BindableProperty.Create(nameof(CurrentLevel), typeof(int), typeof(CircleIndicatorView), 0);
        public static readonly BindableProperty IsCheckedProperty =
            BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(CircleIndicatorView), false);
        /// <summary>
        /// Both diameter values default to 0. The renderer receives them as they are set.
        /// </summary>
        public static readonly BindableProperty WidthOuterDiameterProperty =
            BindableProperty.Create(nameof(WidthOuterDiameter), typeof(double), typeof(CircleIndicatorView), 0d);
        public static readonly BindableProperty OuterDiameterProperty =
            BindableProperty.Create(nameof(OuterDiameter), typeof(double), typeof(CircleIndicatorView), 0d);

        public Color InnerColor
        {
            get { return (Color)GetValue(InnerColorProperty); }
            set { SetValue(InnerColorProperty, value); }
        }

        public Color OuterColor
        {
            get { return (Color)GetValue(OuterColorProperty); }
            set { SetValue(OuterColorProperty, value); }
        }

        public Color IndicatorColor
        {
            get { return (Color)GetValue(IndicatorColorProperty); }
            set { SetValue(IndicatorColorProperty, value); }
        }

        public int NumGradations
        {
            get { return (int)GetValue(NumGradationsProperty); }
            set { SetValue(NumGradationsProperty, value); }
        }

        public int CurrentLevel
        {
            get { return (int)GetValue(CurrentLevelProperty); }
            set { SetValue(CurrentLevelProperty, value); }
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public double WidthOuterDiameter
        {
            get { return (double)GetValue(WidthOuterDiameterProperty); }
            set { SetValue(WidthOuterDiameterProperty, value); }
        }

        public double OuterDiameter
        {
            get { return (double)GetValue(OuterDiameterProperty); }
            set { SetValue(OuterDiameterProperty, value); }
        }
    }
}
