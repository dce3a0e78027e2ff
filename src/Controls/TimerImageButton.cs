/*
 * Picks a timer button's image from six sources using two inputs: whether the button is selected,
 * and how many timers are active, grouped as none, one, or more than one. Each change to
 * IsSelected, NumberOfActiveTimers or any of the six images recomputes Source through the same
 * selection method. The shown image therefore follows the current values, whatever order they are
 * set in.
 */
using Xamarin.Forms;

namespace JalviFen.Controls
{
    public class TimerImageButton : ImageButton
    {
        /// <summary>
        /// The image for more than one active timer while selected; DeselectedActive2Image is its
        /// counterpart when not selected.
        /// </summary>
        public static readonly BindableProperty SelectedActive2ImageProperty = BindableProperty.Create(nameof(SelectedActive2Image), typeof(ImageSource), typeof(ImageToggleButton), null, propertyChanged: OnImageChanged);
        public ImageSource SelectedActive2Image
        {
            get { return (ImageSource)GetValue(SelectedActive2ImageProperty); }
            set { SetValue(SelectedActive2ImageProperty, value); }
        }

        public static readonly BindableProperty DeselectedActive2ImageProperty = BindableProperty.Create(nameof(DeselectedActive2Image), typeof(ImageSource), typeof(ImageToggleButton), null, propertyChanged: OnImageChanged);
        public ImageSource DeselectedActive2Image
        {
            get { return (ImageSource)GetValue(DeselectedActive2ImageProperty); }
            set { SetValue(DeselectedActive2ImageProperty, value); }
        }

        public static readonly BindableProperty SelectedActiveImageProperty = BindableProperty.Create(nameof(SelectedActiveImage), typeof(ImageSource), typeof(ImageToggleButton), null, propertyChanged: OnImageChanged);
        public ImageSource SelectedActiveImage
        {
            get { return (ImageSource)GetValue(SelectedActiveImageProperty); }
            set { SetValue(SelectedActiveImageProperty, value); }
        }

        public static readonly BindableProperty DeselectedActiveImageProperty = BindableProperty.Create(nameof(DeselectedActiveImage), typeof(ImageSource), typeof(ImageToggleButton), null, propertyChanged: OnImageChanged);
        public ImageSource DeselectedActiveImage
        {
            get { return (ImageSource)GetValue(DeselectedActiveImageProperty); }
            set { SetValue(DeselectedActiveImageProperty, value); }
        }

        public static readonly BindableProperty SelectedInactiveImageProperty = BindableProperty.Create(nameof(SelectedInactiveImage), typeof(ImageSource), typeof(ImageToggleButton), null, propertyChanged: OnImageChanged);
        public ImageSource SelectedInactiveImage
        {
            get { return (ImageSource)GetValue(SelectedInactiveImageProperty); }
            set { SetValue(SelectedInactiveImageProperty, value); }
        }

        public static readonly BindableProperty DeselectedInactiveImageProperty = BindableProperty.Create(nameof(DeselectedInactiveImage), typeof(ImageSource), typeof(ImageToggleButton), null, propertyChanged: OnImageChanged);
        public ImageSource DeselectedInactiveImage
        {
            get { return (ImageSource)GetValue(DeselectedInactiveImageProperty); }
            set { SetValue(DeselectedInactiveImageProperty, value); }
        }

        public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(ImageToggleButton), false, propertyChanged: OnIsSelectedChanged);
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Zero and negative counts both select an inactive image; only 1 selects an Active image,
        /// and 2 or more select an Active2 image.
        /// </summary>
        public static readonly BindableProperty NumberOfActiveTimersProperty = BindableProperty.Create(nameof(NumberOfActiveTimers), typeof(int), typeof(ImageToggleButton), 0, propertyChanged: OnNumberOfActiveTimersChanged);
        public int NumberOfActiveTimers
        {
            get { return (int)GetValue(NumberOfActiveTimersProperty); }
            set { SetValue(NumberOfActiveTimersProperty, value); }
        }

        private static void OnIsSelectedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var timerSelectButton = bindable as TimerImageButton;

            if (timerSelectButton != null)
            {
                bool isSelected = (bool)newValue;
                // Takes the selection flag from newValue and the count from the stored property;
                // the count handler below does the reverse.
                timerSelectButton.Source = timerSelectButton.SelectImage(timerSelectButton, isSelected, timerSelectButton.NumberOfActiveTimers);
            }
        }

        private static void OnNumberOfActiveTimersChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var timerSelectButton = bindable as TimerImageButton;

            if (timerSelectButton != null)
            {
                int numberOfActiveTimers = (int)newValue;
                timerSelectButton.Source = timerSelectButton.SelectImage(timerSelectButton, timerSelectButton.IsSelected, numberOfActiveTimers);
            }
        }

        /// <summary>
        /// All six image properties share this handler, so replacing an image the button isn't
        /// showing still reassigns Source to the image it is showing.
        /// </summary>
        private static void OnImageChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var timerSelectButton = bindable as TimerImageButton;

            if (timerSelectButton != null)
            {
                timerSelectButton.Source = timerSelectButton.SelectImage(timerSelectButton, timerSelectButton.IsSelected, timerSelectButton.NumberOfActiveTimers);
            }
        }

        /// <summary>
        /// Reads the images from the passed button, and every caller passes the button itself. The
        /// count is checked first, then selection: 3 active timers while selected returns
        /// SelectedActive2Image, 1 while deselected returns DeselectedActiveImage, and 0 or -1
        /// while selected returns SelectedInactiveImage.
        /// </summary>
        private ImageSource SelectImage(TimerImageButton timerImageButton, bool isSelected, int numberOfActiveTimers)
        {
            if (numberOfActiveTimers > 0)
            {
                if (isSelected)
                {
                    // Exactly one active timer; any larger count falls through to the Active2
                    // image below.
                    if (numberOfActiveTimers == 1)
                    {
                        return timerImageButton.SelectedActiveImage;
                    }

                    return timerImageButton.SelectedActive2Image;
                }
                else
                {
                    if (numberOfActiveTimers == 1)
                    {
                        return timerImageButton.DeselectedActiveImage;
                    }

                    return timerImageButton.DeselectedActive2Image;
                }
            }
            else
            {
                if (isSelected)
                {
                    return timerImageButton.SelectedInactiveImage;
                }
                else
                {
                    return timerImageButton.DeselectedInactiveImage;
                }
            }
        }

        public TimerImageButton()
        {
            // At construction IsSelected is false and the count is 0, so this picks
            // DeselectedInactiveImage, which is still null by default; the handlers set the real
            // image once the properties are assigned.
            Source = SelectImage(this, IsSelected, NumberOfActiveTimers);
        }
    }
}
