/*
 * Code-behind for a Xamarin.Forms page that builds its XAML-defined content and records an App
 * Center analytics event whenever an instance is constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Prism.Navigation;
using Prism.Ioc;
using Plugin.BLE.Abstractions.Contracts;
using Newtonsoft.Json;
using BackendLib.Services;
using BackendLib;
using Newtonsoft.Json.Linq;
using JalviFen.Core.ViewModels;
using Microsoft.AppCenter.Analytics;

namespace JalviFen.Core.Pages.V3
{
    public partial class WNM : ContentPage
    {
        public WNM()
        {
            InitializeComponent();
            // This runs in the constructor, so it counts page creations, not each time the page
            // appears on screen.
            Analytics.TrackEvent("WNM Accessed");
        }
    }
}
