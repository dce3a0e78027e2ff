/*
 * Runs a one-off Bluetooth scan on demand and lists each discovered device with a signal-strength
 * bar from one to four. The scan command guards against re-entry with IsScanRunning, clears the
 * list, subscribes to discovery and scan-timeout events and starts scanning. The timeout ends the
 * run, unsubscribes and raises NoSNOOZsFound when nothing was listed. Leaving the page stops
 * scanning and unsubscribes if a run is still open.
 */
using Plugin.BLE.Abstractions.EventArgs;
using Prism.Navigation;
using JalviFen.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;


namespace JalviFen.Core.ViewModels.V3
{
    public class AdvancedViewModel : BaseViewModel
    {
        /// <summary>
        /// Exactly one of the four bar flags is true for each row, chosen from the RSSI in the
        /// discovery handler.
        /// </summary>
        public class DeviceScanList
        {
            public string Name { get; set; }
            public bool Signal1Bar { get; set; }
            public bool Signal2Bar { get; set; }
            public bool Signal3Bar { get; set; }
            public bool Signal4Bar { get; set; }
        }

        public AdvancedViewModel(INavigationService navigationService) : base(navigationService)
        {
            
        }

        public ICommand BLESignalScanCommand => new Command(async () =>
        {
            await StartBLEScanCommand();
        });

        private bool _isScanRunning;
        public bool IsScanRunning
        {
            get => _isScanRunning;
            set => SetProperty(ref _isScanRunning, value);
        }

        private bool _noSNOOZsFound;
        public bool NoSNOOZsFound
        {
            get => _noSNOOZsFound;
            set => SetProperty(ref _noSNOOZsFound, value);
        }

        /// <summary>
        /// The collection instance never changes; it is cleared and refilled in place, so bindings
        /// see only item changes.
        /// </summary>
        private ObservableCollection<DeviceScanList> devices = new ObservableCollection<DeviceScanList>();
        public ObservableCollection<DeviceScanList> Devices
        {
            get => devices;
        }

        #region Overridden Events/Methods
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            IsScanRunning = false;
            NoSNOOZsFound = false;
        }

        public override async void OnNavigatedFrom(INavigationParameters parameters)
        {
            await BluetoothModule.StopScanningAsync();
            // A finished run has already unsubscribed in the timeout handler, so unsubscribing is
            // needed only while a run is still open.
            if (IsScanRunning)
            {
                UnsubscribeFromEvents();
                IsScanRunning = false;
            }
        }

        private void UnsubscribeFromEvents()
        {
            BluetoothModule.PrirozoDiscovered -= BluetoothModule_PrirozoDiscovered;
            BluetoothModule.ScanTimeoutElapsed -= BluetoothModule_ScanTimeoutElapsed;
        }

        public override void Destroy()
        {
            UnsubscribeFromEvents();
        }
        #endregion

        private async Task StartBLEScanCommand()
        {
            if (IsScanRunning)
                return;
            // Any scan left by another page is stopped and given 500 ms before this page's
            // handlers are attached.
            await BluetoothModule.StopScanningAsync();
            IsScanRunning = true;
            NoSNOOZsFound = false;
            Devices.Clear();
            await Task.Delay(500);
            BluetoothModule.PrirozoDiscovered += BluetoothModule_PrirozoDiscovered;
            BluetoothModule.ScanTimeoutElapsed += BluetoothModule_ScanTimeoutElapsed;
            await BluetoothModule.StartScanningAsync();
        }

        private void BluetoothModule_PrirozoDiscovered(object sender, DeviceEventArgs e)
        {
            // Thresholds in dBm: above -70 gives four bars, above -80 three, above -90 two, and
            // anything else one. For example, -75 gives three bars, and exactly -70 also gives
            // three.
            if (e.Device.Rssi > -70)
            {
                Devices.Add(new DeviceScanList { Name = e.Device.Name, Signal1Bar = false, Signal2Bar = false, Signal3Bar = false, Signal4Bar = true });
            }
            else if (e.Device.Rssi > -80)
            {
                Devices.Add(new DeviceScanList { Name = e.Device.Name, Signal1Bar = false, Signal2Bar = false, Signal3Bar = true, Signal4Bar = false });
            }
            else if (e.Device.Rssi > -90)
            {
                Devices.Add(new DeviceScanList { Name = e.Device.Name, Signal1Bar = false, Signal2Bar = true, Signal3Bar = false, Signal4Bar = false });
            }
            else
            {
                Devices.Add(new DeviceScanList { Name = e.Device.Name, Signal1Bar = true, Signal2Bar = false, Signal3Bar = false, Signal4Bar = false });
            }
        }

        private void BluetoothModule_ScanTimeoutElapsed(object sender, EventArgs e)
        {
            // Ends the run so the command can start another, and sets the empty-state flag only
            // when no row was added.
            IsScanRunning = false;
            UnsubscribeFromEvents();
            if (Devices.Count == 0)
            {
                NoSNOOZsFound = true;
            }
        }
    }
}
