using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviFen.Core.Styles
{
    public partial class TnStyle : ResourceDictionary
    {
        public TnStyle()
        {
            // Loads the XAML-defined styles; entries are absent until this runs.
            InitializeComponent();
        }

        /// <summary>
        /// Fills this dictionary from the TnStyle XAML file; without this call it stays empty.
        /// </summary>
        private void __InitComponentRuntime()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(TnStyle));
        }
    }
}
