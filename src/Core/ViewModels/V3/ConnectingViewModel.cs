/*
 * Reconnects to the last connected device while dots animate. On each navigation OnNavigatedTo
 * resets state and starts ConnectToPRIROZODevice, which waits out a connection hold, stops any
 * scan and disconnects, then attaches the discovery, connected and scan-timeout handlers and tries
 * a direct connection. If that fails it scans; finding the matching coupled device connects with
 * its stored password, and the PrirozoConnected event navigates to the main screen.
 * runDotAnimation also marks the page as active, shouldScan gates rescans on timeout, and
 * IsCancelling or App.ClosingTime stop further attempts. Both cancel commands tear the connection
 * down before navigating.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Plugin.BLE.Abstractions.EventArgs;
using Prism.Navigation;
using JalviFen.Core.Extensions;
using JalviFen.Core.Resources.Resx;
using JalviFen.Enums;
using JalviFen.Modules;
using JalviFen.ViewModels;
using Xamarin.Forms;

namespace JalviFen.Core.ViewModels.V3
{
    public class ConnectingViewModel : BaseViewModel
    {

        public ConnectingViewModel(INavigationService navigationService) : base(navigationService)
        {
        }

        Color _dot1;
        public Color Dot1
        {
            get => _dot1;
            set => SetProperty(ref _dot1, value);
        }

        Color _dot2;
        public Color Dot2
        {
            get => _dot2;
            set => SetProperty(ref _dot2, value);
        }

        Color _dot3;
        public Color Dot3
        {
            get => _dot3;
            set => SetProperty(ref _dot3, value);
        }
        /// <summary>
        /// Cleared on leaving or cancelling. Besides ending DotLoader, it makes
        /// ConnectToPRIROZODevice return before attaching any handler.
        /// </summary>
        bool runDotAnimation = true;
        /// <summary>
        /// True only while a timed-out scan should be restarted: set when the direct attempt fails,
        /// and cleared when the target is discovered, on leaving and on cancel.
        /// </summary>
        public bool shouldScan = false;
        /// <summary>
        /// Result of the latest connect attempt; reset to false on every navigation here.
        /// </summary>
        public bool ConnectionResult = false;

        async Task DotLoader()
        {
            while (runDotAnimation)
            {
                Dot1 = Dot2 = Dot3 = Color.Transparent;
                await Task.Delay(400);
                Dot1 = Color.White;
                await Task.Delay(400);
                Dot2 = Color.White;
                await Task.Delay(400);
                Dot3 = Color.White;
                await Task.Delay(400);
            }
        }

        /// <summary>
        /// This falls back to a generic name when the last device has no name. It still requires
        /// LastConnectedPrirozo to be non-null.
        /// </summary>
        public string DeviceName => BluetoothModule.LastConnectedPrirozo.Name ?? "Last PRIROZO";
        public ImageSource ProductImage => "TN_Cotton.png";

        string _connectionStatusLabel;
        public string ConnectionStatusLabel
        {
            get => _connectionStatusLabel;
            set => SetProperty(ref _connectionStatusLabel, value);
        }

        bool _isCancelling;
        public bool IsCancelling
        {
            get => _isCancelling;
            set => SetProperty(ref _isCancelling, value);
        }

        /// <summary>
        /// Resets the per-visit flags before starting the animation and the connect sequence, so
        /// returning after a cancel animates and connects again. Neither task is waited for here.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            Console.WriteLine("ConnectionViewModel OnNavigatedTo");

            ConnectionStatusLabel = AppResources.searchingfor + "\"" + DeviceName + "\"";

            runDotAnimation = true;

            IsCancelling = false;

            App.TryConnecting = true;

            ConnectionResult = false;

            DotLoader().Await();

            ConnectToPRIROZODevice().Await();
        }

        /// <summary>
        /// This stops rescans, animation and event handling so that a late PrirozoConnected event
        /// cannot navigate away from another page.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            shouldScan = false;
            App.TryConnecting = false;
            runDotAnimation = false;
            UnsubscribeFromEvents();
        }

        public override void Destroy()
        {
            UnsubscribeFromEvents();
        }

        /// <summary>
        /// Removing a handler that is not attached does nothing, so this can run from leaving,
        /// Destroy and cancel whether or not the handlers were ever added.
        /// </summary>
        public void UnsubscribeFromEvents()
        {
            BluetoothModule.PrirozoDiscovered -= BluetoothModule_PrirozoDiscovered;
            BluetoothModule.PrirozoConnected -= BluetoothModule_PrirozoConnected;
            BluetoothModule.ScanTimeoutElapsed -= BluetoothModule_ScanTimeoutElapsed;
        }

        /// <summary>
        /// The handlers are attached only after the hold wait, a scan stop plus 500 ms and a
        /// disconnect, so they see events from the attempt that follows.
        /// </summary>
        async Task ConnectToPRIROZODevice()
        {
            if (App.ConnectionHold)
            {
                await Task.Delay(500);
                App.ConnectionHold = false;
            }
            if (BluetoothModule.ScanningState == ScanningState.Scanning)
            {
                await BluetoothModule.StopScanningAsync();
                await Task.Delay(500);
            }
            if (BluetoothModule.ConnectionState != ConnectionState.Disconnected)
            {
                await BluetoothModule.DisconnectDevicesAsync();
            }
            // Left or cancelled during the waits above: nothing is subscribed.
            if (!runDotAnimation) return;

            //Subscribe Events
            BluetoothModule.PrirozoDiscovered += BluetoothModule_PrirozoDiscovered;
            BluetoothModule.PrirozoConnected += BluetoothModule_PrirozoConnected;
            BluetoothModule.ScanTimeoutElapsed += BluetoothModule_ScanTimeoutElapsed;

            TryConnecting().Await();
        }

        /// <summary>
        /// Skips the direct attempt when closing or cancelling, and an exception counts as failure.
        /// Success only changes the label, since navigation waits for PrirozoConnected; failure
        /// enables timeout rescans and starts a scan on the thread pool.
        /// </summary>
        async Task TryConnecting()
        {

            try
            {
                if (!App.ClosingTime && !IsCancelling)
                {
                    ConnectionResult = await BluetoothModule.ConnectToKnownDeviceAsync();
                }
            }
            catch
            {
                ConnectionResult = false;
            }

            if (ConnectionResult)
            {
                ConnectionStatusLabel = AppResources.connectingto + "\"" + DeviceName + "\"";
            }
            else if (!App.ClosingTime && !IsCancelling)
            {

                shouldScan = true;
                await Task.Run(BluetoothModule.StartScanningAsync);
            }
        }

        /// <summary>
        /// Ignores any device whose Id is not the last connected one or that is missing from the
        /// coupled list, which supplies the password; with no last device the test fails too. A
        /// match stops rescans, and a failed connect is retried once. A second failure or an
        /// exception goes back to TryConnecting.
        /// </summary>
        async void BluetoothModule_PrirozoDiscovered(object sender, DeviceEventArgs e)
        {
            CoupledPrirozo prirozoInList = BluetoothModule.CoupledSnoozes.FirstOrDefault((CoupledPrirozo s) => s.Id == e.Device.Id);
            if (e.Device.Id != BluetoothModule?.LastConnectedPrirozo?.Id || prirozoInList == null)
            {
                return;
            }
            shouldScan = false;
            ConnectionStatusLabel = AppResources.connectingto + "\"" + DeviceName + "\"";
            try
            {
                ConnectionResult = await BluetoothModule.ConnectToDeviceAsync(e.Device, prirozoInList.Password);
                if (!ConnectionResult && !App.ClosingTime && !IsCancelling)
                {
                    ConnectionResult = await BluetoothModule.RetryConnectToDevice(e.Device, prirozoInList.Password);
                }
                if (!ConnectionResult && !App.ClosingTime && !IsCancelling)
                {

                    ConnectionStatusLabel = AppResources.searchingfor + "\"" + DeviceName + "\"";
                    TryConnecting().Await();
                }
                return;
            }
            catch
            {
                ConnectionResult = false;
                ConnectionStatusLabel = AppResources.searchingfor + "\"" + DeviceName + "\"";
                TryConnecting().Await();
                return;
            }
        }

        /// <summary>
        /// Moves navigation to the main thread with the absolute /MainScreen route, which replaces
        /// the stack; skipped once cancelling or closing.
        /// </summary>
        void BluetoothModule_PrirozoConnected(object sender, EventArgs e)
        {
            if (!IsCancelling && !App.ClosingTime)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await NavigationService.NavigateAsync("/MainScreen");
                });
            }
        }

        /// <summary>
        /// Each timeout restarts scanning while shouldScan holds, so scanning continues until the
        /// target is found, the page is left or the user cancels.
        /// </summary>
        public async void BluetoothModule_ScanTimeoutElapsed(object sender, EventArgs e)
        {
            if (shouldScan && !App.ClosingTime)
            {
                await Task.Run(BluetoothModule.StartScanningAsync);
            }
        }

        /// <summary>
        /// Both cancel commands set IsCancelling first so running attempts stop retrying, then tear
        /// down, then go to the CalibrationConnection page or the MyMachines page.
        /// </summary>
        public ICommand GoReconnectQuickSupport => new Command(ReconnectQuickSupportCommand);
        async void ReconnectQuickSupportCommand()
        {
            IsCancelling = true;
            await CancelConnection();
            await NavigationService.NavigateAsync("CalibrationConnection");
        }

        public ICommand GoCancelReconnect => new Command(async () => await CancelReconnectCommand());
        
        private async Task CancelReconnectCommand()
        {
            IsCancelling = true;
            await CancelConnection();
            await NavigationService.NavigateAsync("MyMachines");
        }       
        
        /// <summary>
        /// Detaches handlers and clears flags, waits 500 ms and stops a scan. It then requests
        /// cancellation of a connection in progress and polls every 500 ms up to ten times, at most
        /// about 5.5 s. Anything still not disconnected gets one more second and an explicit
        /// disconnect, and each step is skipped once App.ClosingTime is set.
        /// </summary>
        async Task CancelConnection()
        {
            UnsubscribeFromEvents();

            //Cancel Related Tasks
            App.TryConnecting = false;
            shouldScan = false;
            runDotAnimation = false;
            await Task.Delay(500);
            
            if (!App.ClosingTime && BluetoothModule.ScanningState == ScanningState.Scanning)
            {
                await BluetoothModule.StopScanningAsync();
            }

            //Try to cancel connection
            if (!App.ClosingTime && BluetoothModule.ConnectionState == ConnectionState.Connecting)
            {
                BluetoothModule.CancelationTokenRequested();
                await Task.Delay(500);
                var Counter = 10;
                while (Counter > 0 && !App.ClosingTime && BluetoothModule.ConnectionState == ConnectionState.Connecting)
                {
                    Counter--;
                    await Task.Delay(500);
                }
            }

            //Last time
            if (!App.ClosingTime && BluetoothModule.ConnectionState != ConnectionState.Disconnected)
            {
                await Task.Delay(1000);
                await BluetoothModule.DisconnectDevicesAsync();
            }

        }

    }
}
