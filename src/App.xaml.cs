/*
 * Launches the app, picks its first page and handles sleep, resume and Bluetooth changes around
 * one shared BluetoothModule. OnInitialized and OnResume use the same routing: Connecting if there
 * are coupled machines and a last-connected id, MyMachines if there are coupled machines but no
 * such id, otherwise StartScreen. OnSleep tears the Bluetooth connection down unless a calibration
 * prompt is pending or the user is on StartScreen or EmailSignupPage, and OnResume rebuilds it
 * under the same test. Public static flags carry this state between the lifecycle methods. The
 * Bluetooth handler subscribed in OnStart shows or closes the Bluetooth-off popup, and it runs
 * OnResume again when a resume was held back by Bluetooth being off.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prism.DryIoc;
using Prism;
using Prism.Ioc;
using Prism.Navigation;
using JalviFen.Core.Pages.V3;
using JalviFen.Modules;
using System;
using System.Threading.Tasks;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Services;
using System.Linq;
using System.Threading;
using Prism.Common;
using Rg.Plugins.Popup.Extensions;
using JalviFen.Core.ViewModels.V3;
using System.Globalization;
using JalviFen.Core.Modules;
using Plugin.BLE;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Contracts;

namespace JalviFen
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : PrismApplication
    {
        public const string FADE_HELP_MESSAGE = "FadeHelpMessage";

        /// <summary>
        /// Public static flags shared with the rest of the app; this class resets them at launch,
        /// sleep and resume.
        /// </summary>
        public static bool ClosingTime;
        public static bool TryConnecting;
        public static bool CalibrationPrompted;
        public static bool ConnectionHold;
        public static bool BluetoothPrompted;
        public static bool IsSaving = false;
        public static int OTACount;
        public static bool IsOTAUpdating;

        /// <summary>
        /// Only OnBluetoothStateChanged writes this, and only on platforms other than Android.
        /// </summary>
        public static bool IsBluetoothUnauthorized { get; private set; } = false;

        public static IContainerProvider IoCContainer { get; private set; }

        /// <summary>
        /// Resolved from the container on every access; this is null while IoCContainer is unset.
        /// </summary>
        public static new INavigationService NavigationService => IoCContainer?.Resolve<INavigationService>();

        public App(IPlatformInitializer initializer) : base(initializer)
        {
        }

        public App(){ }

        /// <summary>
        /// Sets the culture first, then resets the flags and starts the write command processor,
        /// and only then navigates.
        /// </summary>
        protected override async void OnInitialized()
        {
            SetLocale();
            InitializeComponent();

            //Config for different customer skins etc
            JalviFen.Core.WhiteLabelingConfig.Instance.Init();

            TryConnecting = false;
            ClosingTime = false;
            IsOTAUpdating = false;
            ConnectionHold = false;

            // OnResume starts the processor again after OnSleep has disconnected.
            BaseModule<BluetoothModule>.Instance.StartWriteCommandProcessor();

            // Xamarin.Forms will not create its experimental Expander control unless this flag is
            // set.
            Device.SetFlags(new string[] { "Expander_Experimental" });

            // Routing at launch: a non-empty LastConnectedPrirozo Id means a machine to reconnect
            // to.
            if (BaseModule<BluetoothModule>.Instance.CoupledSnoozes.Any())
            {
                if (BaseModule<BluetoothModule>.Instance.LastConnectedPrirozo.Id != Guid.Empty)
                {
                    // The leading slash makes this an absolute navigation, which replaces the
                    // whole page stack.
                    await NavigationService.NavigateAsync($"/{nameof(Connecting)}");
                }
                else
                {
                    // Coupled machines exist but none was last connected, so the user picks one
                    // from the list.
                    await NavigationService.NavigateAsync($"/{nameof(MyMachines)}");
                }
            }
            else
            {
                // No coupled machines at all, so onboarding starts from the start screen.
                await NavigationService.NavigateAsync($"/{nameof(StartScreen)}");
            }
        }

        /// <summary>
        /// Xamarin.Forms calls OnStart once per launch, so the state-change handler is attached
        /// once.
        /// </summary>
        protected override async void OnStart()
        {
            // Handle when your app starts
            AppCenter.Start("android=<android-app-secret>;" +
                           "ios=<ios-app-secret>;", typeof(Analytics), typeof(Crashes));

            //ensure bluetooth is turned on
            if (Device.RuntimePlatform.Equals("Android") && !CrossBluetoothLE.Current.IsOn)
            {
                // Only Android is checked at start; on other platforms the popup comes from the
                // state-change handler or from OnResume.
                await ShowBluetoothOffPopUpAsync();
            }

            CrossBluetoothLE.Current.StateChanged += OnBluetoothStateChanged;

            Analytics.TrackEvent("App Started");
        }

        /// <summary>
        /// Sleep tears down the connection unless the user is in calibration or on a page with no
        /// connection.
        /// </summary>
        protected override async void OnSleep()
        {
            // Handle when your app sleeps
            Analytics.TrackEvent("App Sleep");

            //When the App gets to sleep and we are not prompting a calibration we force a Disconnecting
            var currentPage = PageUtilities.GetCurrentPage(Application.Current.MainPage);
            if (!CalibrationPrompted && !(currentPage is StartScreen) && !(currentPage is EmailSignupPage))
            {
                // ConnectionHold stays true only while the teardown below runs. ClosingTime stays
                // true until OnResume clears it.
                ConnectionHold = true;
                ClosingTime = true;
                BluetoothPrompted = false;
                IsOTAUpdating = false;
                TryConnecting = false;

                // Only MainScreen, Connecting and AddDevice view models are unsubscribed; any
                // other binding context is skipped by the as-cast.
                if (currentPage is MainScreen)
                {
                    (currentPage.BindingContext as MainScreenViewModel)?.UnsubscribeFromEvents();
                }
                else if (currentPage is Connecting)
                {
                    (currentPage.BindingContext as ConnectingViewModel)?.UnsubscribeFromEvents();
                }
                else if (currentPage is AddDevice)
                {
                    (currentPage.BindingContext as AddDeviceViewModel)?.UnsubscribeFromEvents();
                }

                // Scanning is stopped and pending work cancelled before the devices are
                // disconnected.
                await BaseModule<BluetoothModule>.Instance.StopScanningAsync();
                BaseModule<BluetoothModule>.Instance.CancelationTokenRequested();

                await BaseModule<BluetoothModule>.Instance.DisconnectDevicesAsync();

                ConnectionHold = false;
            }
        }

        /// <summary>
        /// Uses the same page test as OnSleep, so a resume rebuilds only what a sleep tore down.
        /// </summary>
        protected override async void OnResume()
        {
            // Handle when your app resumes
            var currentPage = PageUtilities.GetCurrentPage(Application.Current.MainPage);

            //Prompt for reconnecting when app gets active
            if (!CalibrationPrompted && !(currentPage is StartScreen) && !(currentPage is EmailSignupPage))
            {
                ClosingTime = false;
                IsOTAUpdating = false;

                // With Bluetooth off, show the popup and skip navigation; the state-change handler
                // closes the popup once it turns back on and resumes from here.
                BluetoothPrompted = !CrossBluetoothLE.Current.IsOn;
                if (BluetoothPrompted)
                {
                    await ShowBluetoothOffPopUpAsync();
                    return;
                }

                // Restarts the processor that the sleep path's cancellation and disconnect
                // stopped.
                BaseModule<BluetoothModule>.Instance.StartWriteCommandProcessor();

                if (BaseModule<BluetoothModule>.Instance.CoupledSnoozes.Any())
                {
                    if (BaseModule<BluetoothModule>.Instance.LastConnectedPrirozo.Id != Guid.Empty)
                    {
                        await NavigationService.NavigateAsync($"/{nameof(Connecting)}");
                    }
                    else
                    {
                        await NavigationService.NavigateAsync($"/{nameof(MyMachines)}");
                    }
                }
                else
                {
                    await NavigationService.NavigateAsync($"/{nameof(StartScreen)}");
                }
            }
            else
            {
                // Clearing the flag here means a calibration prompt exempts just one sleep/resume
                // pair from the teardown.
                CalibrationPrompted = false;
            }
        }

        /// <summary>
        /// If any popup is already open, non-iOS platforms return without adding another. On iOS
        /// all popups are popped first (when CanCloseBluetoothPopup allows) and a fresh one is
        /// pushed.
        /// </summary>
        public static async Task ShowBluetoothOffPopUpAsync()
        {
            //Check if another pop up is currently active
            if (PopupNavigation.Instance.PopupStack.Any())
            {
                if (Device.RuntimePlatform.Equals("iOS"))//iOS needs to close the pop-up from the BT state change back out to "unauthorized" when the user taps "Don't Allow."  Android doesn't make a 2nd event call in that situation.
                {
                    await CloseBluetoothOffPopUpAsync();
                }
                else
                {
                    return;
                }
            }

            // Waits once for 1.5 seconds if no main page exists yet; there is no second check.
            if (App.Current.MainPage == null)
            {
                await Task.Delay(1500);
            }

            // The push is queued on the UI thread and not awaited, so the method returns before
            // the popup is shown.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await App.Current.MainPage.Navigation.PushPopupAsync(new BTOffPopUp());
            });
        }

        /// <summary>
        /// With no stored preference the first Get returns "en-US", so the US branch runs. The
        /// pt-BR branch is reached only when a different value is stored, and only matches if that
        /// value is "pt-BR". For any other stored value the thread culture is left as it is.
        /// Whichever culture results becomes the default for new threads.
        /// </summary>
        private static void SetLocale()
        {
            string USLocale = "en-US";
            string BrazilLocale = "pt-BR";

            CultureInfo culture = new CultureInfo(USLocale);
            CultureInfo brazilCulture = new CultureInfo(BrazilLocale);
            if (Preferences.Get("cultureInfo", "en-US") == "en-US")
            {
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = culture;
            }
            else if (Preferences.Get("cultureInfo", "pt-BR") == "pt-BR")
            {
                Thread.CurrentThread.CurrentCulture = brazilCulture;
                Thread.CurrentThread.CurrentUICulture = brazilCulture;
            }
            CultureInfo.DefaultThreadCurrentCulture = Thread.CurrentThread.CurrentCulture;
            CultureInfo.DefaultThreadCurrentUICulture = Thread.CurrentThread.CurrentUICulture;
        }


        #region Bluetooth Change/PopUps
        /// <summary>
        /// Starts true and is set false on Android when Bluetooth turns off; while it is false,
        /// CloseBluetoothOffPopUpAsync leaves popups open.
        /// </summary>
        public static bool CanCloseBluetoothPopup { get; private set; } = true;

        /// <summary>
        /// Pops every open popup, not only the Bluetooth one.
        /// </summary>
        private static async Task CloseBluetoothOffPopUpAsync()
        {
            if (PopupNavigation.Instance.PopupStack.Any())
            {
                if (CanCloseBluetoothPopup)
                {
                    await App.Current.MainPage.Navigation.PopAllPopupAsync();
                }
            }
        }

        private static async void OnBluetoothStateChanged(object sender, BluetoothStateChangedArgs e)
        {
            switch (e.NewState)
            {
                // On iOS, tapping "Don't Allow" gives an Unauthorized event, and the popup is
                // shown only if the current state still reads Unauthorized.
                case BluetoothState.Unauthorized:
                    {
                        //This is kind of worthless on android, has way too much latency.  Use the permissions version into OnShouldShowRequestPermission Rationale in the Android platform code

                        if (Device.RuntimePlatform.Equals("Android"))
                        {
                            break;
                        }

                        //This state also gets flipped to often to be useful, so we need a second conditional check
                        IsBluetoothUnauthorized = CrossBluetoothLE.Current.State == BluetoothState.Unauthorized;

                        if (IsBluetoothUnauthorized)
                        {
                            await ShowBluetoothOffPopUpAsync();
                        }

                        break;
                    }
                case BluetoothState.Off:
                    {
                        if (Device.RuntimePlatform.Equals("Android"))
                        {
                            CanCloseBluetoothPopup = false;
                        }

                        await ShowBluetoothOffPopUpAsync();
                        break;
                    }
                // OnResume sets BluetoothPrompted when Bluetooth was off, so turning it on here
                // finishes the resume that was held back.
                case BluetoothState.On:
                    {
                        await CloseBluetoothOffPopUpAsync();
                        if (BluetoothPrompted)
                        {
                            (Current as App)?.OnResume();
                        }
                        break;
                    }
            }
        }
        #endregion
    }
}
