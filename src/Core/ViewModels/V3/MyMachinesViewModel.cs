/*
 * Shows the phone's coupled devices, scans for them over Bluetooth and lets the user connect to
 * one, rename or forget it, or leave to add a new device. On arrival the list is rebuilt from
 * BluetoothModule.CoupledSnoozes, any scan or connection is stopped, three BluetoothModule events
 * are subscribed and a fresh scan starts. Each scan timeout starts the next scan while rescan is
 * true and rolls each entry's seen-this-scan flag into its seen-last-scan flag. A successful
 * connection raises PrirozoConnected, whose handler moves to MainScreen. The three public flags
 * are shared between the button handlers and the event handlers, and leaving the page unsubscribes
 * the events.
 */
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Plugin.BLE.Abstractions.Contracts;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using JalviFen.Core.Modules;
using JalviFen.Core.Pages.PopUps;
using JalviFen.Modules;
using System;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Modules = JalviFen.Core.Modules;

namespace JalviFen.Core.ViewModels.V3
{
    using Enums = JalviFen.Enums;

    public class MyMachinesViewModel : JalviFen.ViewModels.BaseViewModel, Prism.Navigation.INavigationAware, Prism.Navigation.INavigatedAware
    {
        #region FIELDS
        private bool _isPopupVisible;
        /// <summary>
        /// Set only by AddNewDevice to block a second run and to stop PrirozoConnected from moving
        /// to MainScreen while that flow disconnects; it is cleared only by OnNavigatedTo.
        /// </summary>
        public bool isAddNewDeviceExecuting = false;
        /// <summary>
        /// Read by the scan timeout handler to decide whether to start another scan; it is false
        /// while a connection attempt runs and after the page is left.
        /// </summary>
        public bool rescan = false;
        /// <summary>
        /// Makes a second device button press do nothing while a connection attempt is running; it
        /// is cleared when both attempts fail or throw.
        /// </summary>
        public bool ConnectingToSelectedPrirozo = false;
        private readonly IPageDialogService _pageDialogService;
        private ObservableCollection<DisplayPrirozo> _displaySnoozes;
        #endregion

        #region PROPERTIES
        public bool IsPopupVisible
        {
            get => _isPopupVisible;
            set => SetProperty(ref _isPopupVisible, value);
        }
       
        /// <summary>
        /// A new Command is built each time this getter is read, and its parameter is expected to
        /// be the device Guid.
        /// </summary>
        public ICommand DeviceButtonPushed
        {
            get
            {
                return new Xamarin.Forms.Command(async (args)=>
                {
                    await HandleDeviceButtonPushedAsync(args);
                    return;
                });
            }
        }

        public ICommand AddNewDeviceCommand
        {
            get { return new Xamarin.Forms.Command(async () => {
                                                await AddNewDevice();
                                                return;
                                            }); }
        }

        /// <summary>
        /// The parameter is read dynamically in ExecuteShowOptions, so it must expose OriginalValue
        /// (the popup anchor) and AdditionalValue (a boxed Guid).
        /// </summary>
        public ICommand ShowOptions {
            get {
                return new Xamarin.Forms.Command(async (id) =>
                {
                    await ExecuteShowOptions(id);
                    return;
                });
            }
        }

        /// <summary>
        /// The whole collection is replaced by PopulateDisplaySnoozes and set to null on leaving,
        /// so event handlers that fire late must check it for null.
        /// </summary>
        public ObservableCollection<DisplayPrirozo> DisplaySnoozes
        {
            get => _displaySnoozes;
            set => SetProperty(ref _displaySnoozes, value);
        }

        #endregion

        #region CTOR
        public MyMachinesViewModel(Prism.Navigation.INavigationService navigationService,
                              IPageDialogService pageDialogService) : base(navigationService)
        {            
            _pageDialogService = pageDialogService;            
        }
        #endregion

        #region HANDLERS

        /// <summary>
        /// The list is filled before the events are subscribed, so discovery events find their
        /// entries. Scanning is stopped and devices disconnected before a new scan starts, so each
        /// visit begins from the same idle state. The scan is started through Task.Run, off the
        /// calling thread.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            rescan = true;
            isAddNewDeviceExecuting = false;
            ConnectingToSelectedPrirozo = false;

            App.TryConnecting = true;

            PopulateDisplaySnoozes();

            if (BluetoothModule.ScanningState == Enums.ScanningState.Scanning)
            {
                await BluetoothModule.StopScanningAsync();
            }

            if (BluetoothModule.ConnectionState != Enums.ConnectionState.Disconnected)
            {
                await BluetoothModule.DisconnectDevicesAsync();
            }

            BluetoothModule.PrirozoDiscovered += BluetoothModule_PrirozoDiscovered;
            BluetoothModule.PrirozoConnected += BluetoothModule_PrirozoConnected;
            BluetoothModule.ScanTimeoutElapsed += BluetoothModule_ScanTimeoutElapsed;

            await Task.Run(BluetoothModule.StartScanningAsync);
            
        }

        /// <summary>
        /// The list is cleared and the handlers removed before scanning stops. rescan is set to
        /// false so a timeout event that is already queued does not start another scan.
        /// </summary>
        public override async void OnNavigatedFrom(INavigationParameters parameters)
        {
            DisplaySnoozes = null;
            UnsubscribeFromEvents();
            rescan = false;
            await BluetoothModule.StopScanningAsync();
            ConnectingToSelectedPrirozo = false;
            App.TryConnecting = false;            
        }
        public override void Destroy()
        {
            UnsubscribeFromEvents();
        }
        #endregion

        /// <summary>
        /// Each call drops the old entries and the flags they held, then adds one new entry per
        /// coupled device, copying its name, id and product.
        /// </summary>
        private void PopulateDisplaySnoozes()
        {            
            DisplaySnoozes = new ObservableCollection<DisplayPrirozo>();            
            foreach (var coupledPrirozo in BluetoothModule.CoupledSnoozes)
            {
                var newDisplayPrirozo = new DisplayPrirozo(coupledPrirozo.Name, coupledPrirozo.Id, coupledPrirozo.Product);
                DisplaySnoozes.Add(newDisplayPrirozo);
            }
        }
        /// <summary>
        /// Connects only when the id is in both the discovered and the coupled lists and the app is
        /// not closing. It tries twice with the coupled device's stored password. On success
        /// nothing more happens here, because the PrirozoConnected handler does the navigation.
        /// After two failures, or any exception, the flags are reset, the list is rebuilt and
        /// scanning restarts. A parameter that is not a Guid is ignored.
        /// </summary>
        private async Task HandleDeviceButtonPushedAsync(object obj)
        {
            Analytics.TrackEvent("Add Device Button Pushed on My Machines");            
            if (!ConnectingToSelectedPrirozo)
            {
                if (obj is Guid Id)
                {
                    var discoveredPrirozo = BluetoothModule.DiscoveredSnoozes.FirstOrDefault(s => s.Id == Id);
                    var coupledPrirozo = BluetoothModule.CoupledSnoozes.FirstOrDefault(s => s.Id == Id);                    
                    var displayPrirozo = DisplaySnoozes.FirstOrDefault(s => s.Id == Id);
                                        
                    if (discoveredPrirozo != null && coupledPrirozo != null && !App.ClosingTime)
                    {
                        displayPrirozo.IsBusy = true;
                        rescan = false;
                        ConnectingToSelectedPrirozo = true;                        
                        displayPrirozo.IsConnecting = true;

                        bool connected = false;
                        // Records an exception as 0 or 1, so the recovery steps run after the try
                        // block instead of inside the catch.
                        int exceptionCaught = 0;

                        try
                        {
                            connected = await BluetoothModule.ConnectToDeviceAsync(discoveredPrirozo, coupledPrirozo.Password);
                            if (!connected && !App.ClosingTime)
                            {
                                connected = await BluetoothModule.ConnectToDeviceAsync(discoveredPrirozo, coupledPrirozo.Password);
                            }

                            if (!connected && !App.ClosingTime)
                            {
                                ConnectingToSelectedPrirozo = false;
                                displayPrirozo.IsConnecting = false;
                                displayPrirozo.IsBusy = false;
                                rescan = true;
                                PopulateDisplaySnoozes();
                                await BluetoothModule.StartScanningAsync();
                            }
                        }
                        catch
                        {
                            exceptionCaught = 1;
                        }


                        // When the app is closing, the flags stay set and no new scan is started.
                        if (exceptionCaught == 1 && !App.ClosingTime)
                        {
                            ConnectingToSelectedPrirozo = false;
                            displayPrirozo.IsConnecting = false;
                            displayPrirozo.IsBusy = false;
                            rescan = true;
                            PopulateDisplaySnoozes();
                            await BluetoothModule.StartScanningAsync();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// An id that is not in the displayed list is ignored. The caller has already changed the
        /// entry's Name, so this only passes the new name to BluetoothModule. The method never
        /// awaits, so it completes synchronously.
        /// </summary>
        private async Task ExecuteRenamePrirozo(Guid Id, string name)
        {
            Analytics.TrackEvent("Execute Rename Prirozo on My Machines");
            var prirozo = DisplaySnoozes.Where(x => x.Id == Id).FirstOrDefault();
            if(prirozo == null)
            {
                return;
            }
            BluetoothModule.RenameCoupledPrirozo(prirozo.Id, name);            
        }

        /// <summary>
        /// Two preferences keyed by the device id are overwritten before the device is forgotten.
        /// The first is set to the JSON text of null ("null"), and the id plus "_SavedSchedule" is
        /// set to an empty string. The list is then rebuilt without the device.
        /// </summary>
        private async Task ExecuteDeletePrirozo(Guid Id)
        {
            Analytics.TrackEvent("Execute Delete Prirozo on My Machines");
            var prirozo = DisplaySnoozes.Where(x => x.Id == Id).FirstOrDefault();
            if (prirozo == null)
            {
                return;
            }            
            Preferences.Set(prirozo.Id.ToString(), JsonConvert.SerializeObject(null));
            Preferences.Set($"{prirozo.Id}_SavedSchedule", string.Empty);
            BluetoothModule.ForgetCoupledPrirozo(prirozo.Id);
            PopulateDisplaySnoozes();
        }

        /// <summary>
        /// The options popup returns 1 for rename and 2 for delete. Any other value, or a dismissed
        /// popup, does nothing.
        /// </summary>
        private async Task ExecuteShowOptions(object obj)
        {
            dynamic target = obj;
            var anchor = target.OriginalValue;
            Guid Id = (Guid)target.AdditionalValue;
        
            Analytics.TrackEvent("Execute Show Options on My Machines");

            MyDevicePopup myDevicePopup = new MyDevicePopup();
            myDevicePopup.Anchor = anchor as View;
            var result = await Application.Current.MainPage.Navigation.ShowPopupAsync(myDevicePopup);
            if (result is int choice) { 
            
                if (choice == 1)
                {                   
                    // The rename popup starts with the current name. A null result (cancelled)
                    // leaves the name unchanged.
                    RenameDevicePopup renameDevicePopup = new RenameDevicePopup(DisplaySnoozes.Where(x => x.Id == Id).FirstOrDefault().Name);
                    var newName = await Application.Current.MainPage.Navigation.ShowPopupAsync(renameDevicePopup) as string;
                    if (newName is not null)
                    {
                        DisplaySnoozes.Where(x => x.Id == Id).FirstOrDefault().Name = newName;
                        await ExecuteRenamePrirozo(Id, newName);
                    }
                }

                if (choice == 2)
                {
                    DeleteDevicePopup deleteDevicePopup = new DeleteDevicePopup();
                    var popupResult = await Application.Current.MainPage.Navigation.ShowPopupAsync(deleteDevicePopup);
                    // Deletion runs only when the confirm popup returns true.
                    if (popupResult is bool proceed) {
                        if (proceed)
                        {
                            await ExecuteDeletePrirozo(Id);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Guarded so that repeated taps run it once. Events are unsubscribed first, so a
        /// connection that completes meanwhile does not go to MainScreen. A connection in progress
        /// is cancelled and then polled every 500 ms, nine times at most, so the wait is 0.5 s plus
        /// up to 4.5 s. If the device is still not disconnected, the method waits 1 s and
        /// disconnects. The leading slash in "/AddDevice" starts a new navigation stack.
        /// </summary>
        private async Task AddNewDevice()
        {
            if (isAddNewDeviceExecuting) { return; }
            isAddNewDeviceExecuting = true;
            App.TryConnecting = false;
            rescan = false;

            UnsubscribeFromEvents();

            if (!App.ClosingTime && BluetoothModule.ConnectionState == Enums.ConnectionState.Connecting)
            {
                await Task.Delay(500);
                BluetoothModule.CancelationTokenRequested();                
                int counter = 1;
                while (counter < 10 && (!App.ClosingTime && BluetoothModule.ConnectionState == Enums.ConnectionState.Connecting))
                {
                    counter++;
                    await Task.Delay(500);
                }
            }
            
            if (!App.ClosingTime && BluetoothModule.ConnectionState != Enums.ConnectionState.Disconnected)
            {
                await Task.Delay(1000);
                await BluetoothModule.DisconnectDevicesAsync();
            }

            if (!App.ClosingTime)
            {             
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await NavigationService.NavigateAsync("/AddDevice");
                });
            }
        }

        #region PRIROZO EVENT HANDLERS

        /// <summary>
        /// Marks a listed device as seen in the current scan and clears its busy state. Devices
        /// that are not in the list are ignored.
        /// </summary>
        private void BluetoothModule_PrirozoDiscovered(object sender, Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs e)
        {
            var displayPrirozo = DisplaySnoozes?.FirstOrDefault(s => s.Id == e.Device.Id);
            if(displayPrirozo != null)
            {
                displayPrirozo.DiscoveredThisScan = true;
                displayPrirozo.IsBusy = false;
            }            
        }

        /// <summary>
        /// Uses relative navigation, so MainScreen is pushed on top of this page.
        /// </summary>
        private void BluetoothModule_PrirozoConnected(object sender, EventArgs e)
        {
            if (!isAddNewDeviceExecuting && !App.ClosingTime)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await NavigationService.NavigateAsync("MainScreen");
                });
            }            
        }

        /// <summary>
        /// Starts the next scan first, then shifts the flags. For example, a device seen in scan 1
        /// but not in scan 2 has DiscoveredLastScan true after the first timeout and false after
        /// the second.
        /// </summary>
        private async void BluetoothModule_ScanTimeoutElapsed(object sender, EventArgs e)
        {            
            if(rescan && !App.ClosingTime)
            {                
                await Task.Run(BluetoothModule.StartScanningAsync);
            }
            
            if(DisplaySnoozes == null)
            {
                return;
            }
            foreach (var prirozo in DisplaySnoozes)
            {
                prirozo.DiscoveredLastScan = prirozo.DiscoveredThisScan;                
                prirozo.DiscoveredThisScan = false;
            }
        }

        /// <summary>
        /// Removing a handler that is not attached does nothing, so this can run from
        /// OnNavigatedFrom, Destroy and AddNewDevice in any order.
        /// </summary>
        private void UnsubscribeFromEvents()
        {
            Console.WriteLine("MyMachinesViewModel Unsubscribe");
            BluetoothModule.PrirozoDiscovered -= BluetoothModule_PrirozoDiscovered;
            BluetoothModule.PrirozoConnected -= BluetoothModule_PrirozoConnected;
            BluetoothModule.ScanTimeoutElapsed -= BluetoothModule_ScanTimeoutElapsed;
        }
        #endregion
    }
}
