// Stand-in for Prism's IPageDialogService (Prism.Services): alerts shown through Page.DisplayAlert of the
// page the service is bound to, else of the page on top.
using System.Threading.Tasks;
using Prism.Common;
using Xamarin.Forms;

namespace Prism.Services
{
    public interface IPageDialogService
    {
        Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton);

        Task DisplayAlertAsync(string title, string message, string cancelButton);
    }

    internal class PageDialogService : IPageDialogService
    {
        private readonly Page _page;

        public PageDialogService(Page page)
        {
            _page = page;
        }

        private Page Page => _page ?? PageUtilities.GetCurrentPage(Application.Current.MainPage);

        public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton)
        {
            return Page.DisplayAlert(title, message, acceptButton, cancelButton);
        }

        public Task DisplayAlertAsync(string title, string message, string cancelButton)
        {
            return Page.DisplayAlert(title, message, cancelButton);
        }
    }
}
