/*
 * Manages the email signup screen's on-page state. Submit is enabled only when the entry text
 * contains "@" and "." and has at least five characters. After the entry loses focus, a warning
 * appears if non-empty text fails that test. The header, subtitle and back controls hide while the
 * entry has focus and return when it loses focus.
 */
using Prism.Navigation;
using JalviFen.Core.ViewModels.V3;
using System;
using System.Linq;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using System.Security;

namespace JalviFen.Core.Pages.V3 
{
    public partial class EmailSignupPage : ContentPage
    {
        public EmailSignupPage()
        {

            InitializeComponent();

            InvalidEmailWarning.IsVisible = false;
            SubmitButton.IsEnabled = false;
            DisabledButton.IsVisible = true;
            PageHeader.IsVisible = true;
            PageSubtitle.IsVisible = true;
            BackButtonLabel.IsVisible = true;
            BackButtonTap.IsVisible = true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Hides the warning each time the page shows and takes submit's state from any bound
            // UserEmail text already present (none leaves it disabled).
            InvalidEmailWarning.IsVisible = false;
            EmailEntry_TextChanged(EmailEntry, null);
        }

        private void EntryFocus(object sender, FocusEventArgs e)
        {
            // Focusing clears any warning left from the last unfocus.
            InvalidEmailWarning.IsVisible = false;
            PageHeader.IsVisible = false;
            PageSubtitle.IsVisible = false;
            BackButtonLabel.IsVisible = false;
            BackButtonTap.IsVisible = false;
        }        

        private void EmailEntry_Unfocused(object sender, FocusEventArgs e)
        {
            PageHeader.IsVisible = true;
            PageSubtitle.IsVisible = true;
            BackButtonLabel.IsVisible = true;
            BackButtonTap.IsVisible = true;

            string text = EmailEntry.Text ?? string.Empty;
            // This is the inverse of the TextChanged test, but it is suppressed for empty text;
            // "ab@c" shows the warning because it has no dot and only four characters.
            InvalidEmailWarning.IsVisible = (!text.Contains("@") || !text.Contains(".") || text.Length < 5) && !string.IsNullOrEmpty(text);

        }

        private void EmailEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            string text = EmailEntry.Text ?? string.Empty;
            bool valid = text.Contains("@") && text.Contains(".") && !(text.Length < 5);
            SubmitButton.IsEnabled = valid;
            // DisabledButton is always the opposite of SubmitButton's enabled state.
            DisabledButton.IsVisible = !valid;
        }        
    }
}
