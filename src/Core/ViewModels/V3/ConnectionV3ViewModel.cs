/*
 * Backs a connection help page whose contact action opens the platform mail composer to the
 * support inbox. When composing throws, FatalEmailLabelVisible turns true, and every navigation to
 * the page resets it to false.
 */
using System;
using System.Windows.Input;
using Prism.Navigation;
using JalviFen.ViewModels;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace JalviFen.Core.ViewModels.V3
{
    public class ConnectionV3ViewModel : BaseViewModel
    {
        public ConnectionV3ViewModel(INavigationService navigationService) : base(navigationService)
        {
        }

        bool _fatalEmailLabelVisible;
        public bool FatalEmailLabelVisible
        {
            get => _fatalEmailLabelVisible;
            set => SetProperty(ref _fatalEmailLabelVisible, value);
        }

        /// <summary>
        /// A fresh Command object is returned on each read of this property.
        /// </summary>
        public ICommand ContactUsCommand => new Command(ContactUs);
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            FatalEmailLabelVisible = false;
        }

        /// <summary>
        /// Runs as async void, so an exception from ComposeAsync, such as mail being unsupported,
        /// is handled only by this catch.
        /// </summary>
        public async void ContactUs()
        {
            try
            {
                await Email.ComposeAsync(new EmailMessage("", "", "support@helpdesk.example"));
            }
            catch(Exception ex)
            {
                FatalEmailLabelVisible = true;
            }
        }
    }
}
