/*
 * Builds a composite view from two labels and a button, laid out proportionally in an
 * AbsoluteLayout and driven by three bindable properties. Each property's change callback copies
 * the new value into the matching child. NightName becomes the header text and the button's
 * command parameter, BodyText becomes the body text, and Command becomes the button's command. The
 * children are created in the constructor, and a callback skips the update while the field it
 * checks is still null.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace JalviFen.Controls
{
    public class NightView : AbsoluteLayout
    {
        /// <summary>
        /// NightNameUpdated copies each new name to the header text and to the delete button's
        /// CommandParameter, so the button hands the displayed name to the command.
        /// </summary>
        public static readonly BindableProperty NightNameProperty =
            BindableProperty.Create("NightName", typeof(string), typeof(NightView), "", BindingMode.OneWay, null, NightNameUpdated);
        public static readonly BindableProperty BodyTextProperty =
            BindableProperty.Create("BodyText", typeof(string), typeof(NightView), "", BindingMode.OneWay, null, BodyTextUpdated);

        /// <summary>
        /// CommandChanged forwards each new command to the delete button, which is how a bound
        /// command reaches the button after construction.
        /// </summary>
        public static readonly BindableProperty CommandProperty =
    BindableProperty.Create("Command", typeof(ICommand), typeof(NightView), null, BindingMode.OneWay, null, CommandChanged);

        private Label headerLabel;
        private Label bodyLabel;
        private Button deleteButton;


        public string NightName
        {
            get { return (string)GetValue(NightNameProperty); }
            set { SetValue(NightNameProperty, value); }
        }

        public string BodyText
        {
            get { return (string)GetValue(BodyTextProperty); }
            set { SetValue(BodyTextProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public NightView() : base()
        {
            headerLabel = new Label()
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
            };

            // AbsoluteLayoutFlags.All makes every value proportional, so the header spans the full
            // width and the top half.
            AbsoluteLayout.SetLayoutBounds(headerLabel, new Rectangle(0, 0, 1, 0.5));
            AbsoluteLayout.SetLayoutFlags(headerLabel, AbsoluteLayoutFlags.All);

            bodyLabel = new Label()
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 14,
            };
            // Proportional y is (parent height minus child height) times 0.75. In a view 100 units
            // tall, the body is 25 units high and starts at 56.25.
            AbsoluteLayout.SetLayoutBounds(bodyLabel, new Rectangle(0, 0.75, 1, 0.25));
            AbsoluteLayout.SetLayoutFlags(bodyLabel, AbsoluteLayoutFlags.All);

            // Command and NightName still hold their defaults (null and an empty string) at this
            // point, so later values reach the button only through the change callbacks.
            deleteButton = new Button()
            {
                Text = "X",
                TextColor = Color.FromHex("#05FFFF"),
                IsVisible = true,
                FontFamily = "GothamMedium",
                BackgroundColor = Color.Transparent,
                Command = this.Command,
                CommandParameter = NightName
            };
            // Quarter width, half height. An x of 1 places it from 75% to 100% of the width, and a
            // y of 0.5 centres it vertically, so it overlaps the right end of the header area.
            AbsoluteLayout.SetLayoutBounds(deleteButton, new Rectangle(1, 0.5, 0.25, 0.5));
            AbsoluteLayout.SetLayoutFlags(deleteButton, AbsoluteLayoutFlags.All);


            Children.Add(headerLabel);
            Children.Add(bodyLabel);
            // The button is added last, so it is drawn above the labels where they overlap.
            Children.Add(deleteButton);
        }

        private static void NightNameUpdated(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is NightView view)
            {
                // Only do things if the layout items are all initialized before this method is called.
                if (view != null && view.headerLabel != null)
                {
                    view.headerLabel.Text = (string)newValue;
                    view.deleteButton.CommandParameter = (string)newValue;


                }
            }
        }

        private static void BodyTextUpdated(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is NightView view)
            {
                // Only do things if the layout items are all initialized before this method is called.
                if (view != null && view.bodyLabel != null)
                {
                    view.bodyLabel.Text = (string)newValue;
                }
            }
        }

        private static void CommandChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is NightView view)
            {
                // Only do things if the layout items are all initialized before this method is called.
                if (view != null && view.deleteButton != null)
                {
                    view.deleteButton.Command = (ICommand)newValue;
                }
            }
        }
    }
}
