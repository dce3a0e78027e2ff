/*
 * Draws a horizontal level meter of 16 bar images in a one-row, 49-column grid and recolors the
 * bars as a bound decibel value changes. The grid exists only while Calibrated is true: switching
 * it on calls Initialize and then replays the current level, and switching it off tears down every
 * child and definition through Deinitialize. Each level change turns the old and new values into
 * clamped bar counts. It then replaces only the images whose state must change, lighting bars
 * white, yellow or red by column position or returning them to gray.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;
using Rectangle = Xamarin.Forms.Rectangle;

namespace JalviFen.Core.Controls.V3
{
    public class DecibelLevelControl : Grid
    {
        #region Bindable Properties

        /// <summary>
        /// Two-way binding with default 0; every change runs OnDecibelLevelChanged, which does
        /// nothing unless Calibrated is true.
        /// </summary>
        public static readonly BindableProperty DecibelLevelProperty =
         BindableProperty.Create(nameof(DecibelLevel), typeof(float), typeof(DecibelLevelControl), 0f, BindingMode.TwoWay, null, OnDecibelLevelChanged);

        public bool Calibrated
        {
            get { return (bool)GetValue(CalibratedProperty); }
            set { SetValue(CalibratedProperty, value); }
        }

        /// <summary>
        /// Defaults to false; its change handler is what builds or removes the meter's children, so
        /// the control stays empty until this is set true.
        /// </summary>
        public static readonly BindableProperty CalibratedProperty =
            BindableProperty.Create(nameof(Calibrated), typeof(bool), typeof(DecibelLevelControl), false, BindingMode.TwoWay, null, OnCalibratedPropertyChanged);

        #endregion Bindable properties

        #region instance variables


        /// <summary>
        /// The display bars.
        /// </summary>
        private List<Image> DisplayBars;

        #endregion

        #region Fields

        /// <summary>
        /// The d blevel height.
        /// </summary>
        private static int dBlevelHeight = 39;

        /// <summary>
        /// The d blevel width.
        /// </summary>
        private static int dBlevelWidht = 8;

        /// <summary>
        /// The scale factor.
        /// </summary>
        private static double scaleFactor = 1.7;

        /// <summary>
        /// The db space columns.
        /// </summary>
        private const int dBSpaceColumns = 2;

        /// <summary>
        /// The middle space columns.
        /// </summary>
        private const int middleSpaceColumns = 2;

        /// <summary>
        /// The leading space columns.
        /// </summary>
        private const int leadingSpaceColumns = 1;

        /// <summary>
        /// The white dots bar.
        /// </summary>
        private const int whiteDotsBar = 6;

        /// <summary>
        /// The red dots bar.
        /// </summary>
        private const int redDotsBar = 11;

        /// <summary>
        /// The total bars.
        /// </summary>
        private const int totalBars = 16;

        /// <summary>
        /// The total columns.
        /// </summary>
        private const int totalColumns = 49;

        /// <summary>
        /// The white dots column.
        /// </summary>
        private const int whiteDotsColumn = 16;

        /// <summary>
        /// The red dots column.
        /// </summary>
        private const int redDotsColumn = 31;

        #endregion


        public DecibelLevelControl()
        {
            // Calibrated still holds its default false at this point, so the grid is built when
            // the property is later set true.
            if (Calibrated)
            {
                Initialize();
            }
           
        }

        private void Initialize()
        {
            RowSpacing = 0;
            ColumnSpacing = 0;
            // A fresh list on every build keeps index n mapped to the image in column 1 + 3n, even
            // after a Deinitialize and rebuild.
            DisplayBars = new List<Image>();
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // 49 columns = 1 leading column + 16 × (1 bar column + 2 spacer columns).
            for (int i = 0; i < totalColumns; i++)
            {
                ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            }
            Label label30 = new Label
            {
                Text = "30",
                TextColor = Color.FromHex("#FFFFFF"),
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),

            };
            Label label50 = new Label
            {
                Text = "50",
                TextColor = Color.FromHex("#FFFFFF"),
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),

            };
            Label label70 = new Label
            {
                Text = "70",
                TextColor = Color.FromHex("#FFFFFF"),
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),

            };
            Label labeldB = new Label
            {
                Text = "dB",
                TextColor = Color.FromHex("#FFFFFF"),
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 16,
                Margin = new Thickness(-15, 0, 0, 0),
            };
            // (1 + 2) × 16 + 1 = 49, which follows the last bar at column 46 and its two spacer
            // columns; the negative left margin pulls the label back toward the bars.
            Children.Add(labeldB, (1 + middleSpaceColumns) * (totalBars) + leadingSpaceColumns, 0);
            SetColumnSpan(label30, 7);
            SetColumnSpan(label50, 7);
            SetColumnSpan(label70, 7);
            SetColumnSpan(labeldB, 7);

            int barIndex = 0;
            // Stepping by 3 from column 1 places bars at columns 1, 4, …, 46, exactly totalBars =
            // 16 images, stored in DisplayBars from left to right. Only the first starts white;
            // the rest stay gray until a level arrives.
            for (int i = leadingSpaceColumns; i < totalColumns; i += 1 + middleSpaceColumns)
            {
                
                if (barIndex == 0)
                {
                    DisplayBars.Add(new Image { Source = "dBLevelWhite.png", WidthRequest = dBlevelWidht, HeightRequest = dBlevelHeight, HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill, Scale = scaleFactor });
                } else
                {
                    DisplayBars.Add(new Image { Source = "dBLevelGray.png", WidthRequest = dBlevelWidht, HeightRequest = dBlevelHeight, HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill, Scale = scaleFactor });
                }
                Children.Add(DisplayBars[barIndex], i, 0);
                
                barIndex++;
            }
        }

        private void Deinitialize()
        {
            // The loop runs over a snapshot copy, so it turns once per original child while
            // RemoveAt(0) shrinks the live collection.
            foreach (View child in Children.ToList())
            {
                Children.RemoveAt(0);
            }
            // Clearing the definitions stops a later Initialize from appending a second set of 49
            // columns.
            RowDefinitions.Clear();
            ColumnDefinitions.Clear();
        }

        public float DecibelLevel
        {
            get { return (float)GetValue(DecibelLevelProperty); }
            set { SetValue(DecibelLevelProperty, value); }
        }

        private static void OnDecibelLevelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as DecibelLevelControl;

            if (control != null && control.Calibrated)
            {
                // A level maps to a lit-bar count as (level − 26) / 4, truncated toward zero and
                // then clamped to 0..16. For example, 60 dB gives 34 / 4 = 8.5, so 8 bars; 26 dB
                // or less gives 0, and 90 dB or more gives 16.
                int newNumberBar = (int)(((float)newValue - 26f)/4f);
                int oldNumberBar = (int)(((float)oldValue - 26f)/4f);
                oldNumberBar = oldNumberBar < 0 ? 0 : oldNumberBar;
                oldNumberBar = oldNumberBar > totalBars ? totalBars : oldNumberBar;
                newNumberBar = newNumberBar < 0 ? 0 : newNumberBar;
                newNumberBar = newNumberBar > totalBars ? totalBars : newNumberBar;

                // A rise rebuilds every bar from 0 up to the new count, not only the added ones,
                // so each lit bar takes its color from its column; equal counts change nothing.
                if (newNumberBar > oldNumberBar)
                {
                    for (int i = 0; i < newNumberBar; i++)
                    {
                        int colorColumnPosition = leadingSpaceColumns + i * (1 + middleSpaceColumns);
                        // The old image leaves the grid before its DisplayBars slot is replaced,
                        // so each bar column holds just the current image.
                        control.Children.Remove(control.DisplayBars[i]);
                        // Column bands: columns 1–16 (bars 0–5) are white, columns 19–28 (bars
                        // 6–10) yellow, and columns 31–46 (bars 11–15) red. For 8 lit bars that
                        // gives six white and two yellow.
                        if (colorColumnPosition <= whiteDotsColumn) //White
                        {
                            control.DisplayBars[i] = new Image { Source = "dBLevelWhite.png", WidthRequest = dBlevelWidht, HeightRequest = dBlevelHeight, HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill, Scale = scaleFactor };
                        }
                        else if (colorColumnPosition < redDotsColumn) //Yellow
                        {
                            control.DisplayBars[i] = new Image { Source = "dBLevelYellow.png", WidthRequest = dBlevelWidht, HeightRequest = dBlevelHeight, HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill, Scale = scaleFactor };
                        }
                        else //Red
                        {
                            control.DisplayBars[i] = new Image { Source = "dBLevelRed.png", WidthRequest = dBlevelWidht, HeightRequest = dBlevelHeight, HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill, Scale = scaleFactor };
                        }
                        control.Children.Add(control.DisplayBars[i], colorColumnPosition, 0);
                    }
                } else if (newNumberBar < oldNumberBar)
                {
                    // A fall grays bars from the old top down to index newNumberBar and leaves
                    // lower bars as they are. Dropping to 0 also grays bar 0, which Initialize had
                    // started white.
                    for (int i = oldNumberBar - 1; i >= newNumberBar; i--)
                    {
                        int colorColumnPosition = leadingSpaceColumns + i * (1 + middleSpaceColumns);
                        control.Children.Remove(control.DisplayBars[i]);
                        control.DisplayBars[i] = new Image { Source = "dBLevelGray.png", WidthRequest = dBlevelWidht, HeightRequest = dBlevelHeight, HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill, Scale = scaleFactor };
                        control.Children.Add(control.DisplayBars[i], colorColumnPosition, 0);
                    }
                }
            }
        }

        private static void OnCalibratedPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as DecibelLevelControl;

            if ((bool)newValue == true)
            {
                control.Initialize();
                // Passing 0 as the old level makes the replay count as a rise from zero bars, so
                // every bar up to the current level is colored at once.
                OnDecibelLevelChanged(control, 0f, control.DecibelLevel);
            } else
            {
                control.Deinitialize();
            }
        }


    }

}
