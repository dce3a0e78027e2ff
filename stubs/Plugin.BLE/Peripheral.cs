// Stand-in only (no Plugin.BLE counterpart): a BLE device in the air, the other end of the radio.
// Simulated devices derive from it and are registered in CrossBluetoothLE.Peripherals.
using System;
using System.Collections.Generic;

namespace Plugin.BLE
{
    public abstract class Peripheral
    {
        protected Peripheral(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; }
        public abstract string Name { get; }
        public int Rssi { get; set; } = -60;
        public bool InRange { get; private set; } = true;

        /// <summary>Manufacturer-specific advertisement data, company id first; null for none.</summary>
        public abstract byte[] ManufacturerData { get; }

        /// <summary>The GATT table: each service's Guid with its characteristics' Guids.</summary>
        public abstract IReadOnlyDictionary<Guid, Guid[]> Services { get; }

        /// <summary>Bytes the phone wrote to one of the characteristics.</summary>
        protected internal abstract void OnWrite(Guid characteristic, byte[] value);

        protected internal virtual void OnConnected()
        {
        }

        protected internal virtual void OnDisconnected()
        {
        }

        /// <summary>Sends a notification to the phone, if it subscribed to the characteristic.</summary>
        protected void Notify(Guid characteristic, byte[] value)
        {
            CrossBluetoothLE.Air.Notify(this, characteristic, value);
        }

        /// <summary>Drops the link from the device's side (reboot, power off); the phone sees it lost.</summary>
        protected void LoseConnection(string reason)
        {
            CrossBluetoothLE.Air.Drop(this, reason);
        }

        /// <summary>Moves the device out of or back into the phone's range.</summary>
        public void SetInRange(bool inRange)
        {
            InRange = inRange;
            if (inRange)
            {
                CrossBluetoothLE.Air.Advertise(this);
            }
            else
            {
                LoseConnection("Device out of range");
            }
        }
    }
}
