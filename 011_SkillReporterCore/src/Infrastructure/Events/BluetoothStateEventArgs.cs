/*
 * Immutable event data reporting whether Bluetooth was switched on (true) or off (false).
 */
using System;

namespace SkillReporter.Core.Infrastructure.Events
{
    public class BluetoothStateEventArgs : EventArgs
    {
        public bool IsTurnOn { get; }

        public BluetoothStateEventArgs(bool isTurnOn)
        {
            IsTurnOn = isTurnOn;
        }
    }
}
