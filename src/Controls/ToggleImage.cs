/*
 * Shows OnImage or OffImage as the image Source depending on IsChecked, and recomputes it when the
 * checked state or either image changes.
 */
using Xamarin.Forms;

namespace JalviFen.Controls
{
    public class ToggleImage : Image
    {
        public static readonly BindableProperty OnImageProperty = BindableProperty.Create(nameof(OnImage), typeof(ImageSource), typeof(ImageToggleButton), null, propertyChanged: OnImageChanged);
        public ImageSource OnImage
        {
            get { return (ImageSource)GetValue(OnImageProperty); }
            set { SetValue(OnImageProperty, value); }
        }

        public static readonly BindableProperty OffImageProperty = BindableProperty.Create(nameof(OffImage), typeof(ImageSource), typeof(ImageToggleButton), null, propertyChanged: OnImageChanged);
        public ImageSource OffImage
        {
            get { return (ImageSource)GetValue(OffImageProperty); }
            set { SetValue(OffImageProperty, value); }
        }

        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(ImageToggleButton), false, propertyChanged: OnIsCheckedChanged);
        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        private static void OnIsCheckedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var toggleImage = bindable as ToggleImage;

            if (toggleImage != null)
            {
                bool isChecked = (bool)newValue;
                toggleImage.Source = isChecked ? toggleImage.OnImage : toggleImage.OffImage;
            }
        }

        /// <summary>
        /// Reads the stored IsChecked, so replacing the image that isn't shown still reassigns
        /// Source to the shown one: setting OnImage while unchecked re-applies OffImage.
        /// </summary>
        private static void OnImageChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var toggleImage = bindable as ToggleImage;

            if (toggleImage != null)
            {
                toggleImage.Source = toggleImage.IsChecked ? toggleImage.OnImage : toggleImage.OffImage;
            }
        }

        public ToggleImage()
        {
            // IsChecked is false at construction, so this shows OffImage, which is still null by
            // default; the handlers apply the real image when the properties are set.
            Source = IsChecked ? OnImage : OffImage;
        }
    }
}
