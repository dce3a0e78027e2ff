/*
 * Resource dictionary whose entries come from its paired XAML markup.
 */
using Xamarin.Forms;

namespace JalviFen.Core.Styles
{
    public partial class GeneralStyle : ResourceDictionary
    {
        public GeneralStyle()
        {
            // Loads the XAML-declared resources into this dictionary.
            InitializeComponent();
        }
    }
}
