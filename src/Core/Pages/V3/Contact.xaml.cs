/*
 * Runs a contact form in which tapping a field reveals its entry area and focuses the input, and
 * leaving the input hides that area again and calls CheckEnteries. CheckEnteries alone decides
 * whether the submit button or the disabled button is shown, so every edit ends by re-running it.
 * The message editor grows with its text while being edited and falls back to a fixed height
 * afterwards.
 */
using System;

using Prism.Commands;
using Prism.Navigation;
using Prism.Services;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace JalviFen.Core.Pages.V3
{
    public partial class Contact : ContentPage
    {
        public Contact()
        {
            InitializeComponent();
            // Matches what CheckEnteries produces when every field is empty: no warning, the
            // disabled button shown and all entry areas hidden.
            InvalidEmailWarning.IsVisible = false;
            SubmitButton.IsVisible = false;
            DisabledButton.IsVisible = true;
            MessageViewer.HeightRequest = 100;
            MessageViewer.AutoSize = EditorAutoSizeOption.Disabled;
            FullNameEntryfield.IsVisible = false;
            EmailEntryfield.IsVisible = false;
            MessageEntryfield.IsVisible = false;

            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Contact Page Accessed");
        }

        private void FullNameEntry_Unfocused(object sender, FocusEventArgs e)
        {
            FullNameEntryfield.IsVisible = false;

            CheckEnteries();
        }

        private void EmailEntry_Unfocused(object sender, FocusEventArgs e)
        {
            EmailEntryfield.IsVisible = false;

            CheckEnteries();
        }

        private void MessageEntry_Unfocused(object sender, FocusEventArgs e)
        {
            MessageEntryfield.IsVisible = false;
            // The fixed 100 height is restored only when the auto-sized editor ended up shorter,
            // so longer messages keep their grown height.
            if (MessageViewer.Height < 100)
            {
                MessageViewer.AutoSize = EditorAutoSizeOption.Disabled;
                MessageViewer.HeightRequest = 100;
            }
            CheckEnteries();
        }

        private void CheckEnteries()
        {
            bool EmailIsValid = false;
            if (!String.IsNullOrEmpty(EmailEntry.Text))
            {
                // Only an "@" and a "." anywhere are required, so "a.b@c" passes; an empty email
                // hides the warning but still keeps the form invalid.
                if (EmailEntry.Text.Contains("@") && EmailEntry.Text.Contains("."))
                {
                    InvalidEmailWarning.IsVisible = false;
                    EmailIsValid = true;
                }
                else
                {
                    InvalidEmailWarning.IsVisible = true;
                }
            }
            else
            {
                InvalidEmailWarning.IsVisible = false;
            }

            if (!String.IsNullOrEmpty(FullNameEntry.Text) && EmailIsValid && !String.IsNullOrEmpty(MessageEntry.Text))
            {
                SubmitButton.IsVisible = true;
                DisabledButton.IsVisible = false;
            }
            else
            {
                SubmitButton.IsVisible = false;
                DisabledButton.IsVisible = true;
            }
        }

        private void FullNameEntryTapped(object sender, EventArgs e)
        {
            FullNameEntryfield.IsVisible = true;
            FullNameEntry.Focus();
        }

        private void EmailEntryTapped(object sender, EventArgs e)
        {
            EmailEntryfield.IsVisible = true;
            EmailEntry.Focus();
        }

        private void MessageEntryTapped(object sender, EventArgs e)
        {
            MessageEntryfield.IsVisible = true;
            // Setting -1 clears the fixed height request, so TextChanges auto-sizing can resize
            // the editor while typing.
            MessageViewer.HeightRequest = -1;
            MessageViewer.AutoSize = EditorAutoSizeOption.TextChanges;
            MessageEntry.Focus();
        }
    }
}
