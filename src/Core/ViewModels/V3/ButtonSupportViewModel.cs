/*
 * Backs the Button support page, whose contact action opens the platform mail composer to the
 * support inbox. A failure to compose raises FatalEmailLabelVisible, which is cleared on every
 * navigation to the page.
 */
using System;
using System.Windows.Input;
using Prism.Commands;
using Prism.Navigation;
using JalviFen.ViewModels;
using Xamarin.Forms;
using Xamarin.Essentials;


namespace JalviFen.Core.ViewModels.V3
{
    public class ButtonSupportViewModel : BaseViewModel
    {
        public ButtonSupportViewModel(INavigationService navigationService) : base(navigationService)
        {
        }
        
        bool _fatalEmailLabelVisible;
        public bool FatalEmailLabelVisible
        {
            get => _fatalEmailLabelVisible;
            set => SetProperty(ref _fatalEmailLabelVisible, value);
        }

        public ICommand ContactUsCommand => new Command(ContactUs);
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            FatalEmailLabelVisible = false;
        }

        /// <summary>
        /// Runs as async void from the command, so any exception from ComposeAsync, such as mail
        /// being unsupported on the device, is handled only by this catch.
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
