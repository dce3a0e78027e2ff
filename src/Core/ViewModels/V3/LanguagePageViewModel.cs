/*
 * Switches the app language between US English and Brazilian Portuguese. Each command first awaits
 * an alert built from the resource strings, then sets the current thread's culture and UI culture
 * and saves the culture tag under the cultureInfo preference.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Navigation;
using JalviFen.Core.Resources.Resx;
using JalviFen.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace JalviFen.Core.ViewModels.V3
{
	public class LanguagePageViewModel : BaseViewModel
    {
        private DelegateCommand _englishCommand;
        public DelegateCommand EnglishCommand =>
            _englishCommand ?? (_englishCommand = new DelegateCommand(async () => await ExecuteEnglish()));

        private DelegateCommand _portugueseCommand;
        public DelegateCommand PortugueseCommand =>
            _portugueseCommand ?? (_portugueseCommand = new DelegateCommand(async () => await ExecutePortuguese()));

        public LanguagePageViewModel(INavigationService navigationService) : base(navigationService) {}

        async Task ExecuteEnglish()
        {
            // The alert is awaited before the switch, so its text comes from the culture in effect
            // before the tap.
            await Application.Current.MainPage.DisplayAlert(AppResources.alert, AppResources.alertMsg, "Ok");
            var ci = new CultureInfo("en-US");
            // Only the calling thread's cultures change here; the preference written below is the
            // stored record of the choice.
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
            Preferences.Set("cultureInfo", "en-US");
        }

        async Task ExecutePortuguese()
        {
            await Application.Current.MainPage.DisplayAlert(AppResources.alert, AppResources.alertMsg, "Ok");
            var ci = new CultureInfo("pt-BR");
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
            Preferences.Set("cultureInfo", "pt-BR");
        }
    }
}
