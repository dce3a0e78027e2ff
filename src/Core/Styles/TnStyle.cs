using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviFen.Core.Styles
{
    [XamlFilePath("Styles\\TnStyle.xaml")]
    public partial class TnStyle : ResourceDictionary
    {
        /// <summary>
        /// Fills this dictionary from the TnStyle XAML file; without this call it stays empty.
        /// </summary>
        private void __InitComponentRuntime()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(TnStyle));
        }
    }
}
