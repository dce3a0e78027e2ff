using MibeTec.BackEnd.APIManager.Services;
using JalviFen.Core.ViewModels.Devices;
using Xamarin.Forms.Xaml;

namespace JalviFen.Core.Pages.V3
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Contact
    {
    }
}
