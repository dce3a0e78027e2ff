/*
 * Collects an email address for a mailing-list signup and sends it as a profile through
 * KlaviyoServiceAPI. SubmitEmail checks connectivity, creates the profile and on success sets
 * IsSent so the view can show a confirmation; a false result or any exception sends the user on to
 * the AddDevice page instead. GoAddDevice also records SkipEmailPrompt in preferences, whether the
 * user chose to skip or the signup failed. GoBackSignup either returns the form to its starting
 * state after a success or leaves for the start screen.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Prism.Navigation;
using JalviFen.Core.Interfaces.API;
using JalviFen.Core.Modules.API;
using JalviFen.Core.Services.API;
using JalviFen.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Microsoft.AppCenter.Analytics;

namespace JalviFen.Core.ViewModels.V3
{
	public class EmailSignupViewModel : BaseViewModel, INavigationAware
    {
        private string userEmail = string.Empty;
        public string UserEmail
        {
            get => userEmail;
            set => SetProperty(ref userEmail, value);
        }

        private bool isSending;
        public bool IsSending
        {
            get => isSending;
            set => SetProperty(ref isSending, value);
        }

        private bool isSent;
        public bool IsSent
        {
            get => isSent;
            set => SetProperty(ref isSent, value);
        }

        private bool networkError;
        public bool NetworkError
        {
            get => networkError;
            set => SetProperty(ref networkError, value);
        }

        public EmailSignupViewModel(INavigationService navigationService, IWarrantyServiceAPI warrantyServiceAPI, IKlaviyoServiceAPI klaviyoServiceAPI) : base(navigationService, warrantyServiceAPI, klaviyoServiceAPI)
        {
        }
        

        public ICommand GoAddDeviceCommand => new Command(async () => await GoAddDevice());
        private async Task GoAddDevice()
        {
            // Stored before navigating, so the preference is written even if the navigation itself
            // fails.
            Preferences.Set("SkipEmailPrompt", true);
            await NavigationService.NavigateAsync("AddDevice");
        }

        /// <summary>
        /// Does nothing, so the email and the flags keep their values when the page is shown again.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters) { }

        public ICommand GoBackSignupCommand => new Command(GoBackSignup);
        private async void GoBackSignup()
        {
            // If success, wait for button push to go back to zero
            if (IsSent)
            {
                IsSending = false;
                IsSent = false;
                NetworkError = false;
            }
            else
            {
                await NavigationService.NavigateAsync("StartScreen");
            }
        }

        public ICommand SubmitEmailCommand => new Command(async () => await SubmitEmail());
        private async Task SubmitEmail()
        {
            // Don't run if already running
            if (IsSending) return;
            IsSending = true;

            try
            {
                // If no network, show error
                if (Connectivity.NetworkAccess != NetworkAccess.Internet && !NetworkError)
                {
                    NetworkError = true;
                    IsSending = false;
                    return;
                }

                NetworkError = false;

                // UserEmail goes into the profile as typed, tagged with a fixed source value.
                KlaviyoProfile newProfile = new KlaviyoProfile()
                {
                    Email = UserEmail,
                    Source = "jalvifen"
                };

                KlaviyoServiceAPI klaviyoServiceAPI = new KlaviyoServiceAPI();
                // A false result and an exception are handled the same way: both end in
                // GoAddDevice.
                var success = await klaviyoServiceAPI.CreateProfileAsync(newProfile);

                // The failure paths below navigate away; IsSending is cleared after them, as this
                // page stays on the stack.
                if (success)
                {
                    IsSending = false;
                    IsSent = true;
                    Analytics.TrackEvent("Email Signup Successful");
                }
                else
                {
                    await GoAddDevice();
                }
            }
            catch (Exception)
            {
                await GoAddDevice();
            }
            IsSending = false;
        }
    }
}
