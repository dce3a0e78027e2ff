/*
 * Adds a checked state to ImageButton. While TapEnabled is true, Source is OnImage or OffImage
 * depending on IsChecked. Otherwise it is DisabledImage. The same choice is made in the
 * constructor, in both callbacks here, and in ImageButton.UpdateImage when TapEnabled or
 * DisabledImage changes, so any of these properties refreshes the image.
 */
using Xamarin.Forms;

namespace JalviFen.Controls
{
    public class ImageToggleButton : ImageButton
    {
        public static readonly BindableProperty OnImageProperty = BindableProperty.Create(
            nameof(OnImage), typeof(ImageSource), typeof(ImageToggleButton), propertyChanged: OnImageChanged);

        public static readonly BindableProperty OffImageProperty = BindableProperty.Create(
            nameof(OffImage), typeof(ImageSource), typeof(ImageToggleButton), propertyChanged: OnImageChanged);

        public static readonly BindableProperty IsCheckedProperty =
            BindableProperty.Create("IsChecked", typeof(bool), typeof(ImageToggleButton), false, propertyChanged: OnIsCheckedChanged);

        public ImageSource OnImage
        {
            get => (ImageSource)GetValue(OnImageProperty);
            set => SetValue(OnImageProperty, value);
        }

        public ImageSource OffImage
        {
            get => (ImageSource)GetValue(OffImageProperty);
            set => SetValue(OffImageProperty, value);
        }

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        /// <summary>
        /// The bindable properties still hold their defaults here, so this sets Source to OffImage,
        /// which is null until assigned.
        /// </summary>
        public ImageToggleButton()
        {
            Source = TapEnabled == true ? IsChecked == true ? OnImage : OffImage : DisabledImage;
        }

        /// <summary>
        /// Both branches recompute Source from the current properties. newValue only picks the
        /// branch and does not change the result.
        /// </summary>
        private static void OnIsCheckedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ImageToggleButton ib)
            {
                if ((bool)newValue == true)
                {
                    ib.Source = ib.TapEnabled == true ? ib.IsChecked == true ? ib.OnImage : ib.OffImage : ib.DisabledImage;
                }
                else
                {
                    ib.Source = ib.TapEnabled == true ? ib.IsChecked == true ? ib.OnImage : ib.OffImage : ib.DisabledImage;
                }
            }
        }

        /// <summary>
        /// Protected, so derived types can reuse this callback, which recomputes Source the same
        /// way.
        /// </summary>
        protected static void OnImageChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ImageToggleButton ib)
            {
                ib.Source = ib.TapEnabled == true ? ib.IsChecked == true ? ib.OnImage : ib.OffImage : ib.DisabledImage;
            }
        }
    }
}
