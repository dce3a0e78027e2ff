/*
 * Replaces the XAML content with a grid built in code: a 40-unit header row holding a "Schedule"
 * add control and a "Fade In/Out" switch, and a row below holding the XAML-declared
 * ProTimersCollectionView. Bindings are set by path only, so the commands, opacity, toggle state
 * and item source all resolve against whatever binding context the view inherits.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviFen.Core.UserControls.V3
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimerProView : ContentView
    {
        public TimerProView()
        {
            // Must run before BuildLayout, which reads ProTimersCollectionView; that field is only
            // assigned here.
            InitializeComponent();
            BuildLayout();
        }

        /// <summary>
        /// Builds the layout in code: header row of 40 and the XAML's list filling the rest.
        /// </summary>
        private void BuildLayout()
        {
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            // The cast fails if the application resources have no "BackgroundColor" entry or it is
            // not a Color.
            BackgroundColor = (Color)Application.Current.Resources["BackgroundColor"];

            var grid = new Grid
            {
                Padding = new Thickness(10)
            };
            // The header row is fixed at 40 units; the second row takes all remaining height.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // Star widths split the width left after padding 35:30:35, so a 320-unit view gives
            // 300 usable units, or 105, 90 and 105.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35, GridUnitType.Star) });

            var addTimerStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetRow(addTimerStack, 0);
            Grid.SetColumn(addTimerStack, 0);
            // The stack spans the first two columns, but its tap area below covers column 0 only.
            Grid.SetColumnSpan(addTimerStack, 2);

            var addTimerImage = new Image
            {
                Margin = new Thickness(20, 8, 0, 8),
                Source = ImageSource.FromFile("PlusWhite.png"),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            addTimerImage.SetBinding(VisualElement.OpacityProperty, "CanAddProTimer");
            addTimerStack.Children.Add(addTimerImage);

            var scheduleLabel = new Label
            {
                Style = (Style)Application.Current.Resources["LabelBody"],
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Schedule",
                Margin = new Thickness(5, 0, 0, 0),
                FontSize = 14
            };
            scheduleLabel.SetBinding(VisualElement.OpacityProperty, "CanAddProTimer");
            addTimerStack.Children.Add(scheduleLabel);
            grid.Children.Add(addTimerStack);

            var addTimerArea = new BoxView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            Grid.SetRow(addTimerArea, 0);
            Grid.SetColumn(addTimerArea, 0);
            var addTimerTap = new TapGestureRecognizer();
            addTimerTap.SetBinding(TapGestureRecognizer.CommandProperty, "AddProTimerCommand");
            addTimerArea.GestureRecognizers.Add(addTimerTap);
            // Added after addTimerStack, so in the same cell it lies above the image and label and
            // takes the taps there.
            grid.Children.Add(addTimerArea);

            var fadeStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 0, 20, 0),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(fadeStack, 0);
            Grid.SetColumn(fadeStack, 1);
            // Spans columns 1 and 2 and overlaps addTimerStack in column 1; End alignment keeps it
            // at the right edge.
            Grid.SetColumnSpan(fadeStack, 2);

            var fadeLabel = new Label
            {
                Style = (Style)Application.Current.Resources["LabelBody"],
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Fade In/Out",
                Margin = new Thickness(0, 0, 5, 0),
                FontSize = 14
            };
            fadeStack.Children.Add(fadeLabel);

            var fadeSwitch = new Switch
            {
                Style = (Style)Application.Current.Resources["ToggleSwitch"],
                VerticalOptions = LayoutOptions.Center
            };
            fadeSwitch.SetBinding(Switch.IsToggledProperty, "IsFadeOn");
            var switchScale = new OnPlatform<double>();
            switchScale.Platforms.Add(new On { Platform = new List<string> { "iOS" }, Value = 1.0 });
            // Android draws the switch 1.5 times larger than iOS.
            switchScale.Platforms.Add(new On { Platform = new List<string> { "Android" }, Value = 1.5 });
            fadeSwitch.Scale = switchScale;
            fadeStack.Children.Add(fadeSwitch);
            grid.Children.Add(fadeStack);

            var fadeArea = new BoxView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            Grid.SetRow(fadeArea, 0);
            Grid.SetColumn(fadeArea, 2);
            var fadeTap = new TapGestureRecognizer();
            fadeTap.SetBinding(TapGestureRecognizer.CommandProperty, "ToggleFadeCommand");
            fadeArea.GestureRecognizers.Add(fadeTap);
            // Added after fadeStack, so it lies above the right part of the header and taps in
            // column 2 run ToggleFadeCommand.
            grid.Children.Add(fadeArea);

            // Content is cleared before the XAML collection view is moved into the new grid, and
            // is set to the grid only once the grid is complete.
            Content = null;
            ProTimersCollectionView.VerticalScrollBarVisibility = ScrollBarVisibility.Never;
            Grid.SetRow(ProTimersCollectionView, 1);
            // The list fills row 1 across all three columns.
            Grid.SetColumnSpan(ProTimersCollectionView, 3);
            ProTimersCollectionView.SetBinding(ItemsView.ItemsSourceProperty, "ProTimers");

            grid.Children.Add(ProTimersCollectionView);

            Content = grid;
        }
    }
}
