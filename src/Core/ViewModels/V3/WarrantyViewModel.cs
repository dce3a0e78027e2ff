/*
 * Lets the user register their email for the warranty and then continue to AddDevice. A submit
 * checks for internet access, sends the email with today's date through the warranty API, and
 * shows a sent state on success. A false result or any exception from the call moves on to
 * AddDevice instead. A stored preference then tells AddDevice not to ask for the email again.
 */
using Microsoft.AppCenter.Crashes;
using Plugin.StoreReview;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using JalviFen.Core.Interfaces.API;
using JalviFen.Core.Modules;
using JalviFen.Core.Modules.API;
using JalviFen.ViewModels;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace JalviFen.Core.ViewModels.V3
{
    public class WarrantyViewModel : BaseViewModel, INavigationAware, Prism.Navigation.INavigatedAware
    {
        private string _userEmail = string.Empty;
        private bool _isExecuting;
        private bool _reportSent;
        private bool _networkError;


        public string UserEmail
        { 
            get => _userEmail;
            set => SetProperty(ref _userEmail, value);
        }

        /// <summary>
        /// Blocks overlapping submits. It is cleared on every path that returns normally.
        /// </summary>
        public bool isExecuting
        {
            get => _isExecuting;
            set => SetProperty(ref _isExecuting, value);
        }

        public bool ReportSent
        {
            get => _reportSent;
            set => SetProperty(ref _reportSent, value);
        }

        public bool NetworkError
        {
            get => _networkError;
            set => SetProperty(ref _networkError, value);
        }

        public WarrantyViewModel(INavigationService navigationService, IWarrantyServiceAPI warrantyServiceAPI, IKlaviyoServiceAPI klaviyoServiceAPI) : 
                      base(navigationService, warrantyServiceAPI, klaviyoServiceAPI)
        {
        }

        private DelegateCommand _goAddNewDeviceCommand;
        public DelegateCommand GoAddNewDevice =>
            _goAddNewDeviceCommand ?? (_goAddNewDeviceCommand = new DelegateCommand(async () =>
            {
                await ExecuteGoAddNewDevice();
                return;
            }));

        

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
        }               

        #region COMMAND HANDLERS       
        /// <summary>
        /// A new Command is built each time the property is read, and all of them share the
        /// isExecuting guard.
        /// </summary>
        public ICommand SubmitWarrantyCommand => new Xamarin.Forms.Command(async () =>
                                                                            {
                                                                                await ExecuteSubmitWarrantyCommand();
                                                                                return;
                                                                            });

        /// <summary>
        /// When offline, the first press only shows the network error. A second press while still
        /// offline goes ahead with the call and relies on the catch, which sends the user to
        /// AddDevice. Once ReportSent is true it is never set back to false here.
        /// </summary>
        private async Task ExecuteSubmitWarrantyCommand()
        {
            if (isExecuting) { return; }

            isExecuting = true;

            try
            {
                if(Connectivity.NetworkAccess != NetworkAccess.Internet && !NetworkError)
                {
                    NetworkError = true;
                    isExecuting = false;
                    return;
                }

                // A submit after the offline error marks its date with "t".
                var retried = NetworkError;
                NetworkError = false;
               
                if (await WarrantyServiceAPI.RegistrateWarrantyAsync(new Warranty() { Fields = new Fields() 
                                                                                                        { 
                                                                                                            Email = UserEmail, 
                                                                                                            Date = retried ? DateTime.Now.ToShortDateString() + "t" : DateTime.Now.ToShortDateString() 
                                                                                                        } 
                                                                            }))
                {
                    ReportSent = true;
                }
                else
                {
                    await ExecuteGoAddNewDevice();
                }
            }
            catch { await ExecuteGoAddNewDevice(); }
            isExecuting = false;
        }

        private async Task ExecuteGoAddNewDevice()
        {
            // True: Since a registration attempt was already completed, this flag is utilized to bypass the prompt on AddDevice screen
            Preferences.Set("SkipEmailPrompt", true);
            // Relative navigation pushes AddDevice on top of this page.
            await NavigationService.NavigateAsync("AddDevice");                       
        }
        #endregion
    }
}
