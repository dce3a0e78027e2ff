/*
 * The base class for view models: it holds the navigation service, the shared BluetoothModule and,
 * when the second constructor is used, two service APIs. It gives lazily created commands for
 * leaving, going back and jumping to the main or machine pages. It also records the latest
 * navigation parameters and supplies empty Prism lifecycle hooks.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using JalviFen.Core.Interfaces.API;
using JalviFen.Core.Modules;
using JalviFen.Enums;
using JalviFen.Modules;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace JalviFen.ViewModels
{
    public abstract class BaseViewModel : BindableBase, INavigationAware, IDestructible, IInitializeAsync
    {
        #region Private members

        private string _title;

        private DelegateCommand _exit;
        private DelegateCommand _goBack;
        private DelegateCommand _goMainScreen;
        private DelegateCommand _goMyMachines;

        #endregion

        #region Public members

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        /// <summary>
        /// Each command is created on first access and the same instance is returned afterwards.
        /// </summary>
        public DelegateCommand Exit => _exit ?? (_exit = new DelegateCommand(async () => await ExecuteExit()));
        public DelegateCommand GoBack => _goBack ?? (_goBack = new DelegateCommand(async () => await ExecuteGoBack()));
        public DelegateCommand GoMainScreen => _goMainScreen ?? (_goMainScreen = new DelegateCommand(async () => await ExecuteGoMainScreen()));
        public DelegateCommand GoMyMachines => _goMyMachines ?? (_goMyMachines = new DelegateCommand(async () => await ExecuteGoMyMachines()));
        #endregion

        #region Parameters

        /// <summary>
        /// Overwritten on every navigation to or from the page, so it holds the parameters of the
        /// latest one.
        /// </summary>
        protected INavigationParameters NavigationParameters;

        #endregion

        #region Modules

        protected BluetoothModule BluetoothModule { get; }

        #endregion

        #region Services

        protected INavigationService NavigationService { get; }

        #endregion

        #region Services API

        protected IWarrantyServiceAPI WarrantyServiceAPI { get; }
        protected IKlaviyoServiceAPI KlaviyoServiceAPI { get; }

        #endregion

        /// <summary>
        /// Leaves WarrantyServiceAPI and KlaviyoServiceAPI null.
        /// </summary>
        protected BaseViewModel(INavigationService navigationService)
        {
            BluetoothModule = BaseModule<BluetoothModule>.Instance;
            NavigationService = navigationService;
        }

        protected BaseViewModel(INavigationService navigationService, IWarrantyServiceAPI warrantyServiceAPI, IKlaviyoServiceAPI klaviyoServiceAPI)
        {
            BluetoothModule = BaseModule<BluetoothModule>.Instance;
            NavigationService = navigationService;
            WarrantyServiceAPI = warrantyServiceAPI;
            KlaviyoServiceAPI = klaviyoServiceAPI;
        }

        #region Navigation commands
        private async Task ExecuteExit()
        {
            // An absolute path resets the navigation stack, so Back cannot return to the pages exited.
            await NavigationService.NavigateAsync("/StartScreen");
        }

        /// <summary>
        /// Virtual, so a page can run its own logic before going back.
        /// </summary>
        protected virtual async Task ExecuteGoBack()
        {
            await NavigationService.GoBackAsync();
        }

        private async Task ExecuteGoMyMachines()
        {
            // Absolute, so the stack is reset to the machine list, the same as Exit does.
            await NavigationService.NavigateAsync("/MyMachines");
        }

        private async Task ExecuteGoMainScreen()
        {
            // Goes to MainScreen only when a machine is connected; otherwise it falls back to the
            // machine list.
            if (BluetoothModule.ConnectionState == ConnectionState.Connected)
            {
                // Queued on the UI thread and not awaited, so the command finishes before the
                // navigation does.
                Device.BeginInvokeOnMainThread(async () => await NavigationService.NavigateAsync("/MainScreen"));
            }
            else
            {
                await NavigationService.NavigateAsync("/MyMachines");
            }
        }

        #endregion

        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {
            NavigationParameters = parameters;
        }

        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {
            NavigationParameters = parameters;
        }

        public virtual void Destroy()
        {
        }

        public virtual Task InitializeAsync(INavigationParameters parameters)
        {
            return Task.CompletedTask;
        }
    }
}
