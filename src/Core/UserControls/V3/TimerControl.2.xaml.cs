using Prism.Events;
using JalviFen.Extensions;
using Xamarin.Forms;

namespace JalviFen.Core.UserControls.V3
{
    public partial class TimerControl : ContentView
    {
        /// <summary>
        /// Builds the layout in code; bindings resolve against the inherited BindingContext.
        /// </summary>
        public TimerControl()
        {
            InitializeComponent();
        }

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
    }
}
