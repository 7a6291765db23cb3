/*
 * Immutable event data carrying the Zalrevel.Ble device an event refers to, fixed once by the
 * constructor.
 */
using System;

namespace SkillReporter.Core.Infrastructure.Events
{
    public class ConnectedDeviceEventArgs : EventArgs
    {
        public Zalrevel.Ble.Device BleDevice { get; }

        public ConnectedDeviceEventArgs(Zalrevel.Ble.Device device)
        {
            BleDevice = device;
        }
    }
}
