// Stand-in for a real device of one of the five products (Original, Pro, Breez, Button, Moon): it
// advertises, takes the password, obeys the commands BluetoothModule writes (the byte values of
// JalviFen.Enums), notifies status frames laid out for its product and firmware, answers requests,
// takes firmware updates, runs its timer and schedules, and keeps its state in the phone's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using JalviFen.Enums;
using Newtonsoft.Json;
using Plugin.BLE;
using Xamarin.Essentials;

namespace JalviFen.Devices
{
    /// <summary>One entry of the devices list.</summary>
    public class DeviceSettings
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Products Product { get; set; }
        public FirmwareVersions Firmware { get; set; }
        public bool NightLight { get; set; }
        public bool Pairing { get; set; }
        public int Rssi { get; set; } = -60;
    }

    public class SimulatedDevice : Peripheral
    {
        static readonly Guid ControlService = new Guid("729f0608-496a-47fe-a124-3a62aaa3fbc0");
        static readonly Guid CommandCharacteristic = new Guid("90759319-1668-44da-9ef3-492d593bd1e5");
        static readonly Guid StatusCharacteristic = new Guid("80c37f00-cc16-11e4-8830-0800200c9a66");
        static readonly Guid ResponseCharacteristic = new Guid("f0499b1b-33ab-4df8-a6f2-2484a2ad1451");
        static readonly Guid OTACharacteristic = new Guid("f0499b1b-33ab-4df8-a6f2-2484a2ad6461");
        static readonly IReadOnlyDictionary<Guid, Guid[]> Gatt = new Dictionary<Guid, Guid[]>
        {
            [ControlService] = new[] { CommandCharacteristic, StatusCharacteristic, ResponseCharacteristic, OTACharacteristic },
        };
        const int MinutesPerWeek = 10080;

        readonly DeviceSettings settings;
        readonly object gate = new object();
        readonly Kept kept;
        readonly Timer ticker;
        bool passwordAccepted;
        MemoryStream otaImage;
        ushort otaNext;
        string timeZoneStart = string.Empty;
        int lastMinute = -1;
        int ticks;
        double temperature = 75;

        /// <summary>What the device keeps across a restart.</summary>
        class Kept
        {
            public ulong Password;
            public FirmwareVersions Firmware;
            public bool MotorEnabled;
            public byte MotorSpeed;
            public byte Tone;
            public byte Volume = 10;
            public byte[] Nightlight = new byte[3];
            public DateTime? TimerEnd;
            public byte TimerHour;
            public byte TimerMinute;
            public uint Clock;
            public DateTime? ClockSetAt;
            public byte[][] OnTimers = EmptyTimers();
            public byte[][] OffTimers = EmptyTimers();
            public byte[] Fade = new byte[10];
            public byte[] ProFade = new byte[16];
            public bool SmartPlug;
            public bool RealTimeSynced;
            public string TimeZone;
            public bool FanEnabled;
            public byte FanSpeed = 50;
            public bool AutoTemp;
            public byte AutoTempThreshold = 75;
            public byte LastPowered;
        }

        public SimulatedDevice(DeviceSettings settings) : base(settings.Id)
        {
            this.settings = settings;
            Rssi = settings.Rssi;
            if (File.Exists(KeptFile))
            {
                kept = JsonConvert.DeserializeObject<Kept>(File.ReadAllText(KeptFile));
            }
            else
            {
                // A new device makes up its password and keeps it from the start.
                kept = new Kept
                {
                    Password = (ulong)Random.Shared.NextInt64(1, long.MaxValue),
                    Firmware = settings.Firmware,
                    MotorSpeed = (byte)(Product == Products.Button ? 4 : 50),
                    Tone = (byte)(Product == Products.Moon ? 1 : 0),
                };
                Save();
            }
            ticker = new Timer(_ => Tick(), null, 1000, 1000);
        }

        public override string Name => settings.Name;
        public Products Product => settings.Product;
        public FirmwareVersions Firmware => kept.Firmware;
        public override IReadOnlyDictionary<Guid, Guid[]> Services => Gatt;
        /// <summary>
        /// Unlike a real device, which holds its own settings, this stub keeps them as a JSON file
        /// per device Id in the phone's data folder. Deleting that file gives the device a new
        /// random password and the firmware from its settings entry on the next load.
        /// </summary>
        string KeptFile => Path.Combine(PhoneBridge.DataFolder, "devices", Id + ".json");

        /// <summary>Flags (bit 0 pairing, bit 1 night light, bits 2-7 firmware - 1), then the password while pairing.</summary>
        public override byte[] ManufacturerData
        {
            get
            {
                lock (gate)
                {
                    // The Button has no pairing mode: it always shows its password.
                    var showPassword = settings.Pairing || Product == Products.Button;
                    var data = new byte[showPassword ? 11 : 3];
                    data[0] = data[1] = 0xFF;
                    data[2] = (byte)((settings.Pairing ? 1 : 0) | (settings.NightLight ? 2 : 0) | (Math.Max((int)kept.Firmware - 1, 0) << 2));
                    if (showPassword)
                    {
                        BitConverter.GetBytes(kept.Password).CopyTo(data, 3);
                    }
                    return data;
                }
            }
        }

        /// <summary>dB this device adds to the room: the sound motor by its speed (the Moon by its volume), the Breez fan by its speed.</summary>
        public double SoundLevel
        {
            get
            {
                lock (gate)
                {
                    var levels = new List<double>();
                    if (kept.MotorEnabled)
                    {
                        levels.Add(Product == Products.Moon ? 40 + kept.Volume
                            : 45 + 0.4 * Math.Min(100, Product == Products.Button ? (kept.MotorSpeed + 1) * 10 : kept.MotorSpeed));
                    }
                    if (Product == Products.Breez && kept.FanEnabled)
                    {
                        levels.Add(40 + 0.3 * kept.FanSpeed);
                    }
                    var energy = levels.Sum(level => Math.Pow(10, level / 10));
                    return energy > 0 ? 10 * Math.Log10(energy) : 0;
                }
            }
        }

        internal void Stop()
        {
            ticker.Dispose();
        }

        protected override void OnConnected()
        {
            lock (gate)
            {
                passwordAccepted = false;
            }
        }

        protected override void OnDisconnected()
        {
            lock (gate)
            {
                passwordAccepted = false;
                otaImage = null;
            }
        }

        protected override void OnWrite(Guid characteristic, byte[] value)
        {
            var outbox = new List<(Guid, byte[])>();
            var reboot = false;
            lock (gate)
            {
                if (characteristic == CommandCharacteristic)
                {
                    Command(value, outbox);
                }
                else if (characteristic == OTACharacteristic)
                {
                    reboot = Update(value, outbox);
                }
            }
            Send(outbox);
            if (reboot)
            {
                LoseConnection("Device restarting with new firmware");
            }
        }

        void Command(byte[] frame, List<(Guid, byte[])> outbox)
        {
            if (frame.Length == 0)
            {
                return;
            }
            var command = (BluegigaCommand)frame[0];
            var payload = frame.Skip(1).ToArray();
            var b = payload.Length > 0 ? payload[0] : (byte)0;
            var moon = Product == Products.Moon;
            if (command == BluegigaCommand.Password)
            {
                // A wrong password gets no answer; the status the app asks for then shows it not accepted.
                if (payload.Length >= 8 && BitConverter.ToUInt64(payload, 0) == kept.Password)
                {
                    passwordAccepted = true;
                    outbox.Add((StatusCharacteristic, StatusFrame()));
                }
                return;
            }
            if (command == BluegigaCommand.UpdateStatus)
            {
                outbox.Add((StatusCharacteristic, StatusFrame()));
                return;
            }
            if (!passwordAccepted)
            {
                return;
            }
            switch (command)
            {
                case BluegigaCommand.MotorEnabled when moon && payload.Length >= 3:
                    // The Moon's sound: enabled, volume, tone.
                    kept.MotorEnabled = b != 0;
                    kept.Volume = payload[1];
                    kept.Tone = payload[2];
                    break;
                case BluegigaCommand.MotorEnabled:
                    kept.MotorEnabled = b != 0;
                    break;
                case BluegigaCommand.MotorSpeed when moon:
                    // The Moon's power button sends the state it shows: 1 (on) turns it off, 0 turns it on.
                    kept.MotorEnabled = b == 0;
                    break;
                case BluegigaCommand.MotorSpeed:
                    kept.MotorSpeed = b;
                    break;
                case BluegigaCommand.ToneSelection:
                    kept.Tone = b;
                    break;
                case BluegigaCommand.Timer when payload.Length >= 6:
                    var seconds = BitConverter.ToUInt32(payload, 0);
                    kept.TimerEnd = seconds == 0 ? null : DateTime.UtcNow.AddSeconds(seconds);
                    kept.TimerHour = payload[4];
                    kept.TimerMinute = payload[5];
                    if (Product == Products.Breez)
                    {
                        outbox.Add((ResponseCharacteristic, OtherSettings()));
                    }
                    break;
                case BluegigaCommand.SyncTime when payload.Length >= 4:
                    kept.Clock = BitConverter.ToUInt32(payload, 0);
                    kept.ClockSetAt = DateTime.UtcNow;
                    lastMinute = -1;
                    break;
                case BluegigaCommand.Nightlight when settings.NightLight && payload.Length >= 3:
                    kept.Nightlight = payload.Take(3).ToArray();
                    break;
                case BluegigaCommand.FanEnabled:
                    kept.FanEnabled = b != 0;
                    break;
                case BluegigaCommand.FanSpeed:
                    kept.FanSpeed = b;
                    break;
                case BluegigaCommand.AutoTempEnabled:
                    kept.FanEnabled &= !kept.AutoTemp || b != 0;
                    kept.AutoTemp = b != 0;
                    Regulate();
                    break;
                case BluegigaCommand.AutoTempThreshold:
                    kept.AutoTempThreshold = b;
                    Regulate();
                    break;
                case BluegigaCommand.EnableLastPowerState:
                    // 0 keeps what runs (bit 0 sound, bit 1 fan, bit 2 auto temperature) and turns it all off; 1 brings it back.
                    if (b == 0)
                    {
                        kept.LastPowered = (byte)((kept.MotorEnabled ? 1 : 0) | (kept.FanEnabled ? 2 : 0) | (kept.AutoTemp ? 4 : 0));
                        PowerOff();
                    }
                    else
                    {
                        kept.MotorEnabled = (kept.LastPowered & 1) != 0;
                        kept.FanEnabled = (kept.LastPowered & 2) != 0;
                        kept.AutoTemp = (kept.LastPowered & 4) != 0;
                    }
                    break;
                case BluegigaCommand.SetOnTimers:
                    StoreTimers(kept.OnTimers, payload);
                    Save();
                    return;
                case BluegigaCommand.SetOffTimers:
                    StoreTimers(kept.OffTimers, payload);
                    Save();
                    return;
                case BluegigaCommand.ScheduleRequest:
                    Schedules(outbox);
                    return;
                case BluegigaCommand.SetFadeOnTime when payload.Length >= 5:
                    Array.Copy(payload, 0, kept.Fade, 0, 5);
                    Save();
                    return;
                case BluegigaCommand.SetFadeOffTime when payload.Length >= 5:
                    Array.Copy(payload, 0, kept.Fade, 5, 5);
                    Save();
                    return;
                case BluegigaCommand.SetProFade when payload.Length >= 16:
                    Array.Copy(payload, kept.ProFade, 16);
                    Save();
                    return;
                case BluegigaCommand.FadeRequest:
                    outbox.Add((ResponseCharacteristic, Frame(BluegigaResponseCommand.SendFadeSettings, kept.Firmware <= FirmwareVersions.V4 ? kept.Fade : kept.ProFade)));
                    return;
                case BluegigaCommand.SetRealTime:
                    // 8 bytes set the clock (Unix seconds); the all-zero 10-byte frame turns auto time off.
                    kept.RealTimeSynced = payload.Length == 8;
                    if (!kept.RealTimeSynced)
                    {
                        kept.TimeZone = null;
                    }
                    Save();
                    return;
                case BluegigaCommand.SetTimeZone:
                    timeZoneStart = Encoding.ASCII.GetString(payload);
                    return;
                case BluegigaCommand.SetTimeZone2:
                    kept.TimeZone = timeZoneStart + Encoding.ASCII.GetString(payload);
                    Save();
                    return;
                case BluegigaCommand.SetSmartPlugMode:
                    kept.SmartPlug = b != 0;
                    Save();
                    return;
                case BluegigaCommand.RequestOtherSettings:
                    outbox.Add((ResponseCharacteristic, OtherSettings()));
                    return;
                default:
                    return;
            }
            Save();
            outbox.Add((StatusCharacteristic, StatusFrame()));
        }

        /// <summary>OTA writes: 0x01 begin, BottomLed + 2-byte index + chunk, 0x02 finish (true: restart), 0x03 index request.</summary>
        bool Update(byte[] frame, List<(Guid, byte[])> outbox)
        {
            if (!passwordAccepted || frame.Length == 0)
            {
                return false;
            }
            switch (frame[0])
            {
                case 0x01:
                    otaImage = new MemoryStream();
                    otaNext = 0;
                    break;
                case 0x02:
                    var complete = otaImage?.Length > 0;
                    otaImage = null;
                    if (complete)
                    {
                        // Unlike a real firmware update, the received image bytes are never
                        // checked or installed. Any non-empty image just raises the kept version
                        // by one, up to V7, whatever firmware the service sent.
                        kept.Firmware = (FirmwareVersions)Math.Min((int)kept.Firmware + 1, (int)FirmwareVersions.V7);
                        Save();
                    }
                    return complete;
                case 0x03:
                    outbox.Add((ResponseCharacteristic, Frame(BluegigaResponseCommand.SendOTAIndex, BitConverter.GetBytes(otaNext))));
                    break;
                case (byte)BluegigaCommand.BottomLed when frame.Length >= 3 && otaImage != null:
                    // Only the next packet in order is taken; the index answers which one that is.
                    if (BitConverter.ToUInt16(frame, 1) == otaNext)
                    {
                        otaImage.Write(frame, 3, frame.Length - 3);
                        otaNext++;
                    }
                    break;
            }
            return false;
        }

        void Tick()
        {
            var outbox = new List<(Guid, byte[])>();
            lock (gate)
            {
                ticks++;
                var counting = kept.TimerEnd != null;
                var changed = false;
                if (counting && kept.TimerEnd <= DateTime.UtcNow)
                {
                    kept.TimerEnd = null;
                    PowerOff();
                    changed = true;
                }
                changed |= RunSchedules();
                if (Product == Products.Breez)
                {
                    // The room drifts to 76 °F; the fan cools it, the faster the cooler.
                    var target = kept.FanEnabled ? 76 - 0.08 * kept.FanSpeed : 76;
                    // A real Breez reports the temperature it measures, but here it is computed.
                    // Each one-second tick moves it 1% of the way from its current value toward
                    // the target. For example, with the fan off it goes from 75 to 75.01 toward
                    // 76.
                    temperature += (target - temperature) * 0.01;
                    changed |= Regulate();
                    if (passwordAccepted && ticks % 5 == 0)
                    {
                        outbox.Add((ResponseCharacteristic, Frame(BluegigaResponseCommand.SendTemperature, BitConverter.GetBytes((float)temperature))));
                    }
                    if (passwordAccepted && counting)
                    {
                        outbox.Add((ResponseCharacteristic, OtherSettings()));
                    }
                }
                if (changed)
                {
                    Save();
                }
                if (passwordAccepted && (changed || counting))
                {
                    outbox.Add((StatusCharacteristic, StatusFrame()));
                }
            }
            Send(outbox);
        }

        void PowerOff()
        {
            kept.MotorEnabled = false;
            kept.FanEnabled = false;
            kept.AutoTemp = false;
        }

        /// <summary>Auto temperature runs the fan from the threshold (°F) with one degree of hysteresis.</summary>
        bool Regulate()
        {
            if (!kept.AutoTemp)
            {
                return false;
            }
            var fan = temperature >= kept.AutoTempThreshold || (kept.FanEnabled && temperature >= kept.AutoTempThreshold - 1);
            var changed = fan != kept.FanEnabled;
            kept.FanEnabled = fan;
            return changed;
        }

        /// <summary>At each new minute of the week, runs the on and off schedules due then.</summary>
        bool RunSchedules()
        {
            if (kept.ClockSetAt == null)
            {
                return false;
            }
            var minute = (int)(Clock() / 60);
            var first = lastMinute < 0;
            if (minute == lastMinute)
            {
                return false;
            }
            lastMinute = minute;
            var changed = false;
            for (int slot = 0; slot < 7 && !first; slot++)
            {
                var on = kept.OnTimers[slot];
                if (Due(on, minute))
                {
                    kept.MotorEnabled = true;
                    kept.MotorSpeed = on[16] != 0 ? on[16] : kept.MotorSpeed;
                    if (Product == Products.Breez && on[17] != 0)
                    {
                        kept.AutoTemp = true;
                        kept.AutoTempThreshold = on[17];
                    }
                    kept.FanEnabled |= Product == Products.Breez && on[17] == 0 && on[18] != 0;
                    kept.FanSpeed = Product == Products.Breez && on[18] != 0 ? on[18] : kept.FanSpeed;
                    changed = true;
                }
                if (Due(kept.OffTimers[slot], minute))
                {
                    PowerOff();
                    changed = true;
                }
            }
            return changed;
        }

        static bool Due(byte[] timer, int minute)
        {
            return Enumerable.Range(0, 7).Any(day => ((timer[1] >> day) & 1) == 1 && BitConverter.ToUInt16(timer, 2 + 2 * day) % MinutesPerWeek == minute);
        }

        /// <summary>Seconds since Sunday 00:00 by the clock SyncTime set.</summary>
        uint Clock()
        {
            return kept.ClockSetAt == null ? 0 : (uint)((kept.Clock + (long)(DateTime.UtcNow - kept.ClockSetAt.Value).TotalSeconds) % (MinutesPerWeek * 60));
        }

        /// <summary>Kept per slot as the Pro layout: [slot, mask, 7 x u16 minutes since Sunday, setting1, setting2, setting3].</summary>
        static void StoreTimers(byte[][] timers, byte[] payload)
        {
            // 15 bytes: the plain layout for slot 0; 17 bytes: the V5 layout (slot 0, without settings 2 and 3).
            var timer = payload.Length == 15 ? new byte[] { 0 }.Concat(payload).ToArray() : payload;
            if (timer.Length >= 16 && timer[0] < 7)
            {
                timers[timer[0]] = timer.Concat(new byte[3]).Take(19).ToArray();
            }
        }

        void Schedules(List<(Guid, byte[])> outbox)
        {
            // Up to V4 the slot 0 schedule in the plain layout; above, all seven slots in the Pro layout.
            var plain = kept.Firmware <= FirmwareVersions.V4;
            foreach (var (code, timers) in new[] { (BluegigaResponseCommand.SendOnSchedule, kept.OnTimers), (BluegigaResponseCommand.SendOffSchedule, kept.OffTimers) })
            {
                foreach (var timer in plain ? timers.Take(1) : timers)
                {
                    outbox.Add((ResponseCharacteristic, Frame(code, plain ? timer.Skip(1).Take(15).ToArray() : timer)));
                }
            }
        }

        byte[] OtherSettings()
        {
            var frame = new byte[13];
            frame[0] = (byte)BluegigaResponseCommand.SendOtherSettings;
            frame[1] = (byte)(kept.SmartPlug ? 1 : 0);
            frame[2] = (byte)(kept.TimeZone != null ? 1 : 0);
            frame[3] = (byte)(kept.RealTimeSynced ? 1 : 0);
            frame[4] = kept.TimerHour;
            frame[5] = kept.TimerMinute;
            BitConverter.GetBytes(TimeRemaining()).CopyTo(frame, 6);
            frame[10] = kept.LastPowered;
            frame[11] = (byte)(kept.AutoTemp ? 1 : 0);
            frame[12] = kept.AutoTempThreshold;
            return frame;
        }

        /// <summary>The status frame as BluetoothModule.UpdateStatusFrame reads it for this product and firmware.</summary>
        byte[] StatusFrame()
        {
            var product = Product;
            var length = product == Products.Pro || product == Products.Breez || (product == Products.Original && kept.Firmware >= FirmwareVersions.V3) ? 20
                : product == Products.Original && kept.Firmware <= FirmwareVersions.V1 ? 12 : 16;
            var frame = new byte[length];
            frame[10] = (byte)(passwordAccepted ? 1 : 0);
            if (product == Products.Moon)
            {
                frame[0] = (byte)(kept.MotorEnabled ? 1 : 0);
                frame[1] = kept.Volume;
                frame[2] = kept.Tone;
                return frame;
            }
            frame[0] = kept.MotorSpeed;
            frame[1] = (byte)(kept.MotorEnabled ? 1 : 0);
            if (product == Products.Button)
            {
                frame[2] = kept.Tone;
            }
            else if (product == Products.Breez)
            {
                frame[3] = kept.FanSpeed;
                frame[4] = (byte)(kept.FanEnabled ? 1 : 0);
            }
            else
            {
                BitConverter.GetBytes(TimeRemaining()).CopyTo(frame, 4);
                frame[8] = kept.TimerHour;
                frame[9] = kept.TimerMinute;
            }
            if (length >= 16)
            {
                frame[11] = (byte)(kept.ClockSetAt != null ? 1 : 0);
                BitConverter.GetBytes(Clock()).CopyTo(frame, 12);
            }
            if (length >= 20)
            {
                frame[16] = (byte)(kept.Nightlight[0] != 0 && kept.Nightlight[1] != 0 ? 1 : 0);
                frame[17] = kept.Nightlight[1];
                frame[18] = kept.Nightlight[2];
                frame[19] = kept.Nightlight[0];
            }
            return frame;
        }

        uint TimeRemaining()
        {
            return kept.TimerEnd == null ? 0 : (uint)Math.Max(0, Math.Ceiling((kept.TimerEnd.Value - DateTime.UtcNow).TotalSeconds));
        }

        static byte[] Frame(BluegigaResponseCommand code, byte[] body)
        {
            return new[] { (byte)code }.Concat(body).ToArray();
        }

        static byte[][] EmptyTimers()
        {
            return Enumerable.Range(0, 7).Select(slot => new byte[] { (byte)slot }.Concat(new byte[18]).ToArray()).ToArray();
        }

        void Send(List<(Guid Characteristic, byte[] Value)> outbox)
        {
            foreach (var message in outbox)
            {
                Notify(message.Characteristic, message.Value);
            }
        }

        void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(KeptFile));
            File.WriteAllText(KeptFile, JsonConvert.SerializeObject(kept, Formatting.Indented));
        }
    }
}
