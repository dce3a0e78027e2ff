/*
 * Runs an over-the-air firmware update of the connected device. It first fetches the firmware
 * address and packet size for the device's product, then downloads the binary. It sends a begin
 * command, waits, and writes the binary to BluetoothModule in fixed-size packets. A separate loop
 * polls App.OTACount each second to show progress and sends the finish command once every packet
 * is counted. A lost connection moves the app to the Connecting page.
 */
using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using Prism.Navigation;
using JalviFen.Core.Modules;
using JalviFen.Modules;
using JalviFen.Enums;
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using BackendLib;
using BackendLib.Services;
using BackendLib.Models;

namespace JalviFen.Core.ViewModels.V3
{
    public class OTAUpdateViewModel : JalviFen.ViewModels.BaseViewModel
    {
        private string currentFirmware;
        private bool firmwareUpdating;

        /// <summary>
        /// Starts slightly above zero, with a placeholder label, until the first progress tick
        /// replaces both.
        /// </summary>
        private float firmwareProgress = 0.1f;
        private string updatePercentLabel = "Initialzing";

        private int _packetSize;
        private string _firmwareURL;
        private string _firmwareUpdateVersion;

        /// <summary>
        /// Set by FirmwareUpdate before the progress loop starts, and read by that loop as the
        /// denominator.
        /// </summary>
        private int TotalPacketsRequired;
        private byte[] FirmwareBinFile;

        public string CurrentFirmware
        {
            get => currentFirmware;
            set => SetProperty(ref currentFirmware, value);
        }

        public bool FirmwareUpdating
        {
            get => firmwareUpdating;
            set => SetProperty(ref firmwareUpdating, value);
        }

        public float FirmwareProgress
        {
            get => firmwareProgress;
            set => SetProperty(ref firmwareProgress, value);
        }

        public string UpdatePercentLabel
        {
            get => updatePercentLabel;
            set => SetProperty(ref updatePercentLabel, value);
        }

        public OTAUpdateViewModel(INavigationService navigationService) : base(navigationService)
        {
        }

        /// <summary>
        /// Shows the current version as product and firmware version joined by a dot, stops any
        /// scan and subscribes the two module events.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            CurrentFirmware = BluetoothModule.Product.ToString() + "." + BluetoothModule.FirmwareVersion.ToString();
            FirmwareUpdating = false;
            await BluetoothModule.StopScanningAsync();
            BluetoothModule.PrirozoConnectionLost += BTModuleConnectionLost;
            BluetoothModule.OTAPacketIndexUpdate += BTModuleOTAPacketRequest;
        }

        /// <summary>
        /// Clearing FirmwareUpdating also ends the progress loop at its next tick, and the screen
        /// is allowed to sleep again.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            FirmwareUpdating = false;
            ScreenDisplayTimeout(false);
            BluetoothModule.PrirozoConnectionLost -= BTModuleConnectionLost;
            BluetoothModule.OTAPacketIndexUpdate -= BTModuleOTAPacketRequest;
        }

        /// <summary>
        /// Calls FirmwareUrl.UpdateComplete with the product name before leaving. The leading slash
        /// resets the navigation stack to the Connecting page.
        /// </summary>
        private void BTModuleConnectionLost(object sender, Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs e)
        {
            FirmwareUrl.UpdateComplete(BluetoothModule.Product.ToString());

            if (!App.ClosingTime)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await NavigationService.NavigateAsync("/Connecting");
                });
            }
        }
        private void BTModuleOTAPacketRequest(object sender, BluetoothModule.OTAPacketIndexResponseFrameObject responseFrame)
        {
        }

        /// <summary>
        /// On iOS the setting is applied on the main thread; on other platforms it is set directly.
        /// Any exception is swallowed.
        /// </summary>
        private void ScreenDisplayTimeout(bool KeepScreenOn)
        {
            try
            {
                if (Device.RuntimePlatform == "iOS")
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        DeviceDisplay.KeepScreenOn = KeepScreenOn;
                    });
                }
                else
                {
                    DeviceDisplay.KeepScreenOn = KeepScreenOn;
                }
            }
            catch (Exception)
            {
            }
        }

        private void GetPacketIndex()
        {
            BluetoothModule.OTAPacketIndexRequest();
        }

        /// <summary>
        /// On any exception an alert is shown, and the three fields keep their earlier values.
        /// </summary>
        private async Task GetFirmwareVersionAndURL()
        {
            try
            {
                FirmwareInfoModel firmwareInfo = FirmwareUrl.GetFirmwareFromAzure(BluetoothModule.Product.ToString());
                _firmwareURL = firmwareInfo.SasUrl;
                _firmwareUpdateVersion = firmwareInfo.CurrentVersion;
                _packetSize = firmwareInfo.PacketSize;
            }
            catch (Exception)
            {
                await Application.Current.MainPage.DisplayAlert("Check Internet Connection", "Unable to download new firmware. Please check your internet connection.", "Got it");
            }
        }

        public ICommand StartOTAPress => new Xamarin.Forms.Command(async () =>
                                                {
                                                    await FirmwareUpdate();
                                                    return;
                                                });

        /// <summary>
        /// Each network failure path shows the same alert and returns before anything is written to
        /// the device.
        /// </summary>
        private async Task FirmwareUpdate()
        {
            Analytics.TrackEvent("OTA Update Attempted");

            App.IsOTAUpdating = true;

            await GetFirmwareVersionAndURL();
            // A failed lookup has shown its alert and left no address to download from.
            if (_firmwareURL == null) return;

            if (Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                try
                {
                    using WebClient client = new WebClient();
                    FirmwareBinFile = await client.DownloadDataTaskAsync(_firmwareURL);
                }
                catch (WebException)
                {
                    await Application.Current.MainPage.DisplayAlert("Check Internet Connection", "Unable to download new firmware. Please check your internet connection.", "Got it");
                    return;
                }
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("Check Internet Connection", "Unable to download new firmware. Please check your internet connection.", "Got it");
                return;
            }

            // FirmwareUpdating must be true before the progress loop starts, or that loop exits at
            // once.
            FirmwareUpdating = true;
            ScreenDisplayTimeout(true);

            BluetoothModule.WriteOTABegin();

            // Waits 5 s after the begin command before sending any data.
            await Task.Delay(5000);

            MemoryStream stream = new MemoryStream(FirmwareBinFile);
            long totalSize = stream.Length;
            Byte[] bytes = new byte[totalSize];
            stream.Read(bytes, 0, bytes.Length);

            // Example: 1000 bytes with 300-byte packets gives 3 full packets and a 100-byte
            // remainder, so 4 packets in total. 900 bytes gives no remainder, so the last of its 3
            // packets is a full 300 bytes.
            int pSize = _packetSize;
            TotalPacketsRequired = bytes.Length / pSize;
            long remainderSize = totalSize - (pSize * TotalPacketsRequired);
            if (remainderSize == 0) remainderSize = pSize;
            else TotalPacketsRequired += 1;

            Byte[] packetBytes = new byte[pSize];
            Byte[] lastPacketBytes = new byte[remainderSize];

            App.OTACount = 0;
            // Not awaited, so the progress loop runs alongside the packet writes.
            FirmwareUpdateWatchdog();

            // The same buffer is refilled for every packet, and each write carries its index and
            // the index of the last packet.
            for (int i = 0; i <= TotalPacketsRequired - 2; i++) // write all packets except for the last one
            {
                Array.Copy(bytes, i * pSize, packetBytes, 0, pSize);
                BluetoothModule.WriteOTAData(i, packetBytes, TotalPacketsRequired - 1);
            }

            // The last packet is copied from the end of the binary; in the 1000-byte example, that
            // means 100 bytes from offset 900.
            Array.Copy(bytes, (totalSize - remainderSize), lastPacketBytes, 0, remainderSize);  // write last packet - 'for' loop misses the last packet
            BluetoothModule.WriteOTAData(TotalPacketsRequired - 1, lastPacketBytes, TotalPacketsRequired - 1);
            BluetoothModule.ProcessOTAUpdateWorker();
        }

        public ICommand CancelOTACommand { get { return new Xamarin.Forms.Command(CancelOTA); } }

        /// <summary>
        /// Clears the flags only. Clearing FirmwareUpdating stops the progress loop, so the finish
        /// command is not sent.
        /// </summary>
        private void CancelOTA()
        {
            Analytics.TrackEvent("OTA Update Cancelled");
            App.IsOTAUpdating = false;
            FirmwareUpdating = false;
        }

        /// <summary>
        /// Every second it sets progress to 100 times OTACount divided by the packet total. For
        /// example, 2 of 4 packets gives 50 and the label "50 %". It sends the finish command when
        /// the count equals the total.
        /// </summary>
        private async Task FirmwareUpdateWatchdog()
        {
            while (FirmwareUpdating)
            {
                await Task.Delay(1000);
                FirmwareProgress = 100f * ((float)App.OTACount / TotalPacketsRequired);
                UpdatePercentLabel = ((int)Math.Round(FirmwareProgress)).ToString() + " %";

                if (App.OTACount == TotalPacketsRequired)
                {
                    FirmwareUpdating = false;
                    UpdatePercentLabel = "Rebooting";
                    BluetoothModule.WriteOTAFinish();
                    Analytics.TrackEvent("OTA Update Completed");
                }
            }
        }
    }
}
