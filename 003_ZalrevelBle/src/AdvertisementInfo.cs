using System;
using System.Linq;
using System.Text;
using Android.Bluetooth.LE;
using Zalrevel.Ble.Constants.Enums;

namespace Zalrevel.Ble
{
    /// <summary>
    /// One advertisement heard from a peripheral. ManufacturerData holds the manufacturer specific
    /// data after its AD type: company id (2 bytes), device type, status, then the packet the
    /// AdvertisedLittleInfo / AdvertisedAedInfo parsers read from index 3 on.
    /// </summary>
    public class AdvertisementInfo
    {
        /// <summary>Bluetooth SIG company id of the maker's peripherals.</summary>
        public const ushort ZalrevelCompanyId = 0x0FA2;

        public string BluetoothAddress { get; private set; }

        public string DeviceName { get; private set; }

        public int Rssi { get; private set; }

        public byte[] ManufacturerData { get; private set; } = new byte[0];

        public Manufacturers Manufacturer { get; private set; }

        public ZalrevelDeviceType DeviceType { get; private set; }

        public DateTime ReceivedAt { get; private set; }

        internal static AdvertisementInfo From(ScanResult scanResult)
        {
            var info = new AdvertisementInfo
            {
                BluetoothAddress = scanResult.Device.Address,
                Rssi = scanResult.Rssi,
                ReceivedAt = DateTime.UtcNow,
            };

            // AD structures: length, type, data (length counts the type byte).
            var bytes = scanResult.ScanRecord?.GetBytes() ?? new byte[0];
            for (var i = 0; i + 1 < bytes.Length && bytes[i] > 0 && i + 1 + bytes[i] <= bytes.Length; i += bytes[i] + 1)
            {
                var data = bytes.Skip(i + 2).Take(bytes[i] - 1).ToArray();
                switch (bytes[i + 1])
                {
                    case 0x08:
                    case 0x09:
                        info.DeviceName = Encoding.UTF8.GetString(data);
                        break;
                    case 0xFF:
                        info.ManufacturerData = data;
                        break;
                }
            }

            if (info.ManufacturerData.Length >= 3 && (info.ManufacturerData[0] | info.ManufacturerData[1] << 8) == ZalrevelCompanyId)
            {
                info.Manufacturer = Manufacturers.Zalrevel;
                info.DeviceType = (ZalrevelDeviceType)info.ManufacturerData[2];
            }

            return info;
        }
    }
}
