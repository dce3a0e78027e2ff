/*
 * Page that loads its compiled XAML layout and reports an App Center analytics event when
 * constructed.
 */
using System;
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviFen.Core.Pages.V3
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddDevice : ContentPage
	{
		public AddDevice ()
		{
			InitializeComponent ();
			// Runs after InitializeComponent, so each new instance logs one event.
			Analytics.TrackEvent("AddDevice Accessed");
		}

		void CollectionView_SelectionChanged(System.Object sender, Xamarin.Forms.SelectionChangedEventArgs e)
		{

		}
	}
}
