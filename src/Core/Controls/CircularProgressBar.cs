/*
 * Defines a bindable ring-shaped progress view: the renderer draws Progress as a clockwise fill in
 * Color with Stroke width, animating between values when Easing is true.
 */
using System;
using Xamarin.Forms;

namespace JalviFen.Core.Controls
{
    /// <summary>
    /// A ring filled clockwise to Progress percent (kept within 0..100), Stroke wide, in Color;
    /// Easing animates the fill between values. The platform renderer draws it.
    /// </summary>
    public class CircularProgressBar : View
    {
        /// <summary>
        /// Coercion runs inside SetValue, so the stored value is always within range. Setting 150
        /// stores 100 and setting -5 stores 0. NaN passes through, because Math.Min and Math.Max
        /// both return NaN.
        /// </summary>
        public static readonly BindableProperty ProgressProperty =
            BindableProperty.Create(nameof(Progress), typeof(double), typeof(CircularProgressBar), 0d,
                coerceValue: (bindable, value) => Math.Max(0d, Math.Min(100d, (double)value)));
        public static readonly BindableProperty StrokeProperty =
            BindableProperty.Create(nameof(Stroke), typeof(int), typeof(CircularProgressBar), 10);
        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(CircularProgressBar), Color.White);
        public static readonly BindableProperty EasingProperty =
            BindableProperty.Create(nameof(Easing), typeof(bool), typeof(CircularProgressBar), true);

        /// <summary>
        /// Reading Progress back returns the coerced value, so 120 written comes back as 100.
        /// </summary>
        public double Progress
        {
            get { return (double)GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }

        public int Stroke
        {
            get { return (int)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public bool Easing
        {
            get { return (bool)GetValue(EasingProperty); }
            set { SetValue(EasingProperty, value); }
        }
    }
}
