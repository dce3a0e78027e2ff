/*
 * Builds the connection help page in code: a fixed header with a back tap area over a scrolling
 * grid of numbered steps, a contact row and a fatal-email notice. Helpers create step frames and
 * labels, place views in grid cells and look up styles.
 */
using JalviFen.Extensions;
using Xamarin.Forms;

namespace JalviFen.Core.Pages.V3
{
    public partial class ConnectionV3 : ContentPage
    {
        /// <summary>
        /// Row 11 holds both the contact row and the alert image with its label; the inverted
        /// converter shows exactly one side for either value of FatalEmailLabelVisible.
        /// </summary>
        private void InitializeComponent()
        {
            var invertBooleanConverter = new InvertBooleanConverter();
            Resources = new ResourceDictionary();
            Resources.Add("InvertBooleanConverter", invertBooleanConverter);
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);

            var rootGrid = new Grid
            {
                Margin = new Thickness(40, 20, 40, 20),
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(37) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(70) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Star) });
            rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Star) });

            var backLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 0,
                Orientation = StackOrientation.Horizontal
            };
            backLayout.Children.Add(new Label
            {
                Text = "\uF053",
                FontFamily = "FontAwesomeSolid",
                FontSize = 18,
                Margin = new Thickness(0, 0, 5, 0),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start
            });
            backLayout.Children.Add(new Label
            {
                Style = (Style)FindResource("BackScreenButton"),
                FontSize = 16,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            });
            AddToGrid(rootGrid, backLayout, 0, 0, 2);

            var headerLabel = new Label
            {
                Margin = new Thickness(0, 0, 0, 5),
                Style = (Style)FindResource("HelpConnectionPageHeader"),
                VerticalTextAlignment = TextAlignment.End,
                HorizontalTextAlignment = TextAlignment.Start
            };
            AddToGrid(rootGrid, headerLabel, 1, 0, 2);

            var backTapArea = new BoxView
            {
                Margin = new Thickness(-40, 0, 0, 40),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.Transparent
            };
            var backTap = new TapGestureRecognizer();
            backTap.SetBinding(TapGestureRecognizer.CommandProperty, "GoBack");
            backTapArea.GestureRecognizers.Add(backTap);
            Grid.SetRowSpan(backTapArea, 2);
            AddToGrid(rootGrid, backTapArea, 0, 0);

            var separator = new BoxView
            {
                HeightRequest = 1,
                Color = (Color)FindResource("InactiveButtonColor"),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center
            };
            AddToGrid(rootGrid, separator, 2, 0, 2);

            var scrollView = new ScrollView
            {
                Margin = new Thickness(0, 10, 0, 0),
                VerticalScrollBarVisibility = ScrollBarVisibility.Never
            };
            Grid.SetRow(scrollView, 3);
            Grid.SetColumnSpan(scrollView, 2);

            var contentGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            foreach (var height in new double[] { 80, 70, 70, 70, 70, 90, 60, 60, 60, 60, 10, 80 })
            {
                contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(height) });
            }
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var requirementsLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Style = (Style)FindResource("HelpConnectionRequirements")
            };
            AddToGrid(contentGrid, requirementsLabel, 0, 0, 2);

            AddToGrid(contentGrid, CreateNumberFrame("1", LayoutOptions.Center), 1, 0);
            AddToGrid(contentGrid, CreateStepLabel("HelpConnection1", null), 1, 1);
            AddToGrid(contentGrid, CreateNumberFrame("2", LayoutOptions.Start), 2, 0);
            AddToGrid(contentGrid, CreateStepLabel("HelpConnection2", null), 2, 1);
            AddToGrid(contentGrid, CreateNumberFrame("3", LayoutOptions.Start), 3, 0);
            AddToGrid(contentGrid, CreateStepLabel("HelpConnection3", null), 3, 1);
            AddToGrid(contentGrid, CreateNumberFrame("4", LayoutOptions.Start), 4, 0);
            AddToGrid(contentGrid, CreateStepLabel("HelpConnection4", null), 4, 1);

            var moreSupportLabel = new Label
            {
                VerticalOptions = LayoutOptions.Start,
                Style = (Style)FindResource("HelpConnectionMoreSupport"),
                LineHeight = 1.3
            };
            AddToGrid(contentGrid, moreSupportLabel, 5, 0, 2);

            AddToGrid(contentGrid, CreateNumberFrame("1", LayoutOptions.Start), 6, 0);
            AddToGrid(contentGrid, CreateStepLabel("HelpConnection5", 16), 6, 1);
            AddToGrid(contentGrid, CreateNumberFrame("2", LayoutOptions.Start), 7, 0);
            AddToGrid(contentGrid, CreateStepLabel("HelpConnection6", 16), 7, 1);
            AddToGrid(contentGrid, CreateNumberFrame("3", LayoutOptions.Start), 8, 0);
            AddToGrid(contentGrid, CreateStepLabel("HelpConnection7", 16), 8, 1);
            AddToGrid(contentGrid, CreateNumberFrame("4", LayoutOptions.Start), 9, 0);
            AddToGrid(contentGrid, CreateStepLabel("HelpConnection8", null), 9, 1);

            var contactLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            contactLayout.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("FatalEmailLabelVisible", converter: invertBooleanConverter));
            var contactTap = new TapGestureRecognizer();
            contactTap.SetBinding(TapGestureRecognizer.CommandProperty, "ContactUsCommand");
            contactLayout.GestureRecognizers.Add(contactTap);
            contactLayout.Children.Add(new Label
            {
                Style = (Style)FindResource("StillTrouble"),
                VerticalTextAlignment = TextAlignment.Center
            });
            contactLayout.Children.Add(new Label
            {
                Style = (Style)FindResource("ContactUsUnderlined"),
                VerticalTextAlignment = TextAlignment.Center
            });
            AddToGrid(contentGrid, contactLayout, 11, 0, 2);

            var alertImage = new Image
            {
                Source = ImageSource.FromFile("Yellow_Alert.png"),
                Aspect = Aspect.AspectFit,
                Scale = 0.7,
                VerticalOptions = LayoutOptions.Start
            };
            alertImage.SetBinding(VisualElement.IsVisibleProperty, "FatalEmailLabelVisible");
            AddToGrid(contentGrid, alertImage, 11, 0);

            var fatalEmailLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                Style = (Style)FindResource("FatalEmailSend"),
                LineHeight = 1.3
            };
            fatalEmailLabel.SetBinding(VisualElement.IsVisibleProperty, "FatalEmailLabelVisible");
            AddToGrid(contentGrid, fatalEmailLabel, 11, 1);

            scrollView.Content = contentGrid;
            rootGrid.Children.Add(scrollView);
            Content = rootGrid;
        }

        private Frame CreateNumberFrame(string number, LayoutOptions horizontalOptions)
        {
            return new Frame
            {
                Style = (Style)FindResource("EncircledNumberFrame"),
                HorizontalOptions = horizontalOptions,
                VerticalOptions = LayoutOptions.Start,
                Content = new Label
                {
                    Text = number,
                    Style = (Style)FindResource("EncircledNumber")
                }
            };
        }

        private Label CreateStepLabel(string styleKey, double? fontSize)
        {
            var label = new Label
            {
                Margin = new Thickness(8, 2, 0, 0),
                Style = (Style)FindResource(styleKey)
            };
            // A null size keeps the style's font size, as in row 9.
            if (fontSize.HasValue)
            {
                label.FontSize = fontSize.Value;
            }
            label.LineHeight = 1.3;
            return label;
        }

        private static void AddToGrid(Grid grid, View view, int row, int column, int columnSpan = 1)
        {
            Grid.SetRow(view, row);
            Grid.SetColumn(view, column);
            // A span of 1 is the grid default, so only wider spans are set.
            if (columnSpan > 1)
            {
                Grid.SetColumnSpan(view, columnSpan);
            }
            grid.Children.Add(view);
        }

        private object FindResource(string key)
        {
            // Page resources take precedence; a key found in neither dictionary makes the
            // application indexer throw.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            return Application.Current.Resources[key];
        }
    }
}
