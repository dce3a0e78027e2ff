/*
 * Shows one of eight image sources on an ImageButton, chosen by two bindable inputs: an IsActive
 * flag and a LightState level. The images form two rows of four, active and inactive, with indexes
 * 0 to 3 for Off, Low, Medium and High. The eight image properties share OnImageChanged, and
 * IsActive and NightlightState each have their own callback. All three callbacks end in
 * SelectImage and overwrite Source, so Source follows whichever input changed last, combined with
 * the current values of the others. The constructor makes the first selection from the defaults.
 */
using JalviFen.Enums;
using Xamarin.Forms;

namespace JalviFen.Controls
{
    public class NightlightImageButton : ImageButton
    {
        /// <summary>
        /// All eight image properties default to null and share OnImageChanged. Setting any of them
        /// re-runs the selection, even when the image being replaced is not the one on screen.
        /// </summary>
        public static readonly BindableProperty ActiveImage0Property =
            BindableProperty.Create(propertyName: "ActiveImage0", typeof(ImageSource), typeof(ImageToggleButton), null, BindingMode.OneWay, null, OnImageChanged);
        public ImageSource ActiveImage0
        {
            get { return (ImageSource)GetValue(ActiveImage0Property); }
            set { SetValue(ActiveImage0Property, value); }
        }

        public static readonly BindableProperty ActiveImage1Property =
    BindableProperty.Create(propertyName: "ActiveImage1", typeof(ImageSource), typeof(ImageToggleButton), null, BindingMode.OneWay, null, OnImageChanged);
        public ImageSource ActiveImage1
        {
            get { return (ImageSource)GetValue(ActiveImage1Property); }
            set { SetValue(ActiveImage1Property, value); }
        }

        public static readonly BindableProperty ActiveImage2Property =
BindableProperty.Create(propertyName: "ActiveImage2", typeof(ImageSource), typeof(ImageToggleButton), null, BindingMode.OneWay, null, OnImageChanged);
        public ImageSource ActiveImage2
        {
            get { return (ImageSource)GetValue(ActiveImage2Property); }
            set { SetValue(ActiveImage2Property, value); }
        }

        public static readonly BindableProperty ActiveImage3Property =
BindableProperty.Create(propertyName: "ActiveImage3", typeof(ImageSource), typeof(ImageToggleButton), null, BindingMode.OneWay, null, OnImageChanged);
        public ImageSource ActiveImage3
        {
            get { return (ImageSource)GetValue(ActiveImage3Property); }
            set { SetValue(ActiveImage3Property, value); }
        }

        public static readonly BindableProperty InactiveImage0Property =
    BindableProperty.Create(propertyName: "InactiveImage0", typeof(ImageSource), typeof(ImageToggleButton), null, BindingMode.OneWay, null, OnImageChanged);
        public ImageSource InactiveImage0
        {
            get { return (ImageSource)GetValue(InactiveImage0Property); }
            set { SetValue(InactiveImage0Property, value); }
        }

        public static readonly BindableProperty InactiveImage1Property =
    BindableProperty.Create(propertyName: "InactiveImage1", typeof(ImageSource), typeof(ImageToggleButton), null, BindingMode.OneWay, null, OnImageChanged);
        public ImageSource InactiveImage1
        {
            get { return (ImageSource)GetValue(InactiveImage1Property); }
            set { SetValue(InactiveImage1Property, value); }
        }

        public static readonly BindableProperty InactiveImage2Property =
BindableProperty.Create(propertyName: "InactiveImage2", typeof(ImageSource), typeof(ImageToggleButton), null, BindingMode.OneWay, null, OnImageChanged);
        public ImageSource InactiveImage2
        {
            get { return (ImageSource)GetValue(InactiveImage2Property); }
            set { SetValue(InactiveImage2Property, value); }
        }

        public static readonly BindableProperty InactiveImage3Property =
BindableProperty.Create(propertyName: "InactiveImage3", typeof(ImageSource), typeof(ImageToggleButton), null, BindingMode.OneWay, null, OnImageChanged);
        public ImageSource InactiveImage3
        {
            get { return (ImageSource)GetValue(InactiveImage3Property); }
            set { SetValue(InactiveImage3Property, value); }
        }

        /// <summary>
        /// Defaults to Off. With IsActive also defaulting to false, an untouched button selects
        /// InactiveImage0.
        /// </summary>
        public static readonly BindableProperty NightlightStateProperty =
            BindableProperty.Create(propertyName: "NightLightState", typeof(Enums.LightState), typeof(ImageToggleButton), Enums.LightState.Off, BindingMode.OneWay, null, OnNightlightStateChanged);

        public static readonly BindableProperty IsActiveProperty =
            BindableProperty.Create(propertyName: "IsActive", typeof(bool), typeof(ImageToggleButton), false, BindingMode.OneWay, null, OnIsActiveChanged);

        /// <summary>
        /// Changing only this flag swaps Source between the active and inactive image of the same
        /// level; for example, Low goes from InactiveImage1 to ActiveImage1.
        /// </summary>
        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        public LightState NightlightState
        {
            get { return (LightState)GetValue(NightlightStateProperty); }
            set { SetValue(NightlightStateProperty, value); }
        }

        /// <summary>
        /// This runs before any property is set, so it picks InactiveImage0, which is null until
        /// assigned. OnImageChanged fills Source in once that image is set.
        /// </summary>
        public NightlightImageButton() : base()
        {
            Source = SelectImage(this, IsActive, NightlightState);
        }

        /// <summary>
        /// The new level comes from newValue and the active flag from the current property, so only
        /// the changed input is read from the callback arguments.
        /// </summary>
        private static void OnNightlightStateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is NightlightImageButton nightLight)
            {
                var nightlightState = (LightState)newValue;
                nightLight.Source = nightLight.SelectImage(nightLight, nightLight.IsActive, nightlightState);
            }
        }

        /// <summary>
        /// Mirrors OnNightlightStateChanged: the new flag comes from newValue and the level from
        /// the current NightlightState.
        /// </summary>
        private static void OnIsActiveChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is NightlightImageButton nightLight)
            {
                var isActive = (bool)newValue;
                nightLight.Source = nightLight.SelectImage(nightLight, isActive, nightLight.NightlightState);
            }
        }

        /// <summary>
        /// Ignores the old and new values and recomputes from the stored flag and level, because a
        /// changed image matters only when it is the one currently selected.
        /// </summary>
        private static void OnImageChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is NightlightImageButton nightLight)
            {
                nightLight.Source = nightLight.SelectImage(nightLight, nightLight.IsActive, nightLight.NightlightState);
            }
        }

        /// <summary>
        /// Reads the images from the passed button rather than from this; every caller passes the
        /// instance itself. Example: isActive true with Medium returns ActiveImage2, and isActive
        /// false with High returns InactiveImage3. The result is null if that image was never set.
        /// </summary>
        private ImageSource SelectImage(NightlightImageButton nightlightImageButton, bool isActive, LightState lightState)
        {
            if (isActive)
            {
                switch (lightState)
                {
                    case Enums.LightState.Off:
                        {
                            return nightlightImageButton.ActiveImage0;
                        }
                    case Enums.LightState.Low:
                        {
                            return nightlightImageButton.ActiveImage1;
                        }
                    case Enums.LightState.Medium:
                        {
                            return nightlightImageButton.ActiveImage2;
                        }
                    case Enums.LightState.High:
                        {
                            return nightlightImageButton.ActiveImage3;
                        }
                    // Any level without its own case, such as NightMode, falls back to the first
                    // active image.
                    default:
                        return nightlightImageButton.ActiveImage0;
                }
            }
            else
            {
                switch (lightState)
                {
                    case Enums.LightState.Off:
                        {
                            return nightlightImageButton.InactiveImage0;
                        }
                    case Enums.LightState.Low:
                        {
                            return nightlightImageButton.InactiveImage1;
                        }
                    case Enums.LightState.Medium:
                        {
                            return nightlightImageButton.InactiveImage2;
                        }
                    case Enums.LightState.High:
                        {
                            return nightlightImageButton.InactiveImage3;
                        }
                    // Same fallback for the inactive row: unlisted levels show InactiveImage0.
                    default:
                        return nightlightImageButton.InactiveImage0;
                }
            }
        }
    }
}
