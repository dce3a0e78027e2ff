using System;

namespace JalviFen.Modules
{
    /// <summary>
    /// Carries the status frame just applied by BluetoothModule.
    /// </summary>
    public class PrirozoStatusUpdatedEventArgs : EventArgs
    {
        public BluetoothModule.StatusFrameObject StatusUpdate { get; }

        public PrirozoStatusUpdatedEventArgs(BluetoothModule.StatusFrameObject statusUpdate)
        {
            StatusUpdate = statusUpdate;
        }
    }
}
