/*
 * Supports a help page that opens the platform email composer with a fixed support recipient and
 * an empty subject and body. If composing throws, for example because no mail app is available, a
 * fallback label is shown; the label is hidden again each time the page is shown.
 */
using Prism.Navigation;
using Xamarin.Forms;
using System.Windows.Input;
using JalviFen.ViewModels;
using System;
using Xamarin.Essentials;

namespace JalviFen.Core.ViewModels.V3
{
    public class ProSupportViewModel : BaseViewModel
    {        
        public ProSupportViewModel(INavigationService navigationService) : base(navigationService)
        {           
        }

        private bool _fatalEmailLabelVisible;
        public bool FatalEmailLabelVisible
        {
            get => _fatalEmailLabelVisible;
            set => SetProperty(ref _fatalEmailLabelVisible, value);
        }

        public ICommand ContactUsCommand => new Xamarin.Forms.Command(ContactUs);

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            FatalEmailLabelVisible = false;
        }

        public async void ContactUs()
        {
            try
            {
                await Xamarin.Essentials.Email.ComposeAsync(new EmailMessage("","", "support@helpdesk.example"));
            }
            catch (Exception ex)
            {
                FatalEmailLabelVisible = true;                               
            }
        }
    }
}
