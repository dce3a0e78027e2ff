using Xamarin.Forms.Xaml;

namespace JalviFen.Core.Pages.V3
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Contact
    {
    }
}
