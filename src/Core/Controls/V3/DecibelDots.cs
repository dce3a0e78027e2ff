/*
 * Builds a fixed one-row strip of two marker images. A 37-unit row is split into 52 equal columns,
 * and a white and a red circle image go into two of them. All layout happens once, from the
 * constructor, and nothing changes afterwards.
 */
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

namespace JalviFen.Core.Controls.V3
{
    public class DecibelDots : Grid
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
        private const int leadingSpaceColumns = 4;

        /// <summary>
        /// The total bars.
        /// </summary>
        private const int totalBars = 16;

        /// <summary>
        /// The total columns.
        /// </summary>
        private const int totalColumns = 52;

        #endregion

        public DecibelDots()
        {
            Initialize();
        }

        private void Initialize()
        {
            RowSpacing = 0;
            ColumnSpacing = 0;
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(37, GridUnitType.Absolute) });

            for (int i = 0; i < totalColumns; i++)
            {
                ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            }

            // EndAndExpand pins each circle to the bottom of the row. The negative margins let the
            // white circle reach 4 units past its column's right edge and the red one 3 units past
            // its left edge.
            Image imageWhite = new Image
            {
                Source = "dBCircleWhite.png",
                VerticalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 0, -4, 0),

            };
            Image imageRed = new Image
            {
                Source = "dBCircleRed.png",
                VerticalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(-3, 0, 0, 0),
            };
            // Columns 15 and 29, out of 0 to 51, fix where the two markers sit; moving them or
            // changing the column count shifts the markers against anything laid out beside this
            // strip.
            Children.Add(imageWhite, 15, 0);
            Children.Add(imageRed, 29, 0);
        }
    }
}
