/*
 * Lets the user open the device's email composer from a page; if composing throws, a bound flag
 * shows an error label, and each arrival on the page hides that label again.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using System;
using System.Windows.Input;
using Prism.Navigation;
using JalviFen.ViewModels;

namespace JalviFen.Core.ViewModels.V3
{
    public class WNMViewModel : BaseViewModel
    {
        private bool _fatalEmailLabelVisible;

        public WNMViewModel(INavigationService navigationService) : base(navigationService)
        {
        }

        public bool FatalEmailLabelVisible
        {
            get => _fatalEmailLabelVisible;
            set => SetProperty(ref _fatalEmailLabelVisible, value);
        }

        public ICommand ContactUsCommand => new Command(ContactUs);

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Reset on every navigation so a label left from an earlier failure does not linger.
            FatalEmailLabelVisible = false;
        }

        public async void ContactUs()
        {
            try
            {
                await Email.ComposeAsync("JalviFen", "", "support@helpdesk.example");
            }
            catch (Exception)
            {
                // Any exception is caught here because an async void method has no caller to pass
                // it to; the bound label informs the user instead.
                FatalEmailLabelVisible = true;
            }
        }
    }
}
