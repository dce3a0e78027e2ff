/*
 * Displays one of five image sources on an Image according to a single LightState value. There is
 * one image per level: off, three brightness steps and night mode. Each image property and the
 * state property call back into SelectImage and assign Source. The displayed image therefore
 * follows both a change of level and a replacement of the current level's image. The constructor
 * makes the first selection from the default level, Off.
 */
using JalviFen.Enums;
using Xamarin.Forms;

namespace JalviFen.Controls
{
    public class NightlightImageSelector : Image
    {
        /// <summary>
        /// All five images default to null and share OnImageChanged. Replacing an image that is not
        /// currently shown still reassigns Source, to the same selected image.
        /// </summary>
        public static readonly BindableProperty LightOffImageProperty =
            BindableProperty.Create(propertyName: "LightOffImage", typeof(ImageSource), typeof(Image), null, BindingMode.OneWay, null, OnImageChanged);
        public ImageSource LightOffImage
        {
            get { return (ImageSource)GetValue(LightOffImageProperty); }
            set { SetValue(LightOffImageProperty, value); }
        }

        public static readonly BindableProperty Light1ImageProperty =
    BindableProperty.Create(propertyName: "Light1Image", typeof(ImageSource), typeof(Image), null, BindingMode.OneWay, null, OnImageChanged);
        public ImageSource Light1Image
        {
            get { return (ImageSource)GetValue(Light1ImageProperty); }
            set { SetValue(Light1ImageProperty, value); }
        }

        public static readonly BindableProperty Light2ImageProperty =
    BindableProperty.Create(propertyName: "Light2Image", typeof(ImageSource), typeof(Image), null, BindingMode.OneWay, null, OnImageChanged);
        public ImageSource Light2Image
        {
            get { return (ImageSource)GetValue(Light2ImageProperty); }
            set { SetValue(Light2ImageProperty, value); }
        }

        public static readonly BindableProperty Light3ImageProperty =
    BindableProperty.Create(propertyName: "Light3Image", typeof(ImageSource), typeof(Image), null, BindingMode.OneWay, null, OnImageChanged);
        public ImageSource Light3Image
        {
            get { return (ImageSource)GetValue(Light3ImageProperty); }
            set { SetValue(Light3ImageProperty, value); }
        }

        public static readonly BindableProperty NightmodeImageProperty =
    BindableProperty.Create(propertyName: "NightmodeImage", typeof(ImageSource), typeof(Image), null, BindingMode.OneWay, null, OnImageChanged);
        public ImageSource NightmodeImage
        {
            get { return (ImageSource)GetValue(NightmodeImageProperty); }
            set { SetValue(NightmodeImageProperty, value); }
        }

        /// <summary>
        /// Defaults to Off, so until it is set the control shows LightOffImage.
        /// </summary>
        public static readonly BindableProperty NightlightStateProperty =
            BindableProperty.Create(propertyName: "NightLightState", typeof(Enums.LightState), typeof(Image), Enums.LightState.Off, BindingMode.OneWay, null, OnNightlightStateChanged);

        public LightState NightlightState
        {
            get { return (LightState)GetValue(NightlightStateProperty); }
            set { SetValue(NightlightStateProperty, value); }
        }

        /// <summary>
        /// LightOffImage is still null at construction, so Source starts null and is filled when
        /// LightOffImage or the state is set.
        /// </summary>
        public NightlightImageSelector() : base()
        {
            Source = SelectImage(this, NightlightState);
        }

        private static void OnNightlightStateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is NightlightImageSelector nightLight)
            {
                var nightlightState = (LightState)newValue;
                nightLight.Source = nightLight.SelectImage(nightLight, nightlightState);
            }
        }

        /// <summary>
        /// Ignores the callback values and recomputes from the stored state, since the changed
        /// image only shows if it belongs to the current level.
        /// </summary>
        private static void OnImageChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is NightlightImageSelector nightLight)
            {
                nightLight.Source = nightLight.SelectImage(nightLight, nightLight.NightlightState);
            }
        }

        /// <summary>
        /// Maps each level to its own property; for example, Medium returns Light2Image and
        /// NightMode returns NightmodeImage. Unlike NightlightImageButton, night mode here has a
        /// separate image instead of falling back.
        /// </summary>
        private ImageSource SelectImage(NightlightImageSelector nightlightImageSelector, LightState lightState)
        {
            switch (lightState)
            {
                case LightState.Off:
                    {
                        return nightlightImageSelector.LightOffImage;
                    }
                case LightState.Low:
                    {
                        return nightlightImageSelector.Light1Image;
                    }
                case LightState.Medium:
                    {
                        return nightlightImageSelector.Light2Image;
                    }
                case LightState.High:
                    {
                        return nightlightImageSelector.Light3Image;
                    }
                case LightState.NightMode:
                    {
                        return nightlightImageSelector.NightmodeImage;
                    }
                // Values outside the five named cases, such as an integer cast to LightState, fall
                // back to LightOffImage.
                default:
                    return nightlightImageSelector.LightOffImage;
            }
        }
    }
}
