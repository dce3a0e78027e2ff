// Stand-in for Plugin.BLE 2.1.x (Plugin.BLE.Abstractions.Exceptions).
using System;

namespace Plugin.BLE.Abstractions.Exceptions
{
    public class DeviceConnectionException : Exception
    {
        /// <summary>
        /// Takes only a message; Plugin.BLE's also takes the device's id and name.
        /// </summary>
        public DeviceConnectionException(string message) : base(message)
        {
        }
    }

    public class CharacteristicReadException : Exception
    {
        public CharacteristicReadException(string message) : base(message)
        {
        }
    }
}
