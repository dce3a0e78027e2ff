/*
 * Code-behind for a XAML resource dictionary whose resources come from its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviFen.Core.Styles
{
    public partial class TnStyle : ResourceDictionary
    {
        public TnStyle()
        {
            // Loads the XAML-declared resources, so lookups made after construction find them.
            InitializeComponent();
        }
    }
}
