/*
 * A start page whose only action moves to the AddDevice page. The command is created once, on
 * first read, and reused; the page's navigation hooks do nothing.
 */
using Prism.Commands;
using Prism.Navigation;
using JalviFen.Core.Pages.V3;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace JalviFen.Core.ViewModels.V3
{
    public class StartScreenViewModel : JalviFen.ViewModels.BaseViewModel
    {
        private DelegateCommand _getStarted;
        public DelegateCommand GetStarted =>
            _getStarted ?? (_getStarted = new DelegateCommand(async () =>
            {
                await ExecuteGetStarted();
                return;
            }));

        public StartScreenViewModel(INavigationService navigationService) : base(navigationService)
        {
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        { 
        }

        private async Task ExecuteGetStarted()
        {
            await NavigationService.NavigateAsync($"{nameof(AddDevice)}");
        }
    }
}
