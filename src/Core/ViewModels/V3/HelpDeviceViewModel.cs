/*
 * Offers three help topics, each a cached DelegateCommand that pushes its own page. All three
 * share one isExecuting flag: the first command to run sets it and nothing clears it until
 * OnNavigatedTo runs, so repeated taps start only one navigation per visit.
 */
using System;
using Prism.Commands;
using Prism.Navigation;
using JalviFen.Core;
using JalviFen.ViewModels;

namespace JalviFen.Core.ViewModels.V3
{
	public class HelpDeviceViewModel : BaseViewModel, INavigationAware
    {
        private bool isExecuting = false;
        private DelegateCommand _goHelpPRIROZO;
        /// <summary>
        /// The command is created on first read and the same instance is returned afterwards.
        /// </summary>
        public DelegateCommand GoHelpPRIROZO =>
            _goHelpPRIROZO ?? (_goHelpPRIROZO = new DelegateCommand(async () => await ExecuteGoHelpPRIROZO()));

        private DelegateCommand _goHelpPRIROZOPro;
        public DelegateCommand GoHelpPRIROZOPro =>
            _goHelpPRIROZOPro ?? (_goHelpPRIROZOPro = new DelegateCommand(async () => await ExecuteGoHelpPRIROZOPro()));

        private DelegateCommand _goHelpPRIROZOButton;
        public DelegateCommand GoHelpPRIROZOButton =>
            _goHelpPRIROZOButton ?? (_goHelpPRIROZOButton = new DelegateCommand(async () => await ExecuteGoHelpPRIROZOButton()));

        async System.Threading.Tasks.Task ExecuteGoHelpPRIROZO()
        {
            if (isExecuting) return;
            isExecuting = true;

            await NavigationService.NavigateAsync("WNM");
        }

        async System.Threading.Tasks.Task ExecuteGoHelpPRIROZOPro()
        {
            if (isExecuting) return;
            isExecuting = true;

            await NavigationService.NavigateAsync("ProSupport");
        }

        async System.Threading.Tasks.Task ExecuteGoHelpPRIROZOButton()
        {
            if (isExecuting) return;
            isExecuting = true;

            await NavigationService.NavigateAsync("ButtonSupport");
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Reset whenever this page becomes the navigation target, including on the way back
            // from a topic page, which lets the commands run again.
            isExecuting = false;
        }

        public HelpDeviceViewModel(INavigationService navigationService) : base(navigationService) {}
    }
}
