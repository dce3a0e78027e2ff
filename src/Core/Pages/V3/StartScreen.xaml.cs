/*
 * Start page whose constructor loads its compiled XAML layout, then logs an App Center analytics
 * event.
 */
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace JalviFen.Core.Pages.V3
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartScreen : ContentPage
    {
        public StartScreen( )
        {
            InitializeComponent( );
            // Fires once per constructed instance, not each time the page appears.
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent( "StartScreen Accessed" );

            
        }

    }
}
