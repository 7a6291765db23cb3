/*
 * Compares list items by Bluetooth signal strength, returning 0 when x should stay ahead of y and
 * 1 otherwise, so it never returns a negative value.
 */
using System.Collections.Generic;
using SkillReporter.Core.Presentation.ViewModels.Base.Items;
using SkillReporter.Core.Presentation.ViewModels.Devices.Items;

namespace SkillReporter.Core.Comparers
{
    public class DeviceSignalStrenghComparer : IComparer<BaseItemViewModel>
    {
        public int Compare(BaseItemViewModel x, BaseItemViewModel y)
        {
            if (!(x is BleDeviceItemViewModel x1) || !(y is BleDeviceItemViewModel y1))
            {
                if (x is BleDeviceItemViewModel)
                    return 0;

                return 1;
            }

            // If either side has no BleDevice, the lifted comparison is false and yields 1; for
            // example, -50 dBm against -70 dBm gives 0.
            return x1.Device.BleDevice?.SignalStrengthDbm > y1.Device.BleDevice?.SignalStrengthDbm ? 0 : 1;
        }
    }
}
