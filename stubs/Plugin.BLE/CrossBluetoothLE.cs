// Stand-in for Plugin.BLE 2.1.x (Plugin.BLE.CrossBluetoothLE): the phone's Bluetooth radio. The
// devices in the air are the Peripherals registered here; SetRadio is the phone's bluetooth off/on.
using System;
using System.Collections.Generic;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        static readonly Lazy<BluetoothLE> current = new Lazy<BluetoothLE>(() => new BluetoothLE());

        public static IBluetoothLE Current => current.Value;

        /// <summary>Stand-in only: the simulated devices in the air (lock it to change it).</summary>
        public static List<Peripheral> Peripherals { get; } = new List<Peripheral>();

        /// <summary>Stand-in only: switches the phone's Bluetooth radio on or off.</summary>
        public static void SetRadio(bool on)
        {
            current.Value.SetState(on ? BluetoothState.On : BluetoothState.Off);
        }

        internal static Adapter Air => current.Value.Air;
    }

    internal class BluetoothLE : IBluetoothLE
    {
        public BluetoothLE()
        {
            Air = new Adapter(this);
        }

        public event EventHandler<BluetoothStateChangedArgs> StateChanged;

        public BluetoothState State { get; private set; } = BluetoothState.On;
        public bool IsOn => State == BluetoothState.On;
        public IAdapter Adapter => Air;
        internal Adapter Air { get; }

        internal void SetState(BluetoothState state)
        {
            if (State == state)
            {
                return;
            }
            State = state;
            Air.Raise(() => StateChanged?.Invoke(this, new BluetoothStateChangedArgs(state)));
            if (IsOn)
            {
                Air.AdvertiseAll();
            }
            else
            {
                Air.DropAll("Bluetooth is off");
            }
        }
    }
}
