/*
 * Renders a list of items in the StackSnoozes layout from a per-item template built in code, and
 * starts a search on the page's binding context when the page appears. Each item's properties such
 * as Name, Id, IsCurrent and IsSearchingFor come from the item itself. Commands and page-wide
 * flags are reached through StackSnoozes' own BindingContext, which is the page's context.
 * GetResource supplies every style, color and converter the template uses, looking first at the
 * page's resources and then at the application's.
 */
using Microsoft.AppCenter.Analytics;
using Rg.Plugins.Popup.Extensions;
using JalviFen.Core.Services;
using JalviFen.Core.ViewModels.V3;
using System;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;

namespace JalviFen.Core.Pages.V3
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class MainScreen : ContentPage
    {
        public MainScreen()
        {
            // Both navigation settings are attached properties on the page, so they can be set
            // before the XAML is loaded.
            NavigationPage.SetBackButtonTitle(this, "Back");
            NavigationPage.SetHasNavigationBar(this, false);

            InitializeComponent();

            // Must come after InitializeComponent, because StackSnoozes is assigned from the XAML
            // there and is null before it.
            BindableLayout.SetItemTemplate(StackSnoozes, CreatePrirozoTemplate());
        }

        /// <summary>
        /// The binding context is used through dynamic, so IsSearchingFor and IsSearchingForPrirozo
        /// are resolved at run time. A context lacking them throws a RuntimeBinderException here
        /// rather than failing to compile.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // A search starts only when none is already running, so showing the page again does
            // not start a second one.
            if (!((dynamic)this.BindingContext).IsSearchingFor)
                await ((dynamic)this.BindingContext).IsSearchingForPrirozo(null, null);
        }

        /// <summary>
        /// Page-level resources take priority over application-level ones with the same key. A key
        /// found in neither dictionary makes the application dictionary's indexer throw, so each
        /// key used below must exist in one of them.
        /// </summary>
        private object GetResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            return Application.Current.Resources[key];
        }

        private DataTemplate CreatePrirozoTemplate()
        {
            // The factory runs once per item, so every item gets its own grid and controls, and
            // GetResource is called again for each.
            return new DataTemplate(() =>
            {
                // The columns are fixed at 100, a star column and 100, so on a 400-wide screen the
                // middle column gets 200. The rows are 80 for the image, star for the name, 1 for
                // the separator and auto for the extra label.
                var grid = new Grid
                {
                    Margin = new Thickness(0, 10, 0, 0),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(100) },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = new GridLength(100) }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(80) },
                        new RowDefinition { Height = GridLength.Star },
                        new RowDefinition { Height = new GridLength(1) },
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };

                // Separator line, also used as anchor for the options popup
                var boxAnchor = new BoxView
                {
                    StyleId = "BoxAnchor",
                    Margin = new Thickness(30, 0),
                    BackgroundColor = (Color)GetResource("ExpanderSeperatorColor")
                };
                // The one-unit-high third row makes this BoxView a thin line across all three
                // columns.
                Grid.SetRow(boxAnchor, 2);
                Grid.SetColumnSpan(boxAnchor, 3);
                grid.Children.Add(boxAnchor);

                var prirozoImage = new ImageButton
                {
                    StyleId = "PrirozoImage",
                    Aspect = Aspect.AspectFill,
                    BackgroundColor = Color.Transparent,
                    HeightRequest = 80,
                    WidthRequest = 80,
                    HorizontalOptions = LayoutOptions.Center
                };
                Grid.SetRow(prirozoImage, 0);
                Grid.SetColumn(prirozoImage, 1);
                // The source is StackSnoozes because an item control's own BindingContext is the
                // item. Going through the layout's BindingContext reaches the page-level
                // SelectPrirozo command, and the item's Id is passed as its parameter.
                prirozoImage.SetBinding(TouchEffect.CommandProperty, new Binding("BindingContext.SelectPrirozo", source: StackSnoozes));
                prirozoImage.SetBinding(TouchEffect.CommandParameterProperty, new Binding("Id"));
                // The inverted IsCurrent shows the image only for items that are not current.
                // currentLabel uses IsCurrent uninverted in the same cell, so exactly one of the
                // two is visible.
                prirozoImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsCurrent", converter: (IValueConverter)GetResource("InvertBooleanConverter")));
                prirozoImage.SetBinding(VisualElement.OpacityProperty, new Binding("OpacityPrirozo"));
                prirozoImage.SetBinding(ImageButton.SourceProperty, new Binding("ImgPrirozo"));
                grid.Children.Add(prirozoImage);

                var nameStack = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.End
                };
                Grid.SetRow(nameStack, 1);
                Grid.SetColumn(nameStack, 1);

                // The indicator is scaled to 0.7 on iOS and 0.5 on Android. On any other platform
                // the scale is 0, so it takes up no visible size.
                var searchIndicator = new ActivityIndicator
                {
                    Color = Color.White,
                    Scale = Device.RuntimePlatform == Device.iOS ? 0.7 : Device.RuntimePlatform == Device.Android ? 0.5 : 0d
                };
                // This IsSearchingFor belongs to the item, not to the page's context read in
                // OnAppearing. Both the spinning and the visibility follow it, so the spinner
                // disappears when it is false.
                searchIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsSearchingFor"));
                searchIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSearchingFor"));
                nameStack.Children.Add(searchIndicator);

                var prirozoLabel = new Label
                {
                    StyleId = "PrirozoLabel",
                    FontSize = 16,
                    Style = (Style)GetResource("LabelHeader"),
                    TextColor = (Color)GetResource("ExpanderTextColor"),
                    VerticalTextAlignment = TextAlignment.Center
                };
                prirozoLabel.SetBinding(TouchEffect.CommandProperty, new Binding("BindingContext.SelectPrirozo", source: StackSnoozes));
                prirozoLabel.SetBinding(TouchEffect.CommandParameterProperty, new Binding("Id"));
                prirozoLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsCurrent", converter: (IValueConverter)GetResource("InvertBooleanConverter")));
                prirozoLabel.SetBinding(VisualElement.OpacityProperty, new Binding("OpacityPrirozo"));
                prirozoLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                nameStack.Children.Add(prirozoLabel);
                grid.Children.Add(nameStack);

                // Label shown for the current device
                var nameSpan = new Span { Style = (Style)GetResource("ExpanderCurrentDevice") };
                nameSpan.SetBinding(Span.TextProperty, new Binding("Name"));
                // This span has no binding, so whatever it shows comes only from its style.
                var currentSpan = new Span { Style = (Style)GetResource("ExpanderCurrentLabel") };

                var currentLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    FormattedText = new FormattedString
                    {
                        Spans = { nameSpan, currentSpan }
                    }
                };
                Grid.SetRow(currentLabel, 0);
                Grid.SetColumn(currentLabel, 1);
                currentLabel.SetBinding(TouchEffect.CommandProperty, new Binding("BindingContext.SelectPrirozo", source: StackSnoozes));
                currentLabel.SetBinding(TouchEffect.CommandParameterProperty, new Binding("Id"));
                currentLabel.SetBinding(TouchEffect.LongPressCommandProperty, new Binding("BindingContext.ShowOptions", source: StackSnoozes));
                // The converter merges the separator BoxView and the item's Id into one parameter
                // for ShowOptions. The BoxView is the first value and the Id the second.
                currentLabel.SetBinding(TouchEffect.LongPressCommandParameterProperty, new MultiBinding
                {
                    Converter = (IMultiValueConverter)GetResource("CombineParametersConverter"),
                    Bindings =
                    {
                        new Binding(".", source: boxAnchor),
                        new Binding("Id")
                    }
                });
                currentLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsCurrent"));
                grid.Children.Add(currentLabel);

                var optionsButton = new Button
                {
                    StyleId = "OptionsButton",
                    BackgroundColor = Color.Transparent,
                    TextColor = Color.Black,
                    FontFamily = "FontAwesomeSolid",
                    Text = "\uF142"
                };
                Grid.SetRow(optionsButton, 0);
                Grid.SetRowSpan(optionsButton, 1);
                Grid.SetColumn(optionsButton, 2);
                // The button tap sends the same command and the same two-value parameter as the
                // long press on currentLabel. ShowOptions therefore gets one parameter shape from
                // either gesture.
                optionsButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.ShowOptions", source: StackSnoozes));
                optionsButton.SetBinding(Button.CommandParameterProperty, new MultiBinding
                {
                    Converter = (IMultiValueConverter)GetResource("CombineParametersConverter"),
                    Bindings =
                    {
                        new Binding(".", source: boxAnchor),
                        new Binding("Id")
                    }
                });
                grid.Children.Add(optionsButton);

                var additionalLabel = new Label
                {
                    Margin = new Thickness(50, 0, 50, 20)
                };
                Grid.SetRow(additionalLabel, 3);
                Grid.SetColumn(additionalLabel, 0);
                Grid.SetColumnSpan(additionalLabel, 3);
                // Visibility follows a page-level flag, so this label is shown or hidden for every
                // item at once.
                additionalLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.ShowAdditionalLabel", source: StackSnoozes));
                grid.Children.Add(additionalLabel);

                // The grid is the template's root, and its top margin of 10 separates consecutive
                // items in the stack.
                return grid;
            });
        }
    }
}
