/*
 * Lays out the fixed scale numbers 30, 50 and 70 as white 13-point labels in a single 51-unit row
 * divided into 49 equal columns. Everything is created once from the constructor, and nothing is
 * bound or updated afterwards.
 */
using Xamarin.Forms;

namespace JalviFen.Core.Controls.V3
{
    public class DecibelNumbers : Grid
    {
        #region Constant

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
        /// The total bars.
        /// </summary>
        private const int totalBars = 16;

        /// <summary>
        /// The total columns.
        /// </summary>
        private const int totalColumns = 49;

        #endregion

        public DecibelNumbers()
        {
            Initialize();
        }

        private void Initialize()
        {
            RowSpacing = 0;
            ColumnSpacing = 0;
            // This uses the same 49 equal columns as DecibelLevelControl, so when both grids get
            // equal width, a column index covers the same horizontal share in each.
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(51, GridUnitType.Absolute) });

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
                FontSize = 13,
            };
            Label label50 = new Label {
                Text = "50",
                TextColor = Color.FromHex("#FFFFFF"),
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start,
                FontSize = 13,
            };
            Label label70 = new Label
            {
                Text = "70",
                TextColor = Color.FromHex("#FFFFFF"),
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start,
                FontSize = 13,
            };
            // Column 1 matches the first bar column of DecibelLevelControl. Each label spans 7
            // columns, and NoWrap keeps its text on one line. 30 is start-aligned from its column,
            // while 50 and 70 are centered within their spans.
            Children.Add(label30, 1, 0);
            Children.Add(label50, 11, 0);
            Children.Add(label70, 24, 0);
            SetColumnSpan(label30, 7);
            SetColumnSpan(label50, 7);
            SetColumnSpan(label70, 7);
        }
    }
}
