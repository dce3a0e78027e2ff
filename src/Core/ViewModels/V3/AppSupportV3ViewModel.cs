/*
 * Backs a support page whose single action opens the platform mail composer addressed to the
 * support inbox. If composing throws, FatalEmailLabelVisible turns true so the view can show a
 * fallback, and each navigation to the page hides it again.
 */
using System;
using System.Windows.Input;
using Prism.Navigation;
using JalviFen.ViewModels;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace JalviFen.Core.ViewModels.V3
{
    public class AppSupportV3ViewModel : BaseViewModel
    {
        public AppSupportV3ViewModel(INavigationService navigationService) : base(navigationService)
        {
        }
        
        /// <summary>
        /// A new Command object is created on every read of this property.
        /// </summary>
        public ICommand ContactUsCommand => new Command(ContactUs);

        bool _fatalEmailLabelVisible;
        public bool FatalEmailLabelVisible
        {
            get => _fatalEmailLabelVisible;
            set => SetProperty(ref _fatalEmailLabelVisible, value);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            FatalEmailLabelVisible = false;
        }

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
