// Stand-in for the room around the phone: the devices nearby (from the devices list), registered with
// the Bluetooth radio stand-in, and the sound they make for the microphone stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Plugin.BLE;

namespace JalviFen.Devices
{
    public static class Room
    {
        static List<SimulatedDevice> devices = new List<SimulatedDevice>();

        public static IReadOnlyList<SimulatedDevice> Devices => devices;

        /// <summary>dB the devices in range add to the room (their energies summed); 0 when all are silent.</summary>
        public static double SoundLevel
        {
            get
            {
                var energy = devices.Where(d => d.InRange && d.SoundLevel > 0).Sum(d => Math.Pow(10, d.SoundLevel / 10));
                return energy > 0 ? 10 * Math.Log10(energy) : 0;
            }
        }

        /// <summary>
        /// Reads the devices list (path, else JALVIFEN_DEVICES, else the devices.json beside this assembly),
        /// restores each device's kept state and puts the devices in the air instead of the ones loaded before.
        /// </summary>
        public static void Load(string path = null)
        {
            path = path ?? Environment.GetEnvironmentVariable("JALVIFEN_DEVICES");
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(Path.GetDirectoryName(typeof(Room).Assembly.Location), "devices.json");
            }
            var list = JsonConvert.DeserializeObject<List<DeviceSettings>>(File.ReadAllText(path), new StringEnumConverter());
            var loaded = list.Select(settings => new SimulatedDevice(settings)).ToList();
            foreach (var device in devices)
            {
                device.SetInRange(false);
                device.Stop();
            }
            lock (CrossBluetoothLE.Peripherals)
            {
                CrossBluetoothLE.Peripherals.RemoveAll(p => devices.Contains(p));
                CrossBluetoothLE.Peripherals.AddRange(loaded);
            }
            devices = loaded;
        }
    }
}
