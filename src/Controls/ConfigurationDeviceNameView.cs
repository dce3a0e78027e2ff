/*
 * A layout holding one hidden Entry that asks for a device name. Setting Discovered to true
 * clears, shows, enables and focuses the entry. When the entry loses focus, empty text is replaced
 * with a generated default name. The text is then passed to NameChangedCommand, and the entry is
 * hidden and disabled again. Setting Discovered to false hides the entry without running the
 * command.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace JalviFen.Controls
{
    public class ConfigurationDeviceNameView : AbsoluteLayout
    {
        public static readonly BindableProperty NameChangedCommandProperty =
            BindableProperty.Create(nameof(NameChangedCommand), typeof(ICommand), typeof(ImageButton), null);

        /// <summary>
        /// Discovered stays true after the name is entered. Because setting an equal value raises
        /// no callback, it must go to false before a later true shows the entry again.
        /// </summary>
        public static readonly BindableProperty DiscoveredProperty = BindableProperty.Create(
            nameof(Discovered), typeof(bool), typeof(ConfigurationDeviceNameView), false, propertyChanged: DiscoveredChanged);

        private Entry nameEntry;

        public ICommand NameChangedCommand
        {
            get => (ICommand)GetValue(NameChangedCommandProperty);
            set => SetValue(NameChangedCommandProperty, value);
        }

        public bool Discovered
        {
            get => (bool)GetValue(DiscoveredProperty);
            set => SetValue(DiscoveredProperty, value);
        }

        public ConfigurationDeviceNameView()
        {
            // The entry starts hidden and is shown only through DiscoveredChanged.
            nameEntry = new Entry { TextColor = Color.White, BackgroundColor = Color.Transparent, HorizontalTextAlignment = TextAlignment.Center, IsVisible = false, Placeholder = "Enter a Name" };
            nameEntry.Unfocused += NameEntry_Unfocused;

            // Proportional bounds of 0.5, 0.5, 1, 1 with AbsoluteLayoutFlags.All make the entry
            // fill the whole layout, centered.
            SetLayoutBounds(nameEntry, new Rectangle(.5, .5, 1, 1));
            SetLayoutFlags(nameEntry, AbsoluteLayoutFlags.All);

            Children.Add(nameEntry);

        }

        public void SuppressButtonCommand(object parameter)
        {

        }


        private void NameEntry_Unfocused(object sender, FocusEventArgs e)
        {
            // Only the exact empty string is replaced. DiscoveredChanged sets the text to ""
            // before focusing, so an untouched entry lands here.
            if (nameEntry.Text == "")
            {
                Random rnd = new Random();
                // Default name is "PRIROZO " plus a number from 0 to 9999, e.g. "PRIROZO 4821";
                // two devices can draw the same number.
                nameEntry.Text = "PRIROZO " + rnd.Next(0, 10000).ToString();
            }
            // The command receives the final name, either typed or generated. Without a bound
            // command, the name is just left in the entry.
            if (NameChangedCommand != null)
            {
                NameChangedCommand.Execute(nameEntry.Text);
            }
            nameEntry.IsEnabled = false;
            nameEntry.IsVisible = false;
        }

        private static void DiscoveredChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ConfigurationDeviceNameView dn)
            {
                // The entry field is set in the constructor, so this check guards only against a
                // null newValue before the cast.
                if (dn.nameEntry != null && newValue != null)
                {
                    if ((bool)newValue == true)
                    {
                        dn.nameEntry.Text = "";
                        dn.nameEntry.IsVisible = true;
                        dn.nameEntry.IsEnabled = true;
                        // Focusing lets the user type right away, and the later Unfocused event
                        // finishes the naming.
                        dn.nameEntry.Focus();
                    }
                    else
                    {
                        dn.nameEntry.IsVisible = false;
                        dn.nameEntry.IsEnabled = false;
                    }
                }
            }
        }
    }
}
