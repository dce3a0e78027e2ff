/*
 * An Image that behaves as a button. A tap runs Command with CommandParameter when the command
 * exists, CanExecute allows it and TapEnabled is true. Source shows EnabledImage while TapEnabled
 * is true and DisabledImage otherwise. UpdateImage is the shared callback for these properties and
 * also serves ImageToggleButton, which inherits TapEnabled and DisabledImage.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace JalviFen.Controls
{
    public class ImageButton : Image
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ImageButton), null);

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(ImageButton), null);

        public static readonly BindableProperty EnabledImageProperty = BindableProperty.Create(
            nameof(EnabledImage), typeof(ImageSource), typeof(ImageButton), propertyChanged: UpdateImage);

        public static readonly BindableProperty DisabledImageProperty = BindableProperty.Create(
            nameof(DisabledImage), typeof(ImageSource), typeof(ImageButton), propertyChanged: UpdateImage);
        /// <summary>
        /// TapEnabled both gates the command and selects the image, so changing it swaps Source
        /// through UpdateImage.
        /// </summary>
        public static readonly BindableProperty TapEnabledProperty = BindableProperty.Create(
            nameof(TapEnabled), typeof(bool), typeof(ImageButton), true, propertyChanged: UpdateImage);

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }
        public ImageSource EnabledImage
        {
            get => (ImageSource)GetValue(EnabledImageProperty);
            set => SetValue(EnabledImageProperty, value);
        }
        public ImageSource DisabledImage
        {
            get => (ImageSource)GetValue(DisabledImageProperty);
            set => SetValue(DisabledImageProperty, value);
        }
        public bool TapEnabled
        {
            get => (bool)GetValue(TapEnabledProperty);
            set => SetValue(TapEnabledProperty, value);
        }

        public ImageButton()
        {
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += TapGestureRecognizer_Tapped;
            GestureRecognizers.Add(tapGestureRecognizer);

            // At construction the image properties still hold their null defaults. The visible
            // image is set later, when UpdateImage runs on a property change.
            Source = TapEnabled ? EnabledImage : DisabledImage;

        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // CanExecute is checked before TapEnabled, so a disabled button still queries the
            // command but never executes it.
            if (Command != null && Command.CanExecute(CommandParameter))
            {
                if (TapEnabled == true)
                {
                    Command.Execute(CommandParameter);
                }
            }
        }


        private static void UpdateImage(BindableObject bindable, object oldValue, object newValue)
        {
            // The subclass test must come first because every ImageToggleButton is also an
            // ImageButton. For example, a checked toggle with TapEnabled true gets OnImage here
            // instead of EnabledImage.
            if (bindable is ImageToggleButton ib)
            {
                ib.Source = ib.TapEnabled == true ? ib.IsChecked == true ? ib.OnImage : ib.OffImage : ib.DisabledImage;
                return;
            }
            if (bindable is ImageButton i)
            {
                i.Source = i.TapEnabled == true ? i.EnabledImage : i.DisabledImage;
                return;
            }
        }
    }
}
