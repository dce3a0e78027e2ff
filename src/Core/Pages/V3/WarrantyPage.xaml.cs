/*
 * Enables a warranty form's submit button only when the email text is non-empty and contains both
 * "@" and ".". Text changes keep SubmitButton enabled and DisabledButton visible as opposites,
 * while losing focus shows InvalidEmailWarning for failing non-empty text.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviFen.Core.Pages.V3
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WarrantyPage : ContentPage
	{
		public WarrantyPage()
		{
			InitializeComponent();
			// Starts in the same state that empty text produces.
			InvalidEmailWarning.IsVisible = false;
			SubmitButton.IsEnabled = false;
			DisabledButton.IsVisible = true;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// On every appearance, not only in the constructor, the warning is hidden and submit's
			// state comes from the bound email text kept (none leaves it disabled).
			InvalidEmailWarning.IsVisible = false;
			// Passing null event args works because the handler reads EmailEntry.Text directly.
			EmailEntry_TextChanged(EmailEntry, null);
		}

		void EntryFocus(object sender, FocusEventArgs e)
		{
			InvalidEmailWarning.IsVisible = false;
		}

		void EmailEntry_Unfocused(object sender, FocusEventArgs e)
		{
			if (!String.IsNullOrEmpty(EmailEntry.Text))
			{
				// Order is unchecked: "a.b@c" passes, while "a@b" fails for lacking a dot.
				if (EmailEntry.Text.Contains("@") && EmailEntry.Text.Contains("."))
				{
					InvalidEmailWarning.IsVisible = false;
				}
				else
				{
					InvalidEmailWarning.IsVisible = true;
				}
			}
			else
			{
				// Empty text raises no warning, though submit stays disabled.
				InvalidEmailWarning.IsVisible = false;
			}
		}

		void EmailEntry_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (!String.IsNullOrEmpty(EmailEntry.Text))
			{
				if (EmailEntry.Text.Contains("@") && EmailEntry.Text.Contains("."))
				{
					SubmitButton.IsEnabled = true;
					DisabledButton.IsVisible = false;
				}
				else
				{
					SubmitButton.IsEnabled = false;
					DisabledButton.IsVisible = true;
				}
			}
			else
			{
				SubmitButton.IsEnabled = false;
				DisabledButton.IsVisible = true;
			}
		}
	}
}
