// Stand-in for Plugin.BLE 2.1.x (Plugin.BLE.Abstractions): the value types the app uses.

namespace Plugin.BLE.Abstractions
{
    public enum AdvertisementRecordType
    {
        ManufacturerSpecificData = 0xFF,
    }

    public class AdvertisementRecord
    {
        public AdvertisementRecord(AdvertisementRecordType type, byte[] data)
        {
            Type = type;
            Data = data;
        }

        public AdvertisementRecordType Type { get; }
        public byte[] Data { get; }
    }

    public struct ConnectParameters
    {
        /// <summary>
        /// Both arguments are ignored in this stub, unlike Plugin.BLE, which keeps them as
        /// AutoConnect and ForceBleTransport for the connect call.
        /// </summary>
        public ConnectParameters(bool autoConnect = false, bool forceBleTransport = false)
        {
        }
    }

    public enum ConnectionInterval
    {
        Normal = 0,
        High = 1,
        Low = 2,
    }

    public enum CharacteristicWriteType
    {
        Default,
        WithResponse,
        WithoutResponse,
    }
}
