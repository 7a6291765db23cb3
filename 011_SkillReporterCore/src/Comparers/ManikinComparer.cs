using System.Collections.Generic;
using SkillReporter.Core.Models.Devices;

namespace SkillReporter.Core.Comparers
{
    public class ManikinComparer : IEqualityComparer<ZalrevelDevice>
    {
        public bool Equals(ZalrevelDevice x, ZalrevelDevice y)
        {
            // A device with neither a wireless nor a cable connection is equal only to the same
            // reference.
            if (x == y)
                return true;

            if (x == null || y == null)
                return false;

            if (x.BleDevice == null && x.UsbDevice == null)
                return false;

            if (y.BleDevice == null && y.UsbDevice == null)
                return false;

            // The wireless identifier decides when either device has one. Otherwise cable identifiers are
            // matched, and a missing identifier on both sides counts as a match.
            if (x.BleDevice == null && y.BleDevice == null)
                return x.UsbDevice?.Id == y.UsbDevice?.Id;

            return x.BleDevice?.Id == y.BleDevice?.Id;
        }

        public int GetHashCode(ZalrevelDevice device)
        {
            // Null hashes to 0, as does a device with no connection.
            if (device == null)
                return 0;

            if (device.BleDevice == null)
                return device.UsbDevice == null ? 0 : device.UsbDevice.GetHashCode();

            return device.BleDevice.GetHashCode();
        }
    }
}
