/*
 * Loads a XAML-defined view and logs an analytics event on each construction.
 */
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms;

namespace JalviFen.Core.UserControls.V3;

public partial class BreezControl : ContentView
{
    public BreezControl()
    {
        InitializeComponent();
        // Fires once per new instance, not each time it appears.
        Analytics.TrackEvent("BreezControl Accessed");
    }
}
