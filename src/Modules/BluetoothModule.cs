/*
 * Drives a Bluetooth LE link through the Plugin.BLE adapter. It scans with a name filter, connects
 * from advertisement data or from a saved record, and completes the handshake by resending a
 * password until a status frame carries the accept flag. Outgoing commands become one command byte
 * plus a payload, placed in a queue that a loop started by StartWriteCommandProcessor drains; OTA
 * chunks use a second queue and loop. Notifications are decoded by Product and FirmwareVersion
 * into frame objects and raised again as events. Coupled units and the last unit used are kept as
 * JSON in SettingsModule.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;
using JalviFen.Core.Extensions;
using JalviFen.Core.Helpers;
using JalviFen.Core.Modules;
using JalviFen.Enums;

namespace JalviFen.Modules
{
    /// <summary>
    /// Shared state lives in this one instance and is read and written by the adapter handlers, the
    /// characteristic notification handlers and the queue workers. That state includes the
    /// characteristics, decoded frames, Product, FirmwareVersion and password. There is a single
    /// CurrentlyConnectedPrirozo, so one device link is tracked at a time.
    /// </summary>
    public class BluetoothModule : BaseModule<BluetoothModule>
    {
        /// <summary>
        /// Set by HandleControlCharacteristicsAsync once the control service is found after a
        /// connect. CommandCharacteristic also gates sending: while it is null,
        /// WriteCommandCharacteristic discards commands and the write worker dequeues nothing.
        /// </summary>
        IService ControlService;
        ICharacteristic CommandCharacteristic;
        ICharacteristic StatusCharacteristic;
        ICharacteristic ResponseCharacteristic;
        ICharacteristic OTACharacteristic;

        /// <summary>
        /// Index, within the manufacturer-specific advertisement data, of the flags byte that
        /// ConnectToDeviceAsync decodes.
        /// </summary>
        public const byte PrirozoAdvertisingDataFlagsByte = 0x02;
        public const byte PrirozoAdvertisingDataCouplingBit = 1;
        /// <summary>
        /// Used as a mask, not as a bit position. With flags byte 0x1A, 0x1A &amp; 2 equals 2, so a
        /// night light is reported as present.
        /// </summary>
        public const byte PrirozoAdvertisingDataNightLightBit = 2;
        public const byte PrirozoAdvertisingDataFirmwareVersionBit = 3;
        public const int PrirozoAdvertisingDataFirmwareVersionLength = 6;

        /// <summary>
        /// Matched with case-sensitive Contains against advertised names, so a name only has to
        /// include one of these. Discovery accepts all five. ConnectToDeviceAsync maps Breez,
        /// Button, Moon and Pro in that order and leaves every other name to the firmware check.
        /// </summary>
        public const string ORIGINAL_IDENTIFIER = "Prirozo";
        public const string PRO_IDENTIFIER = "Szpro";
        public const string BUTTON_IDENTIFIER = "SnBtn";
        public const string BREEZ_IDENTIFIER = "Breez";
        public const string MOON_IDENTIFIER = "Snzmn";

        /// <summary>
        /// Adapter taken once in the constructor; every scan, connect and disconnect goes through
        /// it.
        /// </summary>
        private readonly IAdapter adapter;

        /// <summary>
        /// These events are raised synchronously from the adapter and characteristic handlers
        /// below, so subscribers run before the raising handler continues.
        /// </summary>
        public event EventHandler<DeviceEventArgs> PrirozoDiscovered;
        public event EventHandler<EventArgs> PrirozoConnected;
        public event EventHandler<DeviceEventArgs> PrirozoDisconnected;
        public event EventHandler<DeviceEventArgs> PrirozoConnectionLost;
        public event EventHandler<EventArgs> ScanTimeoutElapsed;
        public event EventHandler<PrirozoStatusUpdatedEventArgs> PrirozoStatusUpdated;
        public event EventHandler<ScheduleResponseFrameObject> PrirozoTimerOffScheduleUpdate;
        public event EventHandler<ScheduleResponseFrameObject> PrirozoTimerOnScheduleUpdate;
        public event EventHandler<ScheduleProResponseFrameObject> PrirozoTimerProOffScheduleUpdate;
        public event EventHandler<ScheduleProResponseFrameObject> PrirozoTimerProOnScheduleUpdate;
        public event EventHandler<FadeResponseFrameObject> PrirozoFadeUpdate;
        public event EventHandler<FadeProResponseFrameObject> PrirozoFadeProUpdate;
        public event EventHandler<CapSettingsResponseFrameObject> PrirozoCapSettingsUpdate;
        public event EventHandler<OTAPacketIndexResponseFrameObject> OTAPacketIndexUpdate;
        public event EventHandler<OtherSettingsResponseFrameObject> OtherSettingsUpdate;
        public event EventHandler<TemperatureResponseFrameObject> TemperatureUpdate;

        /// <summary>
        /// Set when the adapter reports a connection and cleared on disconnect or loss. The status
        /// handler reads its Id to find or create the coupled record, so it has to be set before
        /// services load.
        /// </summary>
        IDevice _CurrentlyConnectedPrirozo;
        public IDevice CurrentlyConnectedPrirozo {
            get => _CurrentlyConnectedPrirozo;
            set => SetProperty(ref this._CurrentlyConnectedPrirozo, value);
        }
        /// <summary>
        /// Null when nothing is connected, or when the connected unit has no coupled record yet. A
        /// new unit has no record until its first accepted status frame adds one.
        /// </summary>
        public string CurrentlyConnectedPrirozoName => CoupledSnoozes.FirstOrDefault(s => s.Id == CurrentlyConnectedPrirozo?.Id)?.Name;
        /// <summary>
        /// Taken only from the advertisement flags in ConnectToDeviceAsync; the known-device
        /// connect path does not update it.
        /// </summary>
        public bool ConnectedPrirozoHasNightLight { get; set; }
        /// <summary>
        /// A single instance that UpdateStatusFrame changes in place; fields outside the connected
        /// product's layout keep whatever value they last had.
        /// </summary>
        public StatusFrameObject StatusFrame { get; set; }
        /// <summary>
        /// Each of these is replaced by a new object when ResponseCharacteristic_ValueUpdate
        /// decodes a matching reply, and that object is then passed to the matching event.
        /// </summary>
        public ScheduleResponseFrameObject TimerOnScheduleFrame { get; set; }
        public ScheduleResponseFrameObject TimerOffScheduleFrame { get; set; }
        public ScheduleProResponseFrameObject TimerProOnScheduleFrame { get; set; }
        public ScheduleProResponseFrameObject TimerProOffScheduleFrame { get; set; }
        public FadeResponseFrameObject FadeResponseFrame { get; set; }
        public FadeProResponseFrameObject FadeProResponseFrame { get; set; }
        public CapSettingsResponseFrameObject CapSettingsResponseFrame { get; set; }
        public OTAPacketIndexResponseFrameObject OTAPacketIndexResponseFrame { get; set; }
        public OTAFailResponseFrameObject OTAFailResponseFrame { get; set; }
        public OtherSettingsResponseFrameObject OtherSettingsResponseFrame { get; set; }
        public TemperatureResponseFrameObject TemperatureResponseFrame { get; set; }
        /// <summary>
        /// FirmwareVersion and Product are set before connecting. They select the byte layouts used
        /// for status frames, replies and schedule writes.
        /// </summary>
        public FirmwareVersions FirmwareVersion { get; set; }
        public Products Product { get; set; }
        /// <summary>
        /// Written back to SettingsModule.CoupledDevices as JSON after every change this class
        /// makes.
        /// </summary>
        public List<CoupledPrirozo> CoupledSnoozes { get; set; }

        /// <summary>
        /// Cleared when a scan starts and appended for each matching discovery, with no duplicate
        /// check here.
        /// </summary>
        List<IDevice> _discoveredSnoozes;
        public List<IDevice> DiscoveredSnoozes { 
            get => _discoveredSnoozes; 
            set => SetProperty(ref this._discoveredSnoozes, value); 
        }

        /// <summary>
        /// When restoring from settings fails, this holds a placeholder with Guid.Empty, password
        /// 0, version V0 and product Unknown, which ConnectToKnownDeviceAsync refuses.
        /// </summary>
        CoupledPrirozo _lastConnectedPrirozo;
        public CoupledPrirozo LastConnectedPrirozo {
            get => _lastConnectedPrirozo; 
            // The setter saves the record only when its password is non-zero. A zero-password
            // value, such as the empty placeholder, changes memory alone and leaves the saved JSON
            // as it was.
            set {
                if (value.Password != 0)
                {
                    SettingsModule.LastConnectedDevice = JsonConvert.SerializeObject(value);
                }
                this._lastConnectedPrirozo = value;
            }
        }

        /// <summary>
        /// Moves from Disconnected to Connecting at the start of a connect attempt, and to
        /// Connected only after the device accepts the password. The watchdog keeps polling while
        /// it reads Connecting.
        /// </summary>
        ConnectionState _connectionState;
        public ConnectionState ConnectionState {
            get => _connectionState;
            set => SetProperty(ref this._connectionState, value);
        }

        ScanningState _scanningState;
        public ScanningState ScanningState {
            get => _scanningState; 
            set => SetProperty(ref this._scanningState, value);
        }

        /// <summary>
        /// Each item pairs the command with its complete frame, command byte first; the workers
        /// write only the frame. ConcurrentQueue lets callers enqueue from any thread while a
        /// worker dequeues.
        /// </summary>
        ConcurrentQueue<Tuple<BluegigaCommand, byte[]>> writeCommandsQueue = new ConcurrentQueue<Tuple<BluegigaCommand, byte[]>>();
        ConcurrentQueue<Tuple<BluegigaCommand, byte[]>> writeOTAQueue = new ConcurrentQueue<Tuple<BluegigaCommand, byte[]>>();

        /// <summary>
        /// Only these ids are looked up. The service and characteristic handlers compare against
        /// them, and any characteristic not found stays null.
        /// </summary>
        private readonly Guid ControlServiceGuid = new Guid("729f0608-496a-47fe-a124-3a62aaa3fbc0");
        private readonly Guid CommandCharacteristicGuid = new Guid("90759319-1668-44da-9ef3-492d593bd1e5");
        private readonly Guid StatusCharacteristicGuid = new Guid("80c37f00-cc16-11e4-8830-0800200c9a66");
        private readonly Guid ResponseCharacteristicGuid = new Guid("f0499b1b-33ab-4df8-a6f2-2484a2ad1451");
        private readonly Guid OTACharacteristicGuid = new Guid("f0499b1b-33ab-4df8-a6f2-2484a2ad6461");

        /// <summary>
        /// Password of the unit being connected, set by both connect methods. It is sent as 8
        /// BitConverter bytes right after services load, sent again for every status frame lacking
        /// the accept flag, and stored in a newly coupled record.
        /// </summary>
        ulong connectedPrirozoPassword;

        /// <summary>
        /// The frames are allocated before UpdateStatusFrame runs on a zeroed 20-byte buffer.
        /// Product has not been assigned at that point, so what that call fills in depends on
        /// Product's default value. Persisted state is restored next, and the adapter events are
        /// hooked last.
        /// </summary>
        public BluetoothModule()
        {
            adapter = CrossBluetoothLE.Current.Adapter;
            adapter.ScanMode = ScanMode.LowLatency;

            this.DiscoveredSnoozes = new List<IDevice>();
            this.CoupledSnoozes = new List<CoupledPrirozo>();

            this.StatusFrame = new StatusFrameObject();
            this.TimerOffScheduleFrame = new ScheduleResponseFrameObject();
            this.TimerOnScheduleFrame = new ScheduleResponseFrameObject();
            this.TimerProOffScheduleFrame = new ScheduleProResponseFrameObject();
            this.TimerProOnScheduleFrame = new ScheduleProResponseFrameObject();
            this.FadeResponseFrame = new FadeResponseFrameObject();
            this.FadeProResponseFrame = new FadeProResponseFrameObject();
            this.CapSettingsResponseFrame = new CapSettingsResponseFrameObject();
            this.OTAPacketIndexResponseFrame = new OTAPacketIndexResponseFrameObject();
            this.OTAFailResponseFrame = new OTAFailResponseFrameObject();
            this.OtherSettingsResponseFrame = new OtherSettingsResponseFrameObject();
            this.TemperatureResponseFrame = new TemperatureResponseFrameObject();
            UpdateStatusFrame(new byte[20]);

            ConnectionState = ConnectionState.Disconnected;
            ScanningState = ScanningState.NotScanning;

            try
            {
                // If the saved JSON fails to parse, or nothing was saved, the empty placeholder is
                // used instead. A saved "null" leaves LastConnectedPrirozo null, and
                // ConnectToKnownDeviceAsync then returns false.
                CoupledPrirozo coupledPrirozo = JsonConvert.DeserializeObject<CoupledPrirozo>(SettingsModule.LastConnectedDevice);
                if (!(coupledPrirozo is null))
                {
                    LastConnectedPrirozo = coupledPrirozo;
                }
            }
            catch
            { 
                // Placeholder with password 0, so the setter does not save it and the previously
                // stored text stays in settings.
                LastConnectedPrirozo = new CoupledPrirozo(String.Empty, Guid.Empty, 0x00, FirmwareVersions.V0, Products.Unknown);
            }
            try
            {
                // Malformed JSON is swallowed by the empty catch below, which leaves
                // CoupledSnoozes empty instead of failing construction.
                var coupledSnoozes = JsonConvert.DeserializeObject<List<CoupledPrirozo>>(SettingsModule.CoupledDevices);
                if (!(coupledSnoozes is null))
                {
                    foreach (CoupledPrirozo coupledPrirozo in coupledSnoozes)
                    {
                        this.CoupledSnoozes.Add(coupledPrirozo);
                    }
                }
            }
            catch { }

            // The handlers below turn adapter events into this module's state changes and events.
            adapter.DeviceDiscovered                += Adapter_DeviceDiscovered;
            adapter.DeviceConnected                 += Adapter_DeviceConnected;
            adapter.DeviceDisconnected              += Adapter_DeviceDisconnected;
            adapter.DeviceConnectionLost            += Adapter_DeviceConnectionLost;
            adapter.ScanTimeoutElapsed              += Adapter_ScanTimeoutElapsed;
        }

        /// <summary>
        /// The returned task is not kept, and each call starts another loop draining the same
        /// queue. Commands queued before the first call wait until a loop runs.
        /// </summary>
        public void StartWriteCommandProcessor()
        {
            Task.Run(ProcessWriteCommandsQueueWorker);
        }

        /// <summary>
        /// Does nothing while a scan is already running or the app is closing.
        /// </summary>
        public async Task StartScanningAsync()
        {
            if (!adapter.IsScanning && !App.ClosingTime)
            {
                this.ScanningState = ScanningState.Scanning;
                DiscoveredSnoozes.Clear();
                // The device already connected is put back into the cleared list, so it is still
                // offered while scanning.
                var currentDevice = adapter.ConnectedDevices.FirstOrDefault();
                if (currentDevice != null) {
                    DiscoveredSnoozes.Add(currentDevice);
                }
                // Results arrive through Adapter_DeviceDiscovered while the scan runs.
                await adapter.StartScanningForDevicesAsync(null);
            }
        }

        public async Task StopScanningAsync()
        {
            // ScanningState drops to NotScanning before the check, so it changes even when the
            // adapter was not scanning.
            this.ScanningState = ScanningState.NotScanning;
            if (adapter.IsScanning)
            {
                await adapter.StopScanningForDevicesAsync();
            }
        }

        /// <summary>
        /// Unnamed advertisements are ignored. PrirozoDiscovered is raised before the device is
        /// added, so a subscriber that reads DiscoveredSnoozes inside its handler does not see the
        /// new device yet.
        /// </summary>
        private void Adapter_DeviceDiscovered(object sender, DeviceEventArgs e)
        {
            if (e.Device?.Name != null)
            {
                if (e.Device.Name.Contains(ORIGINAL_IDENTIFIER) || 
                    e.Device.Name.Contains(BUTTON_IDENTIFIER) || 
                    e.Device.Name.Contains(BREEZ_IDENTIFIER) || 
                    e.Device.Name.Contains(MOON_IDENTIFIER) || 
                    e.Device.Name.Contains(PRO_IDENTIFIER))
                {
                    this.PrirozoDiscovered?.Invoke(this, e);
                    DiscoveredSnoozes.Add(e.Device);
                }
            }
        }

        /// <summary>
        /// Shared by both connect methods and null between attempts; each attempt disposes and
        /// clears it in its finally block.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Cancels the connect attempt in progress. With no attempt in progress the field is null
        /// and the call does nothing.
        /// </summary>
        public void CancelationTokenRequested()
        {
            _cancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// Reconnects by id without scanning, so there is no advertisement to read; password,
        /// firmware and product come from the saved LastConnectedPrirozo. It returns false without
        /// touching ConnectionState when the app is closing, connecting is disabled, or the record
        /// is missing or a V0/Unknown placeholder. True means only that the adapter connected; the
        /// state stays Connecting until the password is accepted.
        /// </summary>
        public async Task<bool> ConnectToKnownDeviceAsync()
        {
            if (App.ClosingTime || !App.TryConnecting || LastConnectedPrirozo is null)
            {
                return false;
            }

            if (LastConnectedPrirozo.Version == FirmwareVersions.V0 || LastConnectedPrirozo.Product == Products.Unknown) {
                return false;
            }
            _cancellationTokenSource = new CancellationTokenSource();
            this.ConnectionState = ConnectionState.Connecting;
            this.connectedPrirozoPassword = LastConnectedPrirozo.Password;
            this.FirmwareVersion = LastConnectedPrirozo.Version;
            this.Product = LastConnectedPrirozo.Product;
            
            IDevice knownDevice;
            try 
            {
                // The attempt is cancelled after 5000 ms. Any exception, including one caused by
                // that cancellation, lands in the catch below, which returns false with
                // ConnectionState Disconnected.
                _cancellationTokenSource.CancelAfter(5000);
                knownDevice = await adapter.ConnectToKnownDeviceAsync(LastConnectedPrirozo.Id, new ConnectParameters(false, false), _cancellationTokenSource.Token);
            } 
            catch
            {
                this.ConnectionState = ConnectionState.Disconnected;
                return false;
            }
            finally
            {
                // Disposed and cleared on both outcomes, so CancelationTokenRequested does nothing
                // once the attempt has ended.
                _cancellationTokenSource.Dispose();
                _cancellationTokenSource = null;
            }
            
            // Asks for ConnectionInterval.High on the device only after a successful connect.
            knownDevice.UpdateConnectionInterval(ConnectionInterval.High);
            return true;
        }

        /// <summary>
        /// Connects a device seen in a scan, deriving nightlight, firmware and product from its
        /// advertisement before the adapter call. A null device, a closing app or disabled
        /// connecting returns false with ConnectionState unchanged. Only DeviceConnectionException
        /// becomes false; other exceptions pass through the finally block to the caller, and
        /// RetryConnectToDevice catches them. No timeout is set here; only
        /// CancelationTokenRequested cancels this attempt.
        /// </summary>
        public async Task<bool> ConnectToDeviceAsync(IDevice device, ulong password)
        {
            if (device == null || App.ClosingTime || !App.TryConnecting)
            {
                return false;
            }
            // Scanning is stopped first, which also sets ScanningState to NotScanning.
            await StopScanningAsync();
            this.ConnectionState = ConnectionState.Connecting;
            var advertisementData = device?.AdvertisementRecords?.FirstOrDefault(s => s.Type == AdvertisementRecordType.ManufacturerSpecificData);
            // Without manufacturer data of at least three bytes, nightlight and firmware cannot be
            // derived, so the connect is refused and ConnectionState goes back to Disconnected.
            if (advertisementData?.Data == null || advertisementData.Data.Length <= PrirozoAdvertisingDataFlagsByte)
            {
                this.ConnectionState = ConnectionState.Disconnected;
                return false;
            }
            _cancellationTokenSource = new CancellationTokenSource();
            var prirozoByte = advertisementData.Data[PrirozoAdvertisingDataFlagsByte];

            this.ConnectedPrirozoHasNightLight = (prirozoByte & PrirozoAdvertisingDataNightLightBit) == PrirozoAdvertisingDataNightLightBit;

            // All six upper bits form the version, and 1 is added. Flags byte 0x1A gives 0x1A >> 2
            // = 6 and FirmwareVersion (FirmwareVersions)7, while 0x1A & 2 = 2 above marks a night
            // light.
            var versionByte = prirozoByte >> 2;
            this.FirmwareVersion = (FirmwareVersions)(1 + versionByte);
            this.connectedPrirozoPassword = password;
            // Name checks take precedence over firmware. A name containing one of these
            // identifiers fixes the product, and only other names fall back to the version test
            // below.
            if (device.Name.Contains(BREEZ_IDENTIFIER)) 
            {
                this.Product = Products.Breez;
            }
            else if (device.Name.Contains(BUTTON_IDENTIFIER))
            {
                this.Product = Products.Button;
            }
            else if (device.Name.Contains(MOON_IDENTIFIER))
            {
                this.Product = Products.Moon;
            }
            else if (device.Name.Contains(PRO_IDENTIFIER))
            {
                this.Product = Products.Pro;
            }
            else
            {
                if (this.FirmwareVersion == FirmwareVersions.V6) //Prirozo Pro's firmware version is 6
                {
                    this.Product = Products.Pro;
                } else
                {
                    this.Product = Products.Original;
                }
                
            }
            
            try
            {
                // Completes when the adapter connects; service setup and the password exchange
                // follow in Adapter_DeviceConnected.
                await adapter.ConnectToDeviceAsync(device, new ConnectParameters(false, false), _cancellationTokenSource.Token);
            } 
            catch (DeviceConnectionException)
            { 
                this.ConnectionState = ConnectionState.Disconnected;
                return false;
            }
            finally
            {
                // Runs whether or not the connect succeeded, before the token source is disposed.
                device.UpdateConnectionInterval(ConnectionInterval.High);
                _cancellationTokenSource.Dispose();
                _cancellationTokenSource = null;
            }

            return true;
        }

        /// <summary>
        /// Calls ConnectToDeviceAsync up to five times, waiting 500 ms before every attempt
        /// including the first, and counts any exception as a failed attempt. It stops early on
        /// success, when the app starts closing, or when App.TryConnecting turns false. Example:
        /// success on the third try costs three 500 ms waits plus three connect times; five
        /// failures return false.
        /// </summary>
        public async Task<bool> RetryConnectToDevice(IDevice device, ulong password)
        {
            bool connected = false;
            int Attempts = 0;
            int MaxAttempts = 5;

            while (!connected && (Attempts < MaxAttempts) && !App.ClosingTime && App.TryConnecting)
            {
                await Task.Delay(500);
                try
                {
                    connected = await ConnectToDeviceAsync(device, password);
                }
                catch {
                    connected = false;
                }
                Attempts++;
            }

            return connected;
        }

        /// <summary>
        /// An async void adapter callback, so callers cannot await it and its errors are handled
        /// inside. While the app is closing, a new connection is torn down at once. Otherwise the
        /// device is recorded, services are loaded, and the password and an UpdateStatus request
        /// are queued in that order. The queue sends them first in, first out, so the password
        /// reaches the device first.
        /// </summary>
        private async void Adapter_DeviceConnected(object sender, DeviceEventArgs e)
        {
            if(App.ClosingTime)
            {
                await DisconnectDevicesAsync();
                return;
            }
            try
            {
                if (e.Device != null)
                {
                    CurrentlyConnectedPrirozo = e.Device;
                    // Has to finish before the writes below, because WriteCommandCharacteristic
                    // discards commands until this sets CommandCharacteristic.
                    await LoadServicesAsync(CurrentlyConnectedPrirozo);
                    WriteCommandCharacteristic(BluegigaCommand.Password, BitConverter.GetBytes(connectedPrirozoPassword));
                    WriteCommandCharacteristic(BluegigaCommand.UpdateStatus);

                    // Started without awaiting, so this handler returns while the watchdog keeps
                    // polling.
                    Task.Run(ConnectionWatchdog);
                }
            }
            catch
            {
                // Any failure in the setup above leads to a full disconnect and up to five
                // reconnect attempts. That happens unless the device is null, the app is closing,
                // or connecting is disabled.
                if ((e.Device != null) && !App.ClosingTime && App.TryConnecting)
                {
                    RepairConnection(e.Device, connectedPrirozoPassword).Await(JalviFen.Core.Extensions.MyTaskExtensions.HandleError);
                }
            }
        }

        /// <summary>
        /// Disconnects every device first, so the retry starts with nothing connected, then reuses
        /// the retry loop with the same password.
        /// </summary>
        private async Task RepairConnection(IDevice device, ulong password)
        {
            await DisconnectDevicesAsync();
            await RetryConnectToDevice(device, password);
        }

        /// <summary>
        /// Waits 2 s, then queues UpdateStatus every 2 s for as long as the state reads Connecting.
        /// A status frame that arrives without the accept flag makes
        /// StatusCharacteristic_ValueUpdate queue the password again. The loop therefore keeps the
        /// handshake going until the state becomes Connected or Disconnected.
        /// </summary>
        private async Task ConnectionWatchdog()
        {
            await Task.Delay(2000);
            while (ConnectionState == ConnectionState.Connecting)
            {
                WriteCommandCharacteristic(BluegigaCommand.UpdateStatus);
                await Task.Delay(2000);
            }
        }

        /// <summary>
        /// ConnectionState becomes Disconnected before any device is released, which also ends a
        /// running watchdog. ToList takes a fixed snapshot for the loop. An exception from one
        /// disconnect ends the loop and is swallowed, so the devices after it in the snapshot are
        /// not disconnected.
        /// </summary>
        public async Task DisconnectDevicesAsync()
        {
            this.ConnectionState = ConnectionState.Disconnected;
            if (adapter == null || adapter.ConnectedDevices == null)
            {
                return;
            }

            var devices = adapter.ConnectedDevices.ToList();

            try
            {
                foreach (IDevice device in devices)
                {
                    await adapter.DisconnectDeviceAsync(device);
                }
            } catch { }
        }

        /// <summary>
        /// Payload of 6 bytes: timeRemaining as 4 BitConverter bytes, then hours and minutes. Each
        /// of the last two is cast to byte, keeping only its low 8 bits, so 300 becomes 44. With
        /// the command byte the frame is 7 bytes.
        /// </summary>
        public void WriteTimerCommand(uint timeRemaining, int hours, int minutes)
        {
            var writeData = new byte[6];
            Buffer.BlockCopy(BitConverter.GetBytes(timeRemaining), 0, writeData, 0, 4);
            writeData[4] = (byte)hours;
            writeData[5] = (byte)minutes;
            WriteCommandCharacteristic(BluegigaCommand.Timer, writeData);
        }

        /// <summary>
        /// Packs up to eight flags, the first into bit 0. Extra items are ignored and missing ones
        /// stay 0. Example: true, false, true gives 0b101 = 5.
        /// </summary>
        private byte ConvertBoolsToByte(IEnumerable<bool> input)
        {
            bool[] array = input.Take(8).ToArray();
            byte result = 0;
            foreach (int i in Enumerable.Range(0, array.Length))
            {
                result |= (byte)((array[i] ? 1 : 0) << i);
            }
            return result;
        }

        /// <summary>
        /// Needs exactly seven nights, otherwise nothing is sent. Entry i supplies bit i of each
        /// enable mask and slot i of each offset list. Each start and stop time is anchored on the
        /// Sunday below before MinutesSinceSunday converts it, and the on timers are queued before
        /// the off timers.
        /// </summary>
        public void WriteSchedule(IEnumerable<Night> week)
        {
            if (week.Count() != 7)
            {
                return;
            }
            DateTime today = DateTime.Today;
            // Gets Sunday of this week
            DateTime sunday = today.AddDays(-(int)DateTime.Today.DayOfWeek);

            var startOffsets = week.Select(weekNight => (sunday + weekNight.Start.Time).MinutesSinceSunday()).ToList();
            var stopOffsets = week.Select(weekNight => (sunday + weekNight.Stop.Time).MinutesSinceSunday()).ToList();

            WriteOnOffTimersCommand(BluegigaCommand.SetOnTimers, ConvertBoolsToByte(week.Select(day => day.Start.Enabled)), startOffsets);
            WriteOnOffTimersCommand(BluegigaCommand.SetOffTimers, ConvertBoolsToByte(week.Select(day => day.Stop.Enabled)), stopOffsets);
        }

        /// <summary>
        /// Builds 15 bytes: [0] the enable mask, then seven 2-byte offsets starting at 1, 3, ...,
        /// 13, so day 3 lands in bytes 7–8. sundayOffsets needs at least seven entries. For V5 the
        /// block moves to bytes 1–15 of a 17-byte buffer with zeros at 0 and 16, and the queued
        /// frame is 18 bytes instead of 16.
        /// </summary>
        private void WriteOnOffTimersCommand(BluegigaCommand command, byte enableMask, List<ushort> sundayOffsets)
        {            
            byte[] output = new byte[15];
            output[0] = enableMask;
            foreach (int i in Enumerable.Range(0, 7))
            {
                Buffer.BlockCopy(BitConverter.GetBytes(sundayOffsets[i]), 0, output, 1 + 2 * i, 2);
            }
            if (FirmwareVersion == FirmwareVersions.V5)
            {
                byte[] fixedSizeOutput = new byte[17];
                fixedSizeOutput[0] = 0;
                Buffer.BlockCopy(output, 0, fixedSizeOutput, 1, 15);
                fixedSizeOutput[16] = 0;
                output = fixedSizeOutput;
            }

            WriteCommandCharacteristic(command, output);
        }

        /// <summary>
        /// Reuses the SetOnTimers and SetOffTimers codes with the longer Pro layout. The on frame
        /// carries volume, temperature threshold and fan speed; the off frame carries wake-up
        /// minutes, threshold and fan speed. The on frame is queued first.
        /// </summary>
        public void WriteProSchedule(int TimerNumber, List<bool> ProStartMask, List<bool> ProStopMask, List<ushort> ProStartTimers, List<ushort> ProStopTimers, int OnVolume, int OnTempThreshold, int OnFanSpeed, int OffWakeupMinutes, int OffTempThreshold, int OffFanSpeed)
        {
            var startProMask = ConvertBoolsToByte(ProStartMask);
            var stopProMask = ConvertBoolsToByte(ProStopMask);
            WriteProOnOffTimersCommand(BluegigaCommand.SetOnTimers, TimerNumber, startProMask, ProStartTimers, OnVolume, OnTempThreshold, OnFanSpeed);
            WriteProOnOffTimersCommand(BluegigaCommand.SetOffTimers, TimerNumber, stopProMask, ProStopTimers, OffWakeupMinutes, OffTempThreshold, OffFanSpeed);
        }

        /// <summary>
        /// Payload of 19 bytes: [0] timer number, [1] mask, [2..15] seven 2-byte offsets, [16]
        /// Setting1, then [17] Setting2 and [18] Setting3 for Breez only, zero otherwise. Once the
        /// command byte is prepended, these positions equal the Pro schedule reply layout. Each int
        /// is cast to byte, keeping its low 8 bits.
        /// </summary>
        private void WriteProOnOffTimersCommand(BluegigaCommand command, int TimerNumber, byte enableMask, List<ushort> sundayOffsets, int Setting1, int Setting2, int Setting3)
        {
            byte[] output = new byte[19];
            output[0] = (byte)TimerNumber;
            output[1] = enableMask;
            output[16] = (byte)Setting1;
            if (Product == Products.Breez)
            {
                output[17] = (byte)Setting2;
                output[18] = (byte)Setting3;
            }
            foreach (int i in Enumerable.Range(0, 7))
            {
                Buffer.BlockCopy(BitConverter.GetBytes(sundayOffsets[i]), 0, output, 2+2*i, 2);
            }

            WriteCommandCharacteristic(command, output);
        }

        public void WriteFadeOnCommand(bool enable, uint fadeTime)
        {
            WriteFadeOnOffCommand(BluegigaCommand.SetFadeOnTime, enable, fadeTime);
        }

        public void WriteFadeOffCommand(bool enable, uint fadeTime)
        {
            WriteFadeOnOffCommand(BluegigaCommand.SetFadeOffTime, enable, fadeTime);
        }

        /// <summary>
        /// Payload of 5 bytes: the enable flag as 0 or 1, then fadeTime as 4 BitConverter bytes. On
        /// and off use this same layout with different command codes.
        /// </summary>
        private void WriteFadeOnOffCommand(BluegigaCommand command, bool enable, uint fadeTime)
        {
            var writeData = new byte[5];
            writeData[0] = Convert.ToByte(enable);
            Buffer.BlockCopy(BitConverter.GetBytes(fadeTime), 0, writeData, 1, 4);
            WriteCommandCharacteristic(command, writeData);
        }

        public void WriteFadeProCommand(bool enabled, uint fadeOnSlope, uint fadeOnConstant, uint fadeOffSlope, uint fadeOffConstant)
        {
            WriteFadeProOnOffCommand(BluegigaCommand.SetProFade, enabled, fadeOnSlope, fadeOnConstant, fadeOffSlope, fadeOffConstant);
        }

        /// <summary>
        /// Payload of four 4-byte values at offsets 0, 4, 8 and 12: on slope, on constant, off
        /// slope, off constant. The frame has no enable byte, so a disabled fade is expressed only
        /// as all-zero values, whatever arguments were passed.
        /// </summary>
        private void WriteFadeProOnOffCommand(BluegigaCommand command, bool enabled, uint fadeOnSlope, uint fadeOnConstant, uint fadeOffSlope, uint fadeOffConstant)
        {
            byte[] writeData = new byte[16];
            if (enabled)
            {
                byte[] FadeOnSlope = BitConverter.GetBytes(fadeOnSlope);
                byte[] FadeOnConstant = BitConverter.GetBytes(fadeOnConstant);
                byte[] FadeOffSlope = BitConverter.GetBytes(fadeOffSlope);
                byte[] FadeOffConstant = BitConverter.GetBytes(fadeOffConstant);
                Buffer.BlockCopy(FadeOnSlope, 0, writeData, 0, 4);
                Buffer.BlockCopy(FadeOnConstant, 0, writeData, 4, 4);
                Buffer.BlockCopy(FadeOffSlope, 0, writeData, 8, 4);
                Buffer.BlockCopy(FadeOffConstant, 0, writeData, 12, 4);
            }
            else //Send a command with 0 if disabled
            {
                Buffer.BlockCopy(BitConverter.GetBytes(0), 0, writeData, 0, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(0), 0, writeData, 4, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(0), 0, writeData, 8, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(0), 0, writeData, 12, 4);
            }
            WriteCommandCharacteristic(command, writeData);
        }

        /// <summary>
        /// Uses local time from DateTime.Now and sends the BitConverter bytes of the
        /// SecondsSinceSunday result as the payload.
        /// </summary>
        public void WriteSyncTimeCommand()
        {
            var secondsSinceSunday = BitConverter.GetBytes(DateTime.Now.SecondsSinceSunday());
            WriteCommandCharacteristic(BluegigaCommand.SyncTime, secondsSinceSunday);
        }

        /// <summary>
        /// Payload of 3 bytes: enable as 0 or 1, then the two level bytes unchanged.
        /// </summary>
        public void WriteNightlightCommand(bool nightlightEnabled, byte nightlightLevel1, byte nightlightLevel2)
        {
            var writeData = new byte[3];
            writeData[0] = Convert.ToByte(nightlightEnabled);
            writeData[1] = nightlightLevel1;
            writeData[2] = nightlightLevel2;
            WriteCommandCharacteristic(BluegigaCommand.Nightlight, writeData);
        }

        /// <summary>
        /// With enable set and a zone string of at least 22 characters, three commands are queued
        /// in order: the Unix time as 8 bytes, characters 0–17 of the zone, then characters 18–21.
        /// Characters past 22 are not sent, so a 30-character zone sends 18 and 4 and drops 8.
        /// Otherwise only SetRealTime is sent, with a 10-byte zero payload.
        /// </summary>
        public void WriteAutoTime(bool enable) 
        {
            var posixTimeZone = ToPosixTimeZone.Convert(TimeZoneInfo.Local);
            // Subtracts the epoch from the current UTC time; the cast to ulong drops the
            // fractional seconds.
            var unixTimeStampInt = (ulong)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            if ((posixTimeZone.Length >= 22) && enable)
            {
                // ASCII encoding turns any non-ASCII character into '?'.
                var timezonestring = Encoding.ASCII.GetBytes(posixTimeZone.Substring(0, 18));
                var timezone2string = Encoding.ASCII.GetBytes(posixTimeZone.Substring(18, 4));
                var setTimeUnix = BitConverter.GetBytes(unixTimeStampInt);

                WriteCommandCharacteristic(BluegigaCommand.SetRealTime, setTimeUnix);
                WriteCommandCharacteristic(BluegigaCommand.SetTimeZone, timezonestring);
                WriteCommandCharacteristic(BluegigaCommand.SetTimeZone2, timezone2string);
            }
            else {
                var output = new byte[10];
                WriteCommandCharacteristic(BluegigaCommand.SetRealTime, output);
            }       
        }

        public void WriteSmartPlugCommand(bool enable)
        {
            var writeData = new byte[1];
            writeData[0] = Convert.ToByte(enable);
            WriteCommandCharacteristic(BluegigaCommand.SetSmartPlugMode, writeData);
        }

        /// <summary>
        /// OTA control bytes bypass the queue and go straight to the OTA characteristic; as async
        /// void this gives the caller no task to await.
        /// </summary>
        public async void OTAPacketIndexRequest() 
        {
            var writeData = new byte[] { 0x03 };
            await this.OTACharacteristic.WriteAsync(writeData);
        }

        /// <summary>
        /// After the begin byte, the characteristic is switched to write-without-response for the
        /// data packets that follow. A failure to switch is ignored, and later writes keep the
        /// previous write type.
        /// </summary>
        public async void WriteOTABegin()
        {
            var writeData = new byte[] { 0x01 };
            await this.OTACharacteristic.WriteAsync(writeData);
            try
            {
                OTACharacteristic.WriteType = CharacteristicWriteType.WithoutResponse;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Frame after queuing: [0] the BottomLed command byte, [1..2] the low two BitConverter
        /// bytes of packetIndex, then the chunk. Example: packetIndex 300 (0x012C) gives 0x2C, 0x01
        /// on a little-endian platform, and indexes above 65535 lose their upper bits.
        /// </summary>
        public void WriteOTAData(int packetIndex, byte[] dataChunk, int totalNumPackets)
        {
            var packetIndexBytes = BitConverter.GetBytes(packetIndex);
            var buffer = new byte[dataChunk.Length + 2];
            Buffer.BlockCopy(packetIndexBytes, 0, buffer, 0, 2);
            Buffer.BlockCopy(dataChunk, 0, buffer, 2, dataChunk.Length);
            WriteOTACharacteristic(BluegigaCommand.BottomLed, buffer);
        }

        /// <summary>
        /// Written directly instead of queued, so it does not wait behind chunks still in
        /// writeOTAQueue.
        /// </summary>
        public async void WriteOTAFinish()
        {
            var writeData = new byte[] { 0x02 };
            await this.OTACharacteristic.WriteAsync(writeData);
        }

        public void WriteOTACharacteristic(BluegigaCommand command)
        {
            WriteOTACharacteristic(command, new byte[0]);
        }

        /// <summary>
        /// Same framing as WriteCommandCharacteristic, but into writeOTAQueue. When
        /// OTACharacteristic is null the data is dropped silently, and a null payload is treated as
        /// empty, giving a 1-byte frame.
        /// </summary>
        public void WriteOTACharacteristic(BluegigaCommand command, byte[] dataBytes)
        {
            if (this.OTACharacteristic != null)
            {
                if (dataBytes == null)
                {
                    dataBytes = new byte[0];
                }
                var buffer = new byte[dataBytes.Length + 1];
                buffer[0] = (byte)command;
                if (dataBytes.Length > 0)
                {
                    Buffer.BlockCopy(dataBytes, 0, buffer, 1, dataBytes.Length);
                }
                writeOTAQueue.Enqueue(new Tuple<BluegigaCommand, byte[]>(command, buffer));
            }
        }
        /// <summary>
        /// Sends at most one queued OTA frame per pass, pausing 10 ms between passes, while
        /// App.IsOTAUpdating is true; App.OTACount counts writes that reported success. A
        /// CharacteristicReadException skips that frame without requeuing it, and other exceptions
        /// end the loop. Frames still queued when the flag clears stay in writeOTAQueue.
        /// </summary>
        public async Task ProcessOTAUpdateWorker()
        {
            while (App.IsOTAUpdating)
            {
                if (!writeOTAQueue.IsEmpty && writeOTAQueue.TryDequeue(out var pair))
                {
                    try
                    {
                        if (await OTACharacteristic.WriteAsync(pair.Item2))
                        {
                            App.OTACount++;
                        }
                    }
                    catch (CharacteristicReadException)
                    {
                    }
                }
                await Task.Delay(10);
            }
        }

        /// <summary>
        /// Convert.ToByte throws OverflowException for a volume or tone above 255, so both must
        /// stay within 0–255. The caller chooses the command code.
        /// </summary>
        public void WriteMoonSoundCommand(BluegigaCommand command, bool enable, uint volume, uint tone)
        {
            byte[] dataBytes = new byte[3];
            dataBytes[0] = Convert.ToByte(enable);
            dataBytes[1] = Convert.ToByte(volume);
            dataBytes[2] = Convert.ToByte(tone);
            WriteCommandCharacteristic(command, dataBytes);
        }

        /// <summary>
        /// Convenience overloads: no payload gives a 1-byte frame, and a single byte gives a 2-byte
        /// frame.
        /// </summary>
        public void WriteCommandCharacteristic(BluegigaCommand command)
        {
            WriteCommandCharacteristic(command, new byte[0]);
        }

        public void WriteCommandCharacteristic(BluegigaCommand command, byte dataByte)
        {
            WriteCommandCharacteristic(command, new byte[] { dataByte });
        }

        /// <summary>
        /// Frames the command as its byte value followed by the payload and queues it for the write
        /// worker to send later. When CommandCharacteristic is null, before services load or after
        /// a disconnect, the command is dropped. Example: Nightlight with payload 1, 50, 60 queues
        /// (byte)Nightlight, 1, 50, 60.
        /// </summary>
        public void WriteCommandCharacteristic(BluegigaCommand command, byte[] dataBytes)
        {
            if (this.CommandCharacteristic != null)
            {
                if(dataBytes == null) { dataBytes = new byte[0]; }
                var buffer = new byte[dataBytes.Length + 1];
                buffer[0] = (byte)command;
                if (dataBytes.Length > 0)
                {
                    Buffer.BlockCopy(dataBytes, 0, buffer, 1, dataBytes.Length);
                }
                writeCommandsQueue.Enqueue(new Tuple<BluegigaCommand, byte[]>(command, buffer));
            }
        }

        /// <summary>
        /// Sends one queued frame per 50 ms pass and awaits each write, so frames go out in order
        /// at no more than about twenty per second. While CommandCharacteristic is null nothing is
        /// dequeued, so frames queued before a disconnect wait until a new connection sets it. A
        /// CharacteristicReadException drops that frame, other exceptions end the loop, and the
        /// loop stops once App.ClosingTime turns true.
        /// </summary>
        private async Task ProcessWriteCommandsQueueWorker()
        {
            while (!App.ClosingTime)
            {
                if (CommandCharacteristic != null && !writeCommandsQueue.IsEmpty && writeCommandsQueue.TryDequeue(out var pair))
                {
                    try
                    {
                        await CommandCharacteristic.WriteAsync(pair.Item2);
                    }
                    catch (CharacteristicReadException)
                    {
                    }
                }
                await Task.Delay(50);
            }
        }

        /// <summary>
        /// Reads the device's services and passes them on. An exception here reaches
        /// Adapter_DeviceConnected, which starts a repair.
        /// </summary>
        private async Task LoadServicesAsync(IDevice device)
        {
            var discoveredServices = await device.GetServicesAsync();
            await HandleDiscoveredServicesAsync(discoveredServices);
        }

        /// <summary>
        /// Only the service whose id is ControlServiceGuid is used. If it is absent, the
        /// characteristic fields keep their current values, which are null after a disconnect.
        /// </summary>
        private async Task HandleDiscoveredServicesAsync(IEnumerable<IService> discoveredServices)
        {
            foreach (var discoveredService in discoveredServices)
            {
                if (discoveredService.Id == ControlServiceGuid)
                {
                    ControlService = discoveredService;
                    var allCharacteristics = await ControlService.GetCharacteristicsAsync();
                    await HandleControlCharacteristicsAsync(allCharacteristics);
                }
            }
        }

        /// <summary>
        /// Notifications are subscribed before CommandCharacteristic is assigned. Commands can only
        /// be queued once CommandCharacteristic exists, so these handlers are attached before the
        /// password can be sent and its reply cannot arrive unheard. A missing status or response
        /// characteristic is skipped without error.
        /// </summary>
        private async Task HandleControlCharacteristicsAsync(IEnumerable<ICharacteristic> discoveredCharacteristics)
        {
            var characteristics = discoveredCharacteristics.ToList();
            this.StatusCharacteristic = characteristics.FirstOrDefault(c => c.Id == StatusCharacteristicGuid);
            if (this.StatusCharacteristic != null)
            {
                // Subscribed on every connect; the disconnect and connection-lost handlers
                // unsubscribe it.
                this.StatusCharacteristic.ValueUpdated += StatusCharacteristic_ValueUpdate;
                await this.StatusCharacteristic.StartUpdatesAsync();
            }
            this.ResponseCharacteristic = characteristics.FirstOrDefault(c => c.Id == ResponseCharacteristicGuid);
            if (this.ResponseCharacteristic != null)
            {
                this.ResponseCharacteristic.ValueUpdated += ResponseCharacteristic_ValueUpdate;
                await this.ResponseCharacteristic.StartUpdatesAsync();
            }

            this.CommandCharacteristic = characteristics.FirstOrDefault(c => c.Id == CommandCharacteristicGuid);
            this.OTACharacteristic = characteristics.FirstOrDefault(c => c.Id == OTACharacteristicGuid);
        }

        /// <summary>
        /// Frames shorter than 12 bytes are ignored, and byte 10 bit 0 is the password accept flag.
        /// While Connecting, a frame without the flag only queues the password again. The first
        /// frame with the flag couples the unit if it is new, records it as the last unit, replaces
        /// a V0 version, applies the frame, raises PrirozoConnected and sets Connected. In any
        /// other state the frame is decoded and PrirozoStatusUpdated is raised.
        /// </summary>
        private void StatusCharacteristic_ValueUpdate(object sender, CharacteristicUpdatedEventArgs e)
        {
            if ((e?.Characteristic?.Value?.Count() ?? 0) < 12) // Check for incomplete status frame
            {
                return;
            }
            byte? passwordAccept = e?.Characteristic?.Value?.ElementAt(10);
            if (ConnectionState == ConnectionState.Connecting)
            {
                if ((passwordAccept & 0x01) == 0) // Check for password accept flag
                {
                    WriteCommandCharacteristic(BluegigaCommand.Password, BitConverter.GetBytes(connectedPrirozoPassword));
                    return;
                }
                if (this.CoupledSnoozes.All(d => d.Id != this.CurrentlyConnectedPrirozo.Id))
                {
                    // The default name uses the last four characters of the id's 36-character
                    // string, uppercased, so an id ending in ab12 gives PRIROZO-AB12.
                    string prirozoName = "PRIROZO-" + this.CurrentlyConnectedPrirozo.Id.ToString().Substring(32).ToUpper();
                    this.CoupledSnoozes.Add(new CoupledPrirozo(prirozoName, this.CurrentlyConnectedPrirozo.Id, this.connectedPrirozoPassword, this.FirmwareVersion, this.Product));
                    SettingsModule.CoupledDevices = JsonConvert.SerializeObject(CoupledSnoozes);
                }
                // Assigning through the setter saves the record unless its password is 0.
                this.LastConnectedPrirozo = this.CoupledSnoozes.First(s => s.Id == this.CurrentlyConnectedPrirozo.Id);

                if (this.LastConnectedPrirozo.Version == FirmwareVersions.V0)
                {
                    // Replaces a stored V0 with the version set for this connect;
                    // UpdateFirmwareVersionCoupledPrirozo ignores V0 as the new value.
                    UpdateFirmwareVersionCoupledPrirozo(this.LastConnectedPrirozo.Id, this.FirmwareVersion);
                }
                // The accepting frame is also applied as the first status update. ConnectionState
                // changes to Connected only afterwards, so PrirozoConnected subscribers already
                // see a filled StatusFrame while the state still reads Connecting.
                UpdateStatusFrame(e.Characteristic.Value); // Treat password accept as first status frame update
                PrirozoConnected?.Invoke(sender, e);
                this.ConnectionState = ConnectionState.Connected;
            }
            else
            {
                UpdateStatusFrame(e.Characteristic.Value);
                this.PrirozoStatusUpdated?.Invoke(sender, new PrirozoStatusUpdatedEventArgs(this.StatusFrame));
            }
        }

        /// <summary>
        /// Byte 0 is the reply code. Each case first checks the length its layout needs and ignores
        /// shorter replies, so a truncated reply changes no state and raises no event. Codes
        /// without a case are ignored.
        /// </summary>
        private void ResponseCharacteristic_ValueUpdate(object sender, CharacteristicUpdatedEventArgs e)
        {
            if ((e?.Characteristic?.Value?.Length ?? 0) == 0)
            {
                return;
            }
            switch (e.Characteristic.Value[0])
            {
            case (byte)BluegigaResponseCommand.SendOnSchedule:
            case (byte)BluegigaResponseCommand.SendOffSchedule:
                // V4 and earlier use the short layout: [1] enable mask and [2..15] seven 2-byte
                // offsets, 16 bytes in all. Any version above V4 is read with the Pro layout
                // below.
                if (this.FirmwareVersion <= FirmwareVersions.V4) {
                    if (e.Characteristic.Value.Length < 16) break;
                    ScheduleResponseFrameObject scheduleResponseFrame = new ScheduleResponseFrameObject
                    {
                        Command = (BluegigaResponseCommand)e.Characteristic.Value[0],
                        TimerEnableMask = e.Characteristic.Value[1],
                        Timers = new ushort[]
                                    {
                        BitConverter.ToUInt16(e.Characteristic.Value, 2),
                        BitConverter.ToUInt16(e.Characteristic.Value, 4),
                        BitConverter.ToUInt16(e.Characteristic.Value, 6),
                        BitConverter.ToUInt16(e.Characteristic.Value, 8),
                        BitConverter.ToUInt16(e.Characteristic.Value, 10),
                        BitConverter.ToUInt16(e.Characteristic.Value, 12),
                        BitConverter.ToUInt16(e.Characteristic.Value, 14),
                                    }
                    };
                    // The reply code picks which stored frame and which event are updated.
                    if (scheduleResponseFrame.Command == BluegigaResponseCommand.SendOffSchedule)
                    {
                        this.TimerOffScheduleFrame = scheduleResponseFrame;
                        this.PrirozoTimerOffScheduleUpdate?.Invoke(sender, this.TimerOffScheduleFrame);
                    }
                    else
                    {
                        this.TimerOnScheduleFrame = scheduleResponseFrame;
                        this.PrirozoTimerOnScheduleUpdate?.Invoke(sender, this.TimerOnScheduleFrame);
                    }
                } else {
                    //Prirozo Pro
                    if (e.Characteristic.Value.Length < 20) break;
                    // Pro layout of 20 bytes: [1] timer number, [2] mask, [3..16] offsets, then
                    // [17] timer settings, [18] temperature threshold and [19] fan speed. These
                    // are the same positions as the framed command built by
                    // WriteProOnOffTimersCommand.
                    ScheduleProResponseFrameObject ProScheduleResponseFrame = new ScheduleProResponseFrameObject
                    {
                        Command = (BluegigaResponseCommand)e.Characteristic.Value[0],
                        TimerNumber = e.Characteristic.Value[1],
                        TimerEnableMask = e.Characteristic.Value[2],
                        Timers = new ushort[]
                                    {
                            BitConverter.ToUInt16(e.Characteristic.Value, 3),
                            BitConverter.ToUInt16(e.Characteristic.Value, 5),
                            BitConverter.ToUInt16(e.Characteristic.Value, 7),
                            BitConverter.ToUInt16(e.Characteristic.Value, 9),
                            BitConverter.ToUInt16(e.Characteristic.Value, 11),
                            BitConverter.ToUInt16(e.Characteristic.Value, 13),
                            BitConverter.ToUInt16(e.Characteristic.Value, 15),
                                    },
                        TimerSettings = e.Characteristic.Value[17],
                        TempThreshold = e.Characteristic.Value[18],
                        FanSpeed = e.Characteristic.Value[19],
                    };
                    if (ProScheduleResponseFrame.Command == BluegigaResponseCommand.SendOffSchedule)
                    {
                        this.TimerProOffScheduleFrame = ProScheduleResponseFrame;
                        this.PrirozoTimerProOffScheduleUpdate?.Invoke(sender, this.TimerProOffScheduleFrame);
                    }
                    else
                    {
                        this.TimerProOnScheduleFrame = ProScheduleResponseFrame;
                        this.PrirozoTimerProOnScheduleUpdate?.Invoke(sender, this.TimerProOnScheduleFrame);
                    }
                }
                break;

            case (byte)BluegigaResponseCommand.SendFadeSettings:
                // Short fade layout of 11 bytes: [1] on flag, [2..5] on time, [6] off flag,
                // [7..10] off time. Any non-zero flag byte reads as true.
                if (this.FirmwareVersion <= FirmwareVersions.V4) {
                    if (e.Characteristic.Value.Length < 11) break;
                    this.FadeResponseFrame = new FadeResponseFrameObject
                    {
                        FadeOnEnabled = BitConverter.ToBoolean(e.Characteristic.Value, 1),
                        FadeOnTime = BitConverter.ToUInt32(e.Characteristic.Value, 2),
                        FadeOffEnabled = BitConverter.ToBoolean(e.Characteristic.Value, 6),
                        FadeOffTime = BitConverter.ToUInt32(e.Characteristic.Value, 7),
                    };
                    this.PrirozoFadeUpdate?.Invoke(sender, this.FadeResponseFrame);
                } else {
                    if (e.Characteristic.Value.Length < 17) break;
                    // Pro fade layout of 17 bytes: four 4-byte values at 1, 5, 9 and 13, matching
                    // the 16-byte payload WriteFadeProOnOffCommand sends.
                    this.FadeProResponseFrame = new FadeProResponseFrameObject
                    {
                        FadeOnSlope = BitConverter.ToUInt32(e.Characteristic.Value, 1),
                        FadeOnConstant = BitConverter.ToUInt32(e.Characteristic.Value, 5),
                        FadeOffSlope = BitConverter.ToUInt32(e.Characteristic.Value, 9),
                        FadeOffConstant = BitConverter.ToUInt32(e.Characteristic.Value, 13),
                    };
                    this.PrirozoFadeProUpdate?.Invoke(sender, this.FadeProResponseFrame);
                }
                break;

            case (byte)BluegigaResponseCommand.SendCapSettings:
                if (e.Characteristic.Value.Length < 8) break;
                // Needs 8 bytes; values are read from bytes 1, 2, 3, 5, 6 and 7.
                this.CapSettingsResponseFrame = new CapSettingsResponseFrameObject
                {
                    Power = e.Characteristic.Value[1],
                    Faster = e.Characteristic.Value[2],
                    Slower = e.Characteristic.Value[3],
                    Debounce = e.Characteristic.Value[5],
                    ArraySize = e.Characteristic.Value[6],
                    IIR = e.Characteristic.Value[7],
                };
                this.PrirozoCapSettingsUpdate?.Invoke(sender, this.CapSettingsResponseFrame);
                break;

            case (byte)BluegigaResponseCommand.SendOtherSettings:
                // Breez replies carry 13 bytes: flags at 1–3, timer-off hour and minute at 4–5,
                // seconds as a 4-byte int at 6–9, last powered state at 10, auto-temperature flag
                // at 11 and threshold at 12. Other products send 4 bytes with only the three
                // flags, and the other fields of the new frame stay 0 or false.
                if (this.Product == Products.Breez)
                {
                    if (e.Characteristic.Value.Length < 13) break;
                    this.OtherSettingsResponseFrame = new OtherSettingsResponseFrameObject
                    {
                        SmartPlugEnabled = BitConverter.ToBoolean(e.Characteristic.Value, 1),
                        DSTSynced = BitConverter.ToBoolean(e.Characteristic.Value, 2),
                        RealTimeSynced = BitConverter.ToBoolean(e.Characteristic.Value, 3),
                        LastPoweredState = e.Characteristic.Value[10],
                        TimerOffHour = e.Characteristic.Value[4],
                        TimerOffMinute = e.Characteristic.Value[5],
                        TimerOffSeconds = BitConverter.ToInt32(e.Characteristic.Value, 6),
                        AutoTempEnabled = BitConverter.ToBoolean(e.Characteristic.Value, 11),
                        AutoTempThreshold = e.Characteristic.Value[12],
                    };
                }
                else {
                    if (e.Characteristic.Value.Length < 4) break;
                    this.OtherSettingsResponseFrame = new OtherSettingsResponseFrameObject
                    {
                        SmartPlugEnabled = BitConverter.ToBoolean(e.Characteristic.Value, 1),
                        DSTSynced = BitConverter.ToBoolean(e.Characteristic.Value, 2),
                        RealTimeSynced = BitConverter.ToBoolean(e.Characteristic.Value, 3),
                    };

                }
                OtherSettingsUpdate?.Invoke(sender, this.OtherSettingsResponseFrame);
                break;

            case (byte)BluegigaResponseCommand.SendTemperature:
                // The temperature is a 4-byte float read with BitConverter from bytes 1–4.
                if (e.Characteristic.Value.Length < 5) break;
                this.TemperatureResponseFrame = new TemperatureResponseFrameObject
                {
                    Temperature = BitConverter.ToSingle(e.Characteristic.Value, 1),
                };
                this.TemperatureUpdate?.Invoke(sender, this.TemperatureResponseFrame);
                break;

            case (byte)BluegigaResponseCommand.SendOTAIndex:
                // The OTA packet index is a 2-byte value at bytes 1–2, widened to uint.
                if (e.Characteristic.Value.Length < 3) break;
                this.OTAPacketIndexResponseFrame = new OTAPacketIndexResponseFrameObject
                {
                    OTAPacketIndex = BitConverter.ToUInt16(e.Characteristic.Value, 1),
                };
                this.OTAPacketIndexUpdate?.Invoke(sender, this.OTAPacketIndexResponseFrame);
                break;
            default:
                break;
            }
        }

        /// <summary>
        /// Status frames are very different according to current device connected and firmware version detected
        /// </summary>
        public void UpdateStatusFrame(byte[] rawStatusFrame)
        {
            // Each product case returns early on a frame shorter than its layout needs, leaving
            // StatusFrame untouched, and Unknown or any other product changes nothing. Every case
            // except Moon reads motor speed from byte 0, motor on from byte 1 bit 0 and the
            // password flag from byte 10 bit 0. Fields a layout does not cover keep their previous
            // values.
            if (rawStatusFrame == null)
            {
                return;
            }
            switch (this.Product)
            {
                case Products.Original:
                    {
                        // Original units need 11 bytes. The time block also needs V2 and 16 bytes,
                        // and the nightlight block V3 and 20 bytes. Example: a V2 frame of 16
                        // bytes fills bytes 0–15 and leaves the nightlight fields as they were.
                        if (rawStatusFrame.Length < 11) break;
                        StatusFrame.MotorSpeed = rawStatusFrame[0];
                        StatusFrame.MotorEnabled = (rawStatusFrame[1] & 0x01) == 0x01;
                        // Skip and Take copy bytes 4–7, which are then decoded as a 4-byte value
                        // in BitConverter order.
                        StatusFrame.TimeRemaining = BitConverter.ToUInt32(rawStatusFrame.Skip(4).Take(4).ToArray(), 0);
                        StatusFrame.TimerHour = rawStatusFrame[8];
                        StatusFrame.TimerMinute = rawStatusFrame[9];
                        StatusFrame.PasswordReceived = (rawStatusFrame[10] & 0x01) == 0x01;
                        if (this.FirmwareVersion >= FirmwareVersions.V2 && rawStatusFrame.Length >= 16)
                        {
                            StatusFrame.TimeSyncStatus = (rawStatusFrame[11] & 0x01) == 0x01;
                            StatusFrame.CurrentTime = BitConverter.ToUInt32(rawStatusFrame.Skip(12).Take(4).ToArray(), 0);
                        }
                        if (this.FirmwareVersion >= FirmwareVersions.V3 && rawStatusFrame.Length >= 20)
                        {
                            StatusFrame.NightlightEnabledPrirozo = (rawStatusFrame[16] & 0x01) == 0x01;
                            StatusFrame.NightlightLevel1 = rawStatusFrame[17];
                            StatusFrame.NightlightLevel2 = rawStatusFrame[18];
                            StatusFrame.NightlightEnabledApp = (rawStatusFrame[19] & 0x01) == 0x01;
                        }
                        break;
                    }
                case Products.Pro:
                    {
                        // Pro uses the full Original layout but needs all 20 bytes before reading
                        // anything.
                        if (rawStatusFrame.Length < 20) break;
                        StatusFrame.MotorSpeed = rawStatusFrame[0];
                        StatusFrame.MotorEnabled = (rawStatusFrame[1] & 0x01) == 0x01;
                        StatusFrame.TimeRemaining = BitConverter.ToUInt32(rawStatusFrame.Skip(4).Take(4).ToArray(), 0);
                        StatusFrame.TimerHour = rawStatusFrame[8];
                        StatusFrame.TimerMinute = rawStatusFrame[9];
                        StatusFrame.PasswordReceived = (rawStatusFrame[10] & 0x01) == 0x01;
                        StatusFrame.TimeSyncStatus = (rawStatusFrame[11] & 0x01) == 0x01;
                        StatusFrame.CurrentTime = BitConverter.ToUInt32(rawStatusFrame.Skip(12).Take(4).ToArray(), 0);
                        StatusFrame.NightlightEnabledPrirozo = (rawStatusFrame[16] & 0x01) == 0x01;
                        StatusFrame.NightlightLevel1 = rawStatusFrame[17];
                        StatusFrame.NightlightLevel2 = rawStatusFrame[18];
                        StatusFrame.NightlightEnabledApp = (rawStatusFrame[19] & 0x01) == 0x01;
                        break;
                    }
                case Products.Breez:
                    {
                        // Breez reads fan speed from byte 3 and fan on from byte 4 bit 0 instead
                        // of the timer fields, which stay unchanged.
                        if (rawStatusFrame.Length < 20) break;
                        StatusFrame.MotorSpeed = rawStatusFrame[0];
                        StatusFrame.MotorEnabled = (rawStatusFrame[1] & 0x01) == 0x01;
                        StatusFrame.FanSpeed = rawStatusFrame[3];
                        StatusFrame.FanEnabled = (rawStatusFrame[4] & 0x01) == 0x01;
                        StatusFrame.PasswordReceived = (rawStatusFrame[10] & 0x01) == 0x01;
                        StatusFrame.TimeSyncStatus = (rawStatusFrame[11] & 0x01) == 0x01;
                        StatusFrame.CurrentTime = BitConverter.ToUInt32(rawStatusFrame.Skip(12).Take(4).ToArray(), 0);
                        StatusFrame.NightlightEnabledPrirozo = (rawStatusFrame[16] & 0x01) == 0x01;
                        StatusFrame.NightlightLevel1 = rawStatusFrame[17];
                        StatusFrame.NightlightLevel2 = rawStatusFrame[18];
                        StatusFrame.NightlightEnabledApp = (rawStatusFrame[19] & 0x01) == 0x01;
                        break;
                    }
                case Products.Button:
                    {
                        // Button needs 16 bytes and reads the tone selection from byte 2 instead
                        // of the nightlight block.
                        if (rawStatusFrame.Length < 16) break;
                        StatusFrame.MotorSpeed = rawStatusFrame[0];
                        StatusFrame.MotorEnabled = (rawStatusFrame[1] & 0x01) == 0x01;
                        StatusFrame.ToneSelection = rawStatusFrame[2];
                        StatusFrame.PasswordReceived = (rawStatusFrame[10] & 0x01) == 0x01;
                        StatusFrame.TimeSyncStatus = (rawStatusFrame[11] & 0x01) == 0x01;
                        StatusFrame.CurrentTime = BitConverter.ToUInt32(rawStatusFrame.Skip(12).Take(4).ToArray(), 0);
                        break;
                    }
                case Products.Moon:
                    {
                        // Moon has its own 16-byte layout: sound, pixel, nightlight, clock and
                        // schedule settings in bytes 0–13 and a 2-byte data version at 14–15. Only
                        // the password flag at byte 10 is shared with the other products.
                        if (rawStatusFrame.Length < 16) break;
                        StatusFrame.MoonSoundEnabled = (rawStatusFrame[0] & 0x01) == 0x01;
                        StatusFrame.MoonVolume = rawStatusFrame[1];
                        StatusFrame.MoonTone = rawStatusFrame[2];
                        StatusFrame.MoonPixelEnabled = (rawStatusFrame[3] & 0x01) == 0x01;
                        StatusFrame.MoonPixelTopColor = rawStatusFrame[4];
                        StatusFrame.MoonPixelBotColor = rawStatusFrame[5];
                        StatusFrame.MoonPixelBrightness = rawStatusFrame[6];
                        StatusFrame.MoonNLEnabled = (rawStatusFrame[7] & 0x01) == 0x01;
                        StatusFrame.MoonNLBrightness = rawStatusFrame[8];
                        StatusFrame.MoonRotation = rawStatusFrame[9];
                        StatusFrame.PasswordReceived = (rawStatusFrame[10] & 0x01) == 0x01;
                        StatusFrame.MoonClockEnabled = (rawStatusFrame[11] & 0x01) == 0x01;
                        StatusFrame.MoonClockBrightness = rawStatusFrame[12];
                        StatusFrame.MoonScheduleDelay = rawStatusFrame[13];
                        StatusFrame.MoonDataVersion = BitConverter.ToUInt16(rawStatusFrame.Skip(14).Take(2).ToArray(), 0);
                        break;
                    }
                default:
                    break;
            }
        }



        /// <summary>
        /// Releases the characteristic references, so new commands are dropped and the write worker
        /// stays idle, and unhooks the notification handlers added in
        /// HandleControlCharacteristicsAsync. PrirozoDisconnected is raised before ConnectionState
        /// is set, so its subscribers read the state as it was. After DisconnectDevicesAsync that
        /// state is already Disconnected.
        /// </summary>
        private void Adapter_DeviceDisconnected(object sender, DeviceEventArgs e)
        {
            this.ControlService = null;
            this.CommandCharacteristic = null;
            if (this.StatusCharacteristic != null) 
            {
                this.StatusCharacteristic.ValueUpdated -= StatusCharacteristic_ValueUpdate;
                this.StatusCharacteristic = null;
            }
            if (this.ResponseCharacteristic != null)
            {
                this.ResponseCharacteristic.ValueUpdated -= ResponseCharacteristic_ValueUpdate;
                this.ResponseCharacteristic = null;
            }
            this.CurrentlyConnectedPrirozo = null;
            this.PrirozoDisconnected?.Invoke(sender, e);
            this.ConnectionState = ConnectionState.Disconnected;
        }

        /// <summary>
        /// Same teardown as Adapter_DeviceDisconnected for an unexpected drop, raising
        /// PrirozoConnectionLost instead; being public, it can also be called directly.
        /// </summary>
        public void Adapter_DeviceConnectionLost(object sender, DeviceEventArgs e)
        {
            this.ControlService = null;
            this.CommandCharacteristic = null;
            if (this.StatusCharacteristic != null)
            {
                this.StatusCharacteristic.ValueUpdated -= StatusCharacteristic_ValueUpdate;
                this.StatusCharacteristic = null;
            }
            if (this.ResponseCharacteristic != null)
            {
                this.ResponseCharacteristic.ValueUpdated -= ResponseCharacteristic_ValueUpdate;
                this.ResponseCharacteristic = null;
            }
            this.CurrentlyConnectedPrirozo = null;
            this.PrirozoConnectionLost?.Invoke(sender, e);
            this.ConnectionState = ConnectionState.Disconnected;
        }

        /// <summary>
        /// Passes the adapter's scan timeout on unchanged; ScanningState is not modified here.
        /// </summary>
        private void Adapter_ScanTimeoutElapsed(object sender, EventArgs e)
        {
            this.ScanTimeoutElapsed?.Invoke(sender, e);
        }

        /// <summary>
        /// Renames a coupled unit in place and saves the list. An unknown id, or a null, empty or
        /// whitespace name, does nothing.
        /// </summary>
        public void RenameCoupledPrirozo(Guid id, string newName)
        {
            var coupledPrirozo = CoupledSnoozes.FirstOrDefault(s => s.Id == id);
            if (coupledPrirozo == null || string.IsNullOrWhiteSpace(newName)) return;
            coupledPrirozo.Name = newName;
            // The saved last device keeps its own copy of the name; it is saved again with the new one.
            if (id == LastConnectedPrirozo.Id)
            {
                LastConnectedPrirozo = coupledPrirozo;
            }
            // Both notifications are raised because CurrentlyConnectedPrirozoName is computed from
            // the coupled list and has no setter of its own to notify.
            RaisePropertyChanged(nameof(this.CurrentlyConnectedPrirozo));
            RaisePropertyChanged(nameof(this.CurrentlyConnectedPrirozoName));
            SettingsModule.CoupledDevices = JsonConvert.SerializeObject(CoupledSnoozes);
        }

        /// <summary>
        /// An unknown id or a V0 value is ignored, so a stored version is not replaced by V0; the
        /// change is saved with the whole list.
        /// </summary>
        public void UpdateFirmwareVersionCoupledPrirozo(Guid id, FirmwareVersions newVersion)
        {
            var coupledPrirozo = CoupledSnoozes.FirstOrDefault(s => s.Id == id);
            if (coupledPrirozo == null || newVersion == FirmwareVersions.V0) return;
            coupledPrirozo.Version = newVersion;
            SettingsModule.CoupledDevices = JsonConvert.SerializeObject(CoupledSnoozes);
        }

        public void ForgetCoupledPrirozo(Guid id)
        {
            var coupledPrirozo = CoupledSnoozes.FirstOrDefault(s => s.Id == id);
            if (coupledPrirozo == null) return;
            // Forgetting the last-used unit also clears the saved record directly, because the
            // LastConnectedPrirozo setter does not save records whose password is 0.
            if (id == LastConnectedPrirozo?.Id)
            {
                SettingsModule.LastConnectedDevice = JsonConvert.SerializeObject(new CoupledPrirozo(String.Empty, System.Guid.Empty, 0x00, FirmwareVersions.V0, Products.Unknown));
                LastConnectedPrirozo = new CoupledPrirozo(String.Empty, System.Guid.Empty, 0x00, FirmwareVersions.V0, Products.Unknown);
            }
            // Removal is saved at once; CurrentlyConnectedPrirozo is left as it is, so a connected
            // unit stays connected.
            CoupledSnoozes.Remove(coupledPrirozo);
            SettingsModule.CoupledDevices = JsonConvert.SerializeObject(CoupledSnoozes);
        }

        /// <summary>
        /// Holds fields for every product in one object. Which fields are current depends on the
        /// Product that UpdateStatusFrame decoded with.
        /// </summary>
        public class StatusFrameObject
        {
            public byte MotorSpeed { get; set; }
            public bool MotorEnabled { get; set; }
            public byte TopLedBrightness { get; set; }
            public byte BottomLedBrightness { get; set; }
            /// <summary>
            /// TimeRemaining and CurrentTime hold the 4-byte values from status bytes 4–7 and
            /// 12–15.
            /// </summary>
            public uint TimeRemaining { get; set; }
            public byte TimerHour { get; set; }
            public byte TimerMinute { get; set; }
            public bool PasswordReceived { get; set; }
            public bool TimeSyncStatus { get; set; }
            public uint CurrentTime { get; set; }
            public bool NightlightEnabledPrirozo { get; set; }
            public byte NightlightLevel1 { get; set; }
            public byte NightlightLevel2 { get; set; }
            public bool NightlightEnabledApp { get; set; }
            //Breez and Button
            public byte ToneSelection { get; set; }
            public byte FanSpeed { get; set; }
            public bool FanEnabled { get; set; }
            //MOON
            public bool MoonSoundEnabled { get; set; }
            public byte MoonVolume { get; set; }
            public byte MoonTone { get; set; }
            public bool MoonPixelEnabled { get; set; }
            public byte MoonPixelTopColor { get; set; }
            public byte MoonPixelBotColor { get; set; }
            public byte MoonPixelBrightness { get; set; }
            public bool MoonNLEnabled { get; set; }
            public byte MoonNLBrightness { get; set; }
            public byte MoonRotation { get; set; }
            public bool MoonClockEnabled { get; set; }
            public byte MoonClockBrightness { get; set; }
            public byte MoonScheduleDelay { get; set; }
            /// <summary>
            /// Filled from two status bytes, so it ranges from 0 to 65535.
            /// </summary>
            public uint MoonDataVersion { get; set; }
        }

        /// <summary>
        /// Short schedule reply. Timers holds seven offsets, and entry i matches bit i of
        /// TimerEnableMask.
        /// </summary>
        public class ScheduleResponseFrameObject
        {
            public BluegigaResponseCommand Command { get; set; }
            public byte TimerEnableMask { get; set; }
            public ushort[] Timers { get; set; }
        }

        public class ScheduleProResponseFrameObject
        {
            public BluegigaResponseCommand Command { get; set; } //1 byte
            public byte TimerNumber { get; set; } //1 byte
            public byte TimerEnableMask { get; set; } //1 byte
            public ushort[] Timers { get; set; } //14 bytes - from byte 3 to byte 16
            public byte TimerSettings { get; set; } //1 byte
            public byte TempThreshold { get; set; } //1 byte
            public byte FanSpeed { get; set; } //1 byte
        }

        /// <summary>
        /// Command is fixed for each type instead of being read from the reply; the decoder sets
        /// only the other members.
        /// </summary>
        public class FadeResponseFrameObject
        {
            public BluegigaResponseCommand Command => BluegigaResponseCommand.SendFadeSettings;
            public bool FadeOnEnabled { get; set; }
            public uint FadeOnTime { get; set; }
            public bool FadeOffEnabled { get; set; }
            public uint FadeOffTime { get; set; }
        }

        public class FadeProResponseFrameObject
        {
            public BluegigaResponseCommand Command => BluegigaResponseCommand.SendFadeSettings;
            public uint FadeOnSlope { get; set; }
            public uint FadeOnConstant { get; set; }
            public uint FadeOffSlope { get; set; }
            public uint FadeOffConstant { get; set; }
        }

        public class CapSettingsResponseFrameObject
        {
            public BluegigaResponseCommand Command => BluegigaResponseCommand.SendCapSettings;
            /// <summary>
            /// Each value comes from a single reply byte, so it stays within 0–255.
            /// </summary>
            public uint Power { get; set; }
            public uint Faster { get; set; }
            public uint Slower { get; set; }
            public uint Debounce { get; set; }
            public uint ArraySize { get; set; }
            public uint IIR { get; set; }
        }

        public class OTAPacketIndexResponseFrameObject
        {
            public BluegigaResponseCommand Command => BluegigaResponseCommand.SendOTAIndex;
            public uint OTAPacketIndex { get; set; }
        }

        /// <summary>
        /// Carries only its fixed Command; no reply data is decoded into it.
        /// </summary>
        public class OTAFailResponseFrameObject
        {
            public BluegigaResponseCommand Command => BluegigaResponseCommand.SendOTAFailed;
        }

        public class OtherSettingsResponseFrameObject
        {
            public BluegigaResponseCommand Command => BluegigaResponseCommand.SendOtherSettings;
            public bool SmartPlugEnabled { get; set; }
            public bool DSTSynced { get; set; }
            public bool RealTimeSynced { get; set; }
            public int LastPoweredState { get; set; }
            public int TimerOffHour { get; set; }
            public int TimerOffMinute { get; set; }
            public int TimerOffSeconds { get; set; }
            public bool AutoTempEnabled { get; set; }
            public int AutoTempThreshold { get; set; }
        }
        public class TemperatureResponseFrameObject
        {
            public BluegigaResponseCommand Command => BluegigaResponseCommand.SendTemperature;
            public float Temperature { get; set; }
        }
    }
}
