// Stand-in for Plugin.BLE 2.1.x (Plugin.BLE.Abstractions.Exceptions).
using System;

namespace Plugin.BLE.Abstractions.Exceptions
{
    public class DeviceConnectionException : Exception
    {
        public DeviceConnectionException(Guid deviceId, string deviceName, string message) : base(message)
        {
            DeviceId = deviceId;
            DeviceName = deviceName;
        }

        public Guid DeviceId { get; }
        public string DeviceName { get; }
    }

    public class CharacteristicReadException : Exception
    {
        public CharacteristicReadException(string message) : base(message)
        {
        }
    }
}
