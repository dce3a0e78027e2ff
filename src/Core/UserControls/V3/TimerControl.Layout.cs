/*
 * Builds the timer panel in code: a header row and a list of timers. The header holds an add
 * button, a Timer label (tapping either runs AddTimer), and the Fade In/Out label and switch. The
 * list shows one three-row entry per timer. Header bindings resolve against the control's
 * BindingContext. Each list row is bound to its own timer item, so the row's tap commands reach
 * back to the control's BindingContext through root.
 */
using JalviFen.Extensions;
using Xamarin.Forms;

namespace JalviFen.Core.UserControls.V3
{
    public partial class TimerControl : ContentView
    {
        /// <summary>
        /// Set by InitializeComponent; these stay null until it has run.
        /// </summary>
        private Switch switchFadeInOut;
        private CollectionView TimersCollectionView;

        /// <summary>
        /// Builds the layout in code; bindings resolve against the inherited BindingContext.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary
            {
                { "InvertBooleanConverter", new InvertBooleanConverter() }
            };
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            BackgroundColor = (Color)Application.Current.Resources["BackgroundColor"];

            var grid = new Grid
            {
                Margin = new Thickness(15, 15, 15, 0),
                ColumnSpacing = 0
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var addButton = new JalviFen.Controls.ImageButton
            {
                HorizontalOptions = LayoutOptions.End,
                Scale = 0.5,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(addButton, 0);
            Grid.SetColumn(addButton, 0);
            addButton.SetBinding(JalviFen.Controls.ImageButton.CommandProperty, "AddTimer");
            addButton.SetBinding(OpacityProperty, "CanAddTimer");
            addButton.SetValue(Image.SourceProperty, ImageSource.FromFile("PlusWhite.png"));
            grid.Children.Add(addButton);

            var timerLabel = new Label
            {
                Margin = new Thickness(0),
                FontSize = 16,
                HorizontalOptions = LayoutOptions.Start,
                Style = (Style)Application.Current.Resources["normalRegularText"],
                Text = "Timer",
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(timerLabel, 0);
            Grid.SetColumn(timerLabel, 1);
            timerLabel.SetBinding(OpacityProperty, "CanAddTimer");
            var timerLabelTap = new TapGestureRecognizer();
            timerLabelTap.SetBinding(TapGestureRecognizer.CommandProperty, "AddTimer");
            timerLabel.GestureRecognizers.Add(timerLabelTap);
            grid.Children.Add(timerLabel);

            var fadeLabel = new Label
            {
                Margin = new Thickness(0, 0, 10, 0),
                FontSize = 14,
                HorizontalOptions = LayoutOptions.End,
                Opacity = 0.5,
                Style = (Style)Application.Current.Resources["normalRegularText"],
                Text = "Fade In/Out",
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(fadeLabel, 0);
            Grid.SetColumn(fadeLabel, 2);
            fadeLabel.SetBinding(IsVisibleProperty, "HasFadeV1");
            grid.Children.Add(fadeLabel);

            switchFadeInOut = new Switch
            {
                HorizontalOptions = LayoutOptions.Center,
                Style = (Style)Application.Current.Resources["ToggleSwitch"],
                VerticalOptions = LayoutOptions.Center,
                Scale = Device.RuntimePlatform == Device.iOS ? 1.0
                    : Device.RuntimePlatform == Device.Android ? 1.5
                    : 0d
            };
            Grid.SetRow(switchFadeInOut, 0);
            Grid.SetColumn(switchFadeInOut, 3);
            switchFadeInOut.SetBinding(Switch.IsToggledProperty, "IsFadeOn");
            switchFadeInOut.SetBinding(IsVisibleProperty, "HasFadeV1");
            grid.Children.Add(switchFadeInOut);

            var fadeToggleArea = new BoxView
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(fadeToggleArea, 0);
            Grid.SetColumn(fadeToggleArea, 3);
            fadeToggleArea.SetBinding(IsVisibleProperty, "HasFadeV1");
            var fadeToggleTap = new TapGestureRecognizer();
            fadeToggleTap.SetBinding(TapGestureRecognizer.CommandProperty, "ToggleFadeCommand");
            fadeToggleArea.GestureRecognizers.Add(fadeToggleTap);
            grid.Children.Add(fadeToggleArea);

            TimersCollectionView = new CollectionView
            {
                BackgroundColor = Color.Transparent,
                HeightRequest = 100,
                ItemSizingStrategy = ItemSizingStrategy.MeasureFirstItem,
                ItemsUpdatingScrollMode = ItemsUpdatingScrollMode.KeepLastItemInView,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never
            };
            Grid.SetRow(TimersCollectionView, 1);
            Grid.SetColumnSpan(TimersCollectionView, 4);
            TimersCollectionView.SetBinding(ItemsView.ItemsSourceProperty, "Timers");
            var timerItemTemplate = new TimerItemTemplate();
            var timerTemplate = new DataTemplate(timerItemTemplate.LoadDataTemplate);
            timerItemTemplate.parentValues = new object[] { timerTemplate, TimersCollectionView, grid, this };
            timerItemTemplate.root = this;
            TimersCollectionView.ItemTemplate = timerTemplate;
            grid.Children.Add(TimersCollectionView);

            Content = grid;
        }

        /// <summary>
        /// Builds one row for a TimerModel item; the commands come from root's BindingContext.
        /// </summary>
        private class TimerItemTemplate
        {
            public object[] parentValues;
            /// <summary>
            /// The control whose BindingContext holds the row commands (see AddTap). Its
            /// TimePicker_PropertyChanged receives every picker's changes. It must be set before
            /// the first row is built.
            /// </summary>
            public TimerControl root;

            /// <summary>
            /// Called by the DataTemplate once for every row the list realizes, building a new tree
            /// each time. The rows are: name, enabled switch and X; Start and Stop times; then the
            /// seven day buttons.
            /// </summary>
            public object LoadDataTemplate()
            {
                var row = new Grid { Margin = new Thickness(0, 10), RowSpacing = 5, ColumnSpacing = 10 };
                row.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
                row.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
                row.RowDefinitions.Add(new RowDefinition { Height = new GridLength(36) });
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });

                var name = NewLabel(null);
                name.SetBinding(Label.TextProperty, "Name");
                row.Children.Add(name, 0, 0);

                var enabledSwitch = new Switch { Style = (Style)Application.Current.Resources["ToggleSwitch"], HorizontalOptions = LayoutOptions.End };
                enabledSwitch.SetBinding(Switch.IsToggledProperty, "Enabled");
                row.Children.Add(enabledSwitch, 1, 0);
                // This transparent box is added after the switch in the same cell, so it sits on
                // top and takes the tap. The tap runs EnableTimerCommand with the whole item (path
                // "."); the switch itself only displays Enabled.
                var enableArea = new BoxView { BackgroundColor = Color.Transparent };
                AddTap(enableArea, "EnableTimerCommand", ".");
                row.Children.Add(enableArea, 1, 0);

                var delete = NewLabel("X");
                AddTap(delete, "DeleteTimerCommand", "Id");
                row.Children.Add(delete, 2, 0);

                row.Children.Add(NewTime("Start", "StartTimerCommand", "StartTime", "ShowStartTime"), 0, 1);
                row.Children.Add(NewTime("Stop", "StopTimerCommand", "StopTime", "ShowStopTime"), 1, 1);

                var days = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 8 };
                // Letters repeat (T, S), so a day is identified by its index, Sunday first, not by
                // its letter.
                string[] letters = { "S", "M", "T", "W", "T", "F", "S" };
                for (int i = 0; i < letters.Length; i++)
                {
                    var day = NewLabel(letters[i]);
                    day.WidthRequest = 36;
                    day.HorizontalTextAlignment = TextAlignment.Center;
                    // The index is baked into the path string at build time. When i is 2, the
                    // trigger watches "WeekDays[2].IsOn" and the tap passes WeekDays[2].
                    var dayOn = new DataTrigger(typeof(Label)) { Binding = new Binding($"WeekDays[{i}].IsOn"), Value = true };
                    dayOn.Setters.Add(new Setter { Property = BackgroundColorProperty, Value = Application.Current.Resources["DaySelectedActive"] });
                    day.Triggers.Add(dayOn);
                    AddTap(day, "ToggleWeekDayCommand", $"WeekDays[{i}]");
                    days.Children.Add(day);
                }
                // Left 0, right 3, top 2, bottom 3: the day strip spans all three columns of the
                // third row.
                row.Children.Add(days, 0, 3, 2, 3);

                return row;
            }

            private View NewTime(string text, string command, string time, string show)
            {
                var stack = new StackLayout { Orientation = StackOrientation.Horizontal };
                var label = NewLabel(text);
                AddTap(label, command, ".");
                stack.Children.Add(label);

                var picker = new TimePicker { Style = (Style)Application.Current.Resources["timePickers"] };
                picker.SetBinding(TimePicker.TimeProperty, time);
                picker.SetBinding(IsVisibleProperty, show);
                picker.PropertyChanged += root.TimePicker_PropertyChanged;
                stack.Children.Add(picker);
                return stack;
            }

            private static Label NewLabel(string text)
            {
                return new Label
                {
                    Style = (Style)Application.Current.Resources["normalRegularText"],
                    FontSize = 16,
                    Text = text,
                    VerticalTextAlignment = TextAlignment.Center
                };
            }

            private void AddTap(View view, string command, string parameter)
            {
                var tap = new TapGestureRecognizer();
                // The command path goes through root because the row's own BindingContext is the
                // timer item, which has no commands. The parameter binding below has no source, so
                // it still reads from the item: "." passes the item itself and "Id" passes its Id.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext." + command, source: root));
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, parameter);
                view.GestureRecognizers.Add(tap);
            }
        }
    }
}
