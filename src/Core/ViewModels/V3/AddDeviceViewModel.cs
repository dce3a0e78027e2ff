/*
 * Drives pairing of a new device through BluetoothModule events. Navigating here selects the
 * single product listing, subscribes to scan-timeout, discovery and connected events, starts a
 * scan and runs a dot animation. The discovery handler filters advertisements, and for the first
 * match it stops listening, connects with a key taken from manufacturer data and resumes scanning
 * on failure. The fields shouldScan, isConnecting, IsCancelling and runDotAnimation are shared
 * between the handlers and the cancel paths, and they decide whether scanning restarts. Entering a
 * name renames the coupled device and resets navigation to the main screen, while the help and
 * device-list commands cancel or stop first.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Navigation;
using JalviFen.Modules;
using JalviFen.Enums;
using JalviFen.ViewModels;
using Xamarin.Forms;
using Plugin.BLE.Abstractions.EventArgs;
using JalviFen.Extensions;
using JalviFen.Core.Resources.Resx;
using System.Collections.Generic;
using JalviFen.Core.Extensions;

namespace JalviFen.Core.ViewModels.V3
{  
    public class AddDeviceViewModel : BaseViewModel
    {
        /// <summary>
        /// Catalogue entry for a pairable product. BluetoothIdentifer holds advertised-name
        /// prefixes that the discovery handler tests with StartsWith.
        /// </summary>
        public class ProductListing
        {
            public string ProductLabel { get; set; }
            public Products Product { get; set; }
            public string PairingSteps { get; set; }
            public List<string> BluetoothIdentifer { get; set; }
            public ImageSource ProductImage { get; set; }
            public ImageSource PairingImage { get; set; }
            public ImageSource ConnecedImage { get; set; }           
        }

        public ObservableCollection<ProductListing> ProductCollection
        {
            get => productCollection;
            set => SetProperty(ref productCollection, value);
        }

        ObservableCollection<ProductListing> productCollection = new ObservableCollection<ProductListing>();
        bool runDotAnimation = true;
        bool shouldScan;
        bool isConnecting;
        /// <summary>
        /// Id of the device picked by the discovery handler and later used by the rename step; it
        /// stays Guid.Empty until some device passes the filters.
        /// </summary>
        Guid deviceTargetID;
        public AddDeviceViewModel(INavigationService navigationService) : base(navigationService)
        {
            // Only one listing exists, so a discovered device is considered only if its name
            // starts with "Prirozo".
            ProductCollection.Add(new ProductListing { ProductImage = "TN_Cotton.png", Product = Products.Original, ProductLabel = Products.Original.ToString(), PairingSteps = AppResources.pairOriginalInstructions, BluetoothIdentifer = new List<string> { "Prirozo" }, PairingImage = "TN_Cotton.png", ConnecedImage = "TN_Cotton.png" });

            ShowDeviceList = false;
        }

        public ICommand ProductSelectionCommand => new Command<Products>(ProductSelection);
        private void ProductSelection(Products parameter)
        {
            // An unknown product value leaves ProductSelected null and returns before any event is
            // subscribed or any scan starts.
            ProductSelected = ProductCollection.FirstOrDefault(x => x.Product == parameter);
            if (ProductSelected == null) return;
            App.TryConnecting = true;

            // Resets the per-attempt state so a new selection starts from searching rather than
            // from an earlier cancel or connection.
            ConnectionStatusLabel = AppResources.searching;
            IsCancelling = false;
            runDotAnimation = true;
            DeviceDiscovered = false;
            shouldScan = true;
            // UnsubscribeFromEvents removes these subscriptions, and each call here adds one more
            // of each handler.
            BluetoothModule.ScanTimeoutElapsed += BluetoothModule_ScanTimeoutElapsed;
            BluetoothModule.PrirozoDiscovered += BluetoothModule_PrirozoDiscovered;
            BluetoothModule.PrirozoConnected += BluetoothModule_PrirozoConnected;
            TryStartScanning();
            // Not awaited, so the loop runs alongside; the Await extension routes its exceptions
            // to HandleError.
            DotLoader().Await(MyTaskExtensions.HandleError);

            ShowDeviceList = false;
        }

        ProductListing productSelected;
        public ProductListing ProductSelected
        {
            get =>productSelected;
            set =>SetProperty(ref productSelected , value);
        }

        bool showDeviceList;
        public bool ShowDeviceList
        {
            get => showDeviceList;
            set => SetProperty(ref showDeviceList, value);
        }

        string connectionStatusLabel;
        public string ConnectionStatusLabel
        {
            get => connectionStatusLabel;
            set => SetProperty(ref connectionStatusLabel, value);
        }

        bool deviceDiscovered;
        public bool DeviceDiscovered
        {
            get => deviceDiscovered;
            set => SetProperty(ref deviceDiscovered, value);
        }

        bool isCancelling;
        public bool IsCancelling
        {
            get => isCancelling;
            set => SetProperty(ref isCancelling, value);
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
        /// Each pass clears the three dots and then lights them one at a time at 400 ms steps, a
        /// 1.6 s cycle. Clearing runDotAnimation ends the loop only at the top of the next pass,
        /// which leaves all three dots white.
        /// </summary>
        private async Task DotLoader()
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

        #region Overridden Events/Methods
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Navigation parameters are ignored, so the page always pairs the Original product.
            ProductSelection(Products.Original);
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {            
            // Clearing shouldScan stops the timeout handler from restarting scans, and clearing
            // runDotAnimation ends the dot loop.
            App.TryConnecting = false;
            shouldScan = false;
            runDotAnimation = false;
            UnsubscribeFromEvents();
        }

        /// <summary>
        /// Called when we start Bluetooth stuff
        /// </summary>
        public async void TryStartScanning()
        {
            // A held connection gets 500 ms before the hold flag is cleared. Any connection not
            // yet Disconnected is then disconnected before the scan starts.
            if (App.ConnectionHold)
            {
                await Task.Delay(500);
                App.ConnectionHold = false;
            }
            if (BluetoothModule.ConnectionState != ConnectionState.Disconnected)
            {
                await BluetoothModule.DisconnectDevicesAsync();
            }
            await BluetoothModule.StartScanningAsync();
        }

        public override void Destroy()
        {
            UnsubscribeFromEvents();
        }

        public void UnsubscribeFromEvents()
        {
            BluetoothModule.ScanTimeoutElapsed -= BluetoothModule_ScanTimeoutElapsed;
            BluetoothModule.PrirozoDiscovered -= BluetoothModule_PrirozoDiscovered;
            BluetoothModule.PrirozoConnected -= BluetoothModule_PrirozoConnected;
        }
        #endregion

        #region Bluetooth Event Handlers
        private async void BluetoothModule_PrirozoDiscovered(object sender, DeviceEventArgs e)
        {
            // The filters run in order and each returns with no side effects: name prefix, not
            // already coupled, manufacturer data of at least 11 bytes so that bytes 3 to 10 exist,
            // then bit 0 of byte 2 unless the name contains "SnBtn".
            if (!ProductSelected.BluetoothIdentifer.Any(prefix => e.Device.Name.StartsWith(prefix)))
            {
                return;
            }

            // Does this device exist in the list of already known devices?
            var found = BluetoothModule.CoupledSnoozes.Any(s => s.Id == e.Device.Id);
            if (found)
            {
                return;
            }
            var payload = e.Device?.AdvertisementRecords?.
                FirstOrDefault(s => s.Type == Plugin.BLE.Abstractions.AdvertisementRecordType.ManufacturerSpecificData);
            if (payload?.Data == null || payload.Data.Length < 11)
            {
                return;
            }
            // Example: byte 2 = 0x03 passes because bit 0 is set, while 0x02 is skipped unless the
            // name holds "SnBtn".
            if (!e.Device.Name.Contains("SnBtn") && ((payload.Data[2] & 1) != 1))
            {
                return;
            }
            // An all-zero key (bytes 3 to 10) can't be connected with, so the device is passed over.
            if (System.BitConverter.ToUInt64(payload.Data, 3) == 0)
            {
                return;
            }

            // Kept for the rename step after the device connects.
            deviceTargetID = e.Device.Id;

            // From here one device is handled at a time. Removing the discovery handler stops
            // further matches, and clearing shouldScan stops timeout restarts.
            BluetoothModule.PrirozoDiscovered -= BluetoothModule_PrirozoDiscovered;
            shouldScan = false;
            ConnectionStatusLabel = AppResources.connecting;
            // The 8 key bytes are read as one ulong in the platform's byte order and passed as the
            // connection password.
            var key = new byte[8];
            Array.Copy(payload.Data, 3, key, 0, 8);

            if (System.BitConverter.ToUInt64(key, 0) != 0)
            {
                var password = System.BitConverter.ToUInt64(key, 0);
                bool ConnectionResult = false;
                try
                {
                    isConnecting = true;
                    // Makes a first attempt and then one retry through RetryConnectToDevice, and
                    // skips each once the user has cancelled.
                    if (!IsCancelling)
                        ConnectionResult = await BluetoothModule.ConnectToDeviceAsync(e.Device, password);

                    if (!ConnectionResult && !IsCancelling)
                        ConnectionResult = await BluetoothModule.RetryConnectToDevice(e.Device, password);
                    
                    // On failure, scanning resumes and the discovery handler is restored, so the
                    // next advertiser gets a chance; not once the user has cancelled and left.
                    if (!ConnectionResult && !IsCancelling)
                    {
                        shouldScan = true;
                        BluetoothModule.PrirozoDiscovered += BluetoothModule_PrirozoDiscovered;
                        await BluetoothModule.StartScanningAsync();
                    }
                }
                catch
                {
                    // An exception from a connect call or from restarting the scan lands here.
                    // Unless the user has cancelled, it re-subscribes and rescans in the same way
                    // as the failure branch above.
                    if(!ConnectionResult)
                    {
                        ConnectionResult = false;
                        isConnecting = false;
                        if (IsCancelling) return;
                        shouldScan = true;
                        BluetoothModule.PrirozoDiscovered += BluetoothModule_PrirozoDiscovered;
                        await BluetoothModule.StartScanningAsync();
                    }
                }
            }
        }

        private void BluetoothModule_PrirozoConnected(object sender, EventArgs e)
        {
            // Set by any connected notification while subscribed, and cleared only by
            // ProductSelection.
            DeviceDiscovered = true;
        }
        #endregion

        #region Button Commands
        // Called when the Device name has been entered
        public ICommand GoDeviceNameChanged => new Command(async (args) =>
        {
            await DeviceNameChangedCommand(args);
        });

        //Load Main Screen Command
        private async Task DeviceNameChangedCommand(object name)
        {
            // Renames the device chosen by the discovery handler, passing null when the argument
            // is not a string.
            BluetoothModule.RenameCoupledPrirozo(deviceTargetID, name as string);
            if (!IsCancelling && !App.ClosingTime)
            {
                // The absolute path resets Prism's navigation stack to the main screen. It runs on
                // the main thread and is skipped after a cancel or while the app is closing.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await this.NavigationService
                    .NavigateAsync("/MainScreen");
                });
            }
        }

        // Scan Timeout event handler. Restart scanning
        private async void BluetoothModule_ScanTimeoutElapsed(object sender, EventArgs e)
        {
            // Restarts the scan off the UI thread, but only while a search is still wanted, so
            // this goes quiet once a device is being connected or the page is left.
            if (shouldScan && !App.ClosingTime)
            {
                await Task.Run(BluetoothModule.StartScanningAsync);
            }
        }


        public ICommand LoadHelpPageCommand => new Command(LoadHelpPage);
        async void LoadHelpPage()
        {
            // While connecting, the cancel flag is set first so the discovery handler neither
            // retries nor rescans. Otherwise, stopping the scan is enough before the help page is
            // pushed.
            if (isConnecting)
            {
                IsCancelling = true;
                await CancelConnection();
            }
            else
            {
                await BluetoothModule.StopScanningAsync();
            }
            await NavigationService.NavigateAsync("HelpMenu");
        }


        //Load the MyMachines screen
        public ICommand DeviceListCommand => new Command(DeviceList);
        private async void DeviceList()
        {
            if (isConnecting)
            {
                IsCancelling = true;
                await CancelConnection();
            }
            else
            {
                await BluetoothModule.StopScanningAsync();
            }          
            // Unlike the help path, this path removes the handlers before the absolute navigation
            // to the machine list.
            UnsubscribeFromEvents();
            await this.NavigationService
                    .NavigateAsync("/MyMachines");
        }

        /// <summary>
        /// Clears the search flags, waits 500 ms, stops any scan and requests token cancellation.
        /// It then polls every 500 ms while still Connecting, at most 10 times (5 s). Finally it
        /// waits 1 s and disconnects unless already Disconnected, so the worst case is about 6.5 s
        /// plus the calls themselves.
        /// </summary>
        private async Task CancelConnection()
        {
            App.TryConnecting = false;
            shouldScan = false;
            runDotAnimation = false;
            await Task.Delay(500);
            
            if (BluetoothModule.ScanningState == ScanningState.Scanning)
            {
                await BluetoothModule.StopScanningAsync();
            }
            BluetoothModule.CancelationTokenRequested();

            int counter = 10;
            // The loop also ends early once the app starts closing, and the final disconnect is
            // skipped in that case too.
            while (counter > 0 && !App.ClosingTime && BluetoothModule.ConnectionState == ConnectionState.Connecting)
            {
                counter--;
                await Task.Delay(500);
            }
            
            if (!App.ClosingTime && BluetoothModule.ConnectionState != ConnectionState.Disconnected)
            {
                await Task.Delay(1000);
                await BluetoothModule.DisconnectDevicesAsync();
            }
        }
        #endregion
    }
}
