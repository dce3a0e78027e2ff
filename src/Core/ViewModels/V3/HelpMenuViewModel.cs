/*
 * Drives the help menu: each cached DelegateCommand pushes one help page, and a back command
 * leaves the menu for a root page chosen by the Bluetooth connection state. As on the device help
 * page, a single isExecuting flag lets only one navigation start per visit and OnNavigatedTo
 * clears it. ToolTipsOn has no field of its own; it reads and writes the ToolTipsOn preference
 * directly, so its value carries across pages and restarts, and ToggleToolTipsCommand flips it.
 */
using System;
using System.Windows.Input;
using Prism.Commands;
using Prism.Navigation;
using JalviFen.Core;
using JalviFen.Enums;
using JalviFen.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace JalviFen.Core.ViewModels.V3
{
	public class HelpMenuViewModel : BaseViewModel, INavigationAware
    {
        private bool isExecuting = false;
        private DelegateCommand _goBackHelp;
        public DelegateCommand GoBackHelp =>
            _goBackHelp ?? (_goBackHelp = new DelegateCommand(async () => await ExecuteGoBackHelp()));

        private DelegateCommand _goHelpConnection;
        public DelegateCommand GoHelpConnection =>
            _goHelpConnection ?? (_goHelpConnection = new DelegateCommand(async () => await ExecuteGoHelpConnection()));

        private DelegateCommand _goHelpApp;
        public DelegateCommand GoHelpApp =>
            _goHelpApp ?? (_goHelpApp = new DelegateCommand(async () => await ExecuteGoHelpApp()));

        private DelegateCommand _goHelpDevice;
        public DelegateCommand GoHelpDevice =>
            _goHelpDevice ?? (_goHelpDevice = new DelegateCommand(async () => await ExecuteGoHelpDevice()));

        private DelegateCommand _goHelpAdvanced;
        public DelegateCommand GoHelpAdvanced =>
            _goHelpAdvanced ?? (_goHelpAdvanced = new DelegateCommand(async () => await ExecuteGoHelpAdvanced()));

        private DelegateCommand _goHelpContact;
        public DelegateCommand GoHelpContact =>
            _goHelpContact ?? (_goHelpContact = new DelegateCommand(async () => await ExecuteGoHelpContact()));

        private DelegateCommand _goHelpAbout;
        public DelegateCommand GoHelpAbout =>
            _goHelpAbout ?? (_goHelpAbout = new DelegateCommand(async () => await ExecuteGoHelpAbout()));
        
        public HelpMenuViewModel(INavigationService navigationService) : base(navigationService) {}

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Cleared on every arrival at the page, including back navigation from a help page, so
            // the menu buttons work again.
            isExecuting = false;
        }

        public bool ToolTipsOn
        {
            // Reads false when the preference has never been written.
            get => Preferences.Get("ToolTipsOn", false);
            set
            {
                Preferences.Set("ToolTipsOn", value);
                // Raised by hand because the value lives in preferences, not in a field
                // SetProperty could compare.
                RaisePropertyChanged(nameof(ToolTipsOn));
            }
        }

        async System.Threading.Tasks.Task ExecuteGoBackHelp()
        {
            if (isExecuting) return;
            isExecuting = true;

            // The leading slash makes these absolute Prism URIs that replace the navigation stack
            // instead of pushing onto it: a connected device goes to MainScreen, any other state
            // to MyMachines.
            if (BluetoothModule.ConnectionState == ConnectionState.Connected)
                await NavigationService.NavigateAsync("/MainScreen");
            else
                await NavigationService.NavigateAsync("/MyMachines");
        }

        async System.Threading.Tasks.Task ExecuteGoHelpConnection()
        {
            if (isExecuting) return;
            isExecuting = true;
            
            await NavigationService.NavigateAsync("ConnectionV3");
        }

        async System.Threading.Tasks.Task ExecuteGoHelpApp()
        {
            if (isExecuting) return;
            isExecuting = true;

            await NavigationService.NavigateAsync("AppSupportV3");
        }

        async System.Threading.Tasks.Task ExecuteGoHelpDevice()
        {
            if (isExecuting) return;
            isExecuting = true;

            // The device entry opens the same ProSupport page as the Pro command on the device
            // help page.
            await NavigationService.NavigateAsync("ProSupport");
        }

        async System.Threading.Tasks.Task ExecuteGoHelpButton()
        {
            if (isExecuting) return;
            isExecuting = true;

            await NavigationService.NavigateAsync("ButtonSupport");
        }

        async System.Threading.Tasks.Task ExecuteGoHelpAdvanced()
        {
            if (isExecuting) return;
            isExecuting = true;

            await NavigationService.NavigateAsync("Advanced");
        }

        async System.Threading.Tasks.Task ExecuteGoHelpContact()
        {
            if (isExecuting) return;
            isExecuting = true;

            await NavigationService.NavigateAsync("Contact");
        }

        async System.Threading.Tasks.Task ExecuteGoHelpAbout()
        {
            if (isExecuting) return;
            isExecuting = true;

            await NavigationService.NavigateAsync("AboutV3");
        }

        /// <summary>
        /// A new Command is built on each read; the toggle writes through the ToolTipsOn setter, so
        /// both the preference and the change notification follow.
        /// </summary>
        public ICommand ToggleToolTipsCommand => new Command(ToggleToolTips);

        void ToggleToolTips()
        {
            ToolTipsOn = !ToolTipsOn;
        }
    }
}
