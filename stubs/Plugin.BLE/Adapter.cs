// Stand-in for Plugin.BLE 2.1.x's adapter, device, service and characteristic: the radio between
// the app and the Peripherals in the air. Events reach the app one at a time, off the caller's
// thread, in the order they happen, as a real radio delivers them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace Plugin.BLE
{
    internal class Adapter : IAdapter
    {
        const int AdvertisingDelay = 100;   // ms until a scan hears the devices around
        const int LinkDelay = 100;          // ms a link takes to come up, and between retries
        const int ConnectTimeout = 10000;   // ms an unreachable device is tried before the connect fails

        readonly BluetoothLE radio;
        readonly object gate = new object();
        readonly object eventGate = new object();
        readonly Dictionary<Peripheral, Device> devices = new Dictionary<Peripheral, Device>();
        readonly HashSet<Peripheral> heard = new HashSet<Peripheral>();
        Func<Device, bool> scanFilter;
        CancellationTokenSource scanCancel;
        Task events = Task.CompletedTask;

        public Adapter(BluetoothLE radio)
        {
            this.radio = radio;
        }

        /// <summary>
        /// Plugin.BLE also has a DeviceAdvertised event, raised for each advertisement heard; this
        /// stub has no such event, so only the first hearing of a device in a scan reaches the app.
        /// </summary>
        public event EventHandler<DeviceEventArgs> DeviceDiscovered;
        public event EventHandler<DeviceEventArgs> DeviceConnected;
        public event EventHandler<DeviceEventArgs> DeviceDisconnected;
        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;
        public event EventHandler ScanTimeoutElapsed;

        public bool IsScanning { get; private set; }
        /// <summary>
        /// The scan timeout is fixed at 10000 ms in this stub, while Plugin.BLE lets the app set
        /// ScanTimeout.
        /// </summary>
        public int ScanTimeout { get; } = 10000;
        /// <summary>
        /// ScanMode is stored but never read by this stub's scan, unlike Plugin.BLE, which passes
        /// it to the platform scanner.
        /// </summary>
        public ScanMode ScanMode { get; set; }

        public IReadOnlyList<IDevice> ConnectedDevices
        {
            get
            {
                lock (gate)
                {
                    return devices.Values.Where(d => d.Connected).ToList<IDevice>();
                }
            }
        }

        /// <summary>
        /// This stub ignores allowDuplicatesKey, unlike Plugin.BLE, which passes it on to the
        /// platform scanner; here a device is still heard at most once per scan.
        /// </summary>
        public async Task StartScanningForDevicesAsync(Guid[] serviceUuids = null, Func<IDevice, bool> deviceFilter = null, bool allowDuplicatesKey = false, CancellationToken cancellationToken = default)
        {
            CancellationTokenSource cancel;
            lock (gate)
            {
                if (IsScanning)
                {
                    return;
                }
                IsScanning = true;
                heard.Clear();
                scanFilter = d => (serviceUuids == null || serviceUuids.Length == 0 || serviceUuids.Any(d.Services.ContainsKey))
                    && (deviceFilter == null || deviceFilter(d));
                scanCancel = cancel = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            }
            try
            {
                var first = Math.Min(AdvertisingDelay, ScanTimeout);
                await Task.Delay(first, cancel.Token).ConfigureAwait(false);
                AdvertiseAll();
                await Task.Delay(ScanTimeout - first, cancel.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                EndScan(cancel);
                return;
            }
            EndScan(cancel);
            await Raise(() => ScanTimeoutElapsed?.Invoke(this, System.EventArgs.Empty)).ConfigureAwait(false);
        }

        void EndScan(CancellationTokenSource cancel)
        {
            lock (gate)
            {
                if (scanCancel == cancel)
                {
                    scanCancel = null;
                    IsScanning = false;
                }
            }
            cancel.Dispose();
        }

        public Task StopScanningForDevicesAsync()
        {
            CancellationTokenSource cancel;
            lock (gate)
            {
                cancel = scanCancel;
                scanCancel = null;
                IsScanning = false;
            }
            cancel?.Cancel();
            return Task.CompletedTask;
        }

        /// <summary>
        /// The connect parameters are ignored here, unlike Plugin.BLE, which uses them when it
        /// opens the link.
        /// </summary>
        public Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default)
        {
            return ConnectAsync(device.Id, cancellationToken);
        }

        /// <summary>
        /// The connect parameters are ignored here as well, so autoConnect and forceBleTransport
        /// change nothing in this stub.
        /// </summary>
        public async Task<IDevice> ConnectToKnownDeviceAsync(Guid deviceGuid, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default)
        {
            return await ConnectAsync(deviceGuid, cancellationToken).ConfigureAwait(false);
        }

        async Task<Device> ConnectAsync(Guid id, CancellationToken cancellationToken)
        {
            for (int waited = 0; ; waited += LinkDelay)
            {
                await Task.Delay(LinkDelay, cancellationToken).ConfigureAwait(false);
                var peripheral = Registered().FirstOrDefault(p => p.Id == id && Reachable(p));
                if (peripheral != null)
                {
                    return await LinkUp(peripheral).ConfigureAwait(false);
                }
                if (waited >= ConnectTimeout)
                {
                    throw new DeviceConnectionException("Device not reachable");
                }
            }
        }

        async Task<Device> LinkUp(Peripheral peripheral)
        {
            var table = peripheral.Services;
            Device device;
            lock (gate)
            {
                device = DeviceOf(peripheral);
                if (device.Connected)
                {
                    return device;
                }
                device.Open(table);
            }
            peripheral.OnConnected();
            await Raise(() => DeviceConnected?.Invoke(this, new DeviceEventArgs { Device = device })).ConfigureAwait(false);
            return device;
        }

        public async Task DisconnectDeviceAsync(IDevice device)
        {
            var known = (Device)device;
            if (!Close(known))
            {
                return;
            }
            known.Peripheral.OnDisconnected();
            await Raise(() => DeviceDisconnected?.Invoke(this, new DeviceEventArgs { Device = known })).ConfigureAwait(false);
            Advertise(known.Peripheral);
        }

        /// <summary>The link ends without the phone asking: DeviceConnectionLost.</summary>
        internal void Drop(Peripheral peripheral, string reason)
        {
            Device device;
            lock (gate)
            {
                devices.TryGetValue(peripheral, out device);
            }
            if (device == null || !Close(device))
            {
                return;
            }
            peripheral.OnDisconnected();
            Raise(() => DeviceConnectionLost?.Invoke(this, new DeviceErrorEventArgs { Device = device }));
            Advertise(peripheral);
        }

        internal void DropAll(string reason)
        {
            List<Peripheral> connected;
            lock (gate)
            {
                connected = devices.Values.Where(d => d.Connected).Select(d => d.Peripheral).ToList();
            }
            connected.ForEach(p => Drop(p, reason));
        }

        bool Close(Device device)
        {
            lock (gate)
            {
                if (!device.Connected)
                {
                    return false;
                }
                device.Close();
                return true;
            }
        }

        /// <summary>A scan hears the device once, if it is reachable and not connected.</summary>
        internal void Advertise(Peripheral peripheral)
        {
            var rssi = peripheral.Rssi;
            var data = peripheral.ManufacturerData;
            var table = peripheral.Services;
            Device device;
            lock (gate)
            {
                if (!IsScanning || heard.Contains(peripheral) || !Reachable(peripheral))
                {
                    return;
                }
                device = DeviceOf(peripheral);
                device.Heard(rssi, data, table);
                if (device.Connected || !scanFilter(device))
                {
                    return;
                }
                heard.Add(peripheral);
            }
            Raise(() => DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = device }));
        }

        internal void AdvertiseAll()
        {
            foreach (var peripheral in Registered())
            {
                Advertise(peripheral);
            }
        }

        internal void Notify(Peripheral peripheral, Guid characteristic, byte[] value)
        {
            Characteristic target;
            lock (gate)
            {
                if (!devices.TryGetValue(peripheral, out var device) || !device.Connected)
                {
                    return;
                }
                target = device.Find(characteristic);
            }
            if (target != null)
            {
                var copy = (byte[])value.Clone();
                Raise(() => target.Deliver(copy));
            }
        }

        /// <summary>Queues an event for the app; events run one at a time, in order.</summary>
        internal Task Raise(Action action)
        {
            lock (eventGate)
            {
                return events = events.ContinueWith(_ =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("Plugin.BLE: an event handler failed: " + e);
                    }
                }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
            }
        }

        Device DeviceOf(Peripheral peripheral)
        {
            if (!devices.TryGetValue(peripheral, out var device))
            {
                devices[peripheral] = device = new Device(peripheral);
            }
            return device;
        }

        static List<Peripheral> Registered()
        {
            lock (CrossBluetoothLE.Peripherals)
            {
                return CrossBluetoothLE.Peripherals.ToList();
            }
        }

        bool Reachable(Peripheral peripheral)
        {
            return radio.IsOn && peripheral.InRange && Registered().Contains(peripheral);
        }
    }

    internal class Device : IDevice
    {
        IReadOnlyList<IService> services = new List<IService>();
        Dictionary<Guid, Characteristic> characteristics = new Dictionary<Guid, Characteristic>();

        public Device(Peripheral peripheral)
        {
            Peripheral = peripheral;
            Id = peripheral.Id;
        }

        public Peripheral Peripheral { get; }
        public Guid Id { get; }
        public string Name => Peripheral.Name;
        public int Rssi { get; private set; }
        public IList<AdvertisementRecord> AdvertisementRecords { get; private set; } = new List<AdvertisementRecord>();
        internal IReadOnlyDictionary<Guid, Guid[]> Services { get; private set; } = new Dictionary<Guid, Guid[]>();
        internal bool Connected { get; private set; }
        internal int Session { get; private set; }

        internal void Heard(int rssi, byte[] manufacturerData, IReadOnlyDictionary<Guid, Guid[]> table)
        {
            Rssi = rssi;
            Services = table;
            AdvertisementRecords = new List<AdvertisementRecord>();
            if (manufacturerData != null)
            {
                AdvertisementRecords.Add(new AdvertisementRecord(AdvertisementRecordType.ManufacturerSpecificData, manufacturerData));
            }
        }

        /// <summary>A new link: the GATT table is discovered afresh, the old link's objects go dead.</summary>
        internal void Open(IReadOnlyDictionary<Guid, Guid[]> table)
        {
            Connected = true;
            Session++;
            characteristics = table.Values.SelectMany(c => c).Distinct().ToDictionary(c => c, c => new Characteristic(this, c, Session));
            services = table.Select(s => (IService)new Service(s.Key, s.Value.Select(c => (ICharacteristic)characteristics[c]).ToList())).ToList();
        }

        internal void Close()
        {
            Connected = false;
        }

        internal bool IsCurrent(int session)
        {
            return Connected && Session == session;
        }

        internal Characteristic Find(Guid id)
        {
            return characteristics.TryGetValue(id, out var characteristic) ? characteristic : null;
        }

        public bool UpdateConnectionInterval(ConnectionInterval interval)
        {
            return Connected;
        }

        public Task<IReadOnlyList<IService>> GetServicesAsync(CancellationToken cancellationToken = default)
        {
            if (!Connected)
            {
                return Task.FromException<IReadOnlyList<IService>>(new InvalidOperationException("Device is not connected"));
            }
            return Task.FromResult(services);
        }
    }

    internal class Service : IService
    {
        readonly IReadOnlyList<ICharacteristic> characteristics;

        public Service(Guid id, IReadOnlyList<ICharacteristic> characteristics)
        {
            Id = id;
            this.characteristics = characteristics;
        }

        public Guid Id { get; }

        public Task<IReadOnlyList<ICharacteristic>> GetCharacteristicsAsync()
        {
            return Task.FromResult(characteristics);
        }
    }

    internal class Characteristic : ICharacteristic
    {
        readonly Device device;
        readonly int session;
        bool notifying;

        public Characteristic(Device device, Guid id, int session)
        {
            this.device = device;
            this.session = session;
            Id = id;
        }

        public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

        public Guid Id { get; }
        public byte[] Value { get; private set; } = new byte[0];
        /// <summary>
        /// WriteType is stored but never read by this stub: every write goes through the same path
        /// and returns true. Plugin.BLE uses it to choose between a write with response and one
        /// without.
        /// </summary>
        public CharacteristicWriteType WriteType { get; set; }

        public Task<bool> WriteAsync(byte[] data, CancellationToken cancellationToken = default)
        {
            var copy = (byte[])data.Clone();
            return Task.Run(() =>
            {
                if (!device.IsCurrent(session))
                {
                    throw new CharacteristicReadException("Gatt write characteristic FAILED.");
                }
                try
                {
                    device.Peripheral.OnWrite(Id, copy);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Plugin.BLE: peripheral failed on a write: " + e);
                }
                return true;
            }, cancellationToken);
        }

        /// <summary>
        /// In this stub this only sets a flag that Deliver checks, and it never fails. Plugin.BLE
        /// also turns notifications on at the peripheral itself.
        /// </summary>
        public Task StartUpdatesAsync()
        {
            notifying = true;
            return Task.CompletedTask;
        }

        internal void Deliver(byte[] value)
        {
            if (notifying && device.IsCurrent(session))
            {
                Value = value;
                ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs(this));
            }
        }
    }
}
