/*
 * Offers two navigation commands for a connection help page: retry goes to the Connecting page and
 * more help to the HelpMenu page, both relative to the current page.
 */
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Navigation;
using JalviFen.ViewModels;
using Xamarin.Forms;


namespace JalviFen.Core.ViewModels.V3
{
    public class CalibrationConnectionViewModel : BaseViewModel
    {
        DelegateCommand _goRetry;
        /// <summary>
        /// Each command is built on first read and cached in its field, so the view always binds
        /// the same instance.
        /// </summary>
        public DelegateCommand GoRetry => _goRetry ?? (_goRetry = new DelegateCommand(async () => await ExecuteRetry()));

        DelegateCommand _goMoreHelp;
        public DelegateCommand GoMoreHelp => _goMoreHelp ?? (_goMoreHelp = new DelegateCommand(async () => await ExecuteMoreHelp()));


        public CalibrationConnectionViewModel(INavigationService navigationService) : base(navigationService)
        {
        }

        async Task ExecuteRetry()
        {
           await NavigationService.NavigateAsync("Connecting");
        }

        async Task ExecuteMoreHelp()
        {
            await NavigationService.NavigateAsync("HelpMenu");
        }
    }
}
