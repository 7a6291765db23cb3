/*
 * Decodes a version reply by reading fixed byte offsets of Parameters each time a property is
 * read, with nothing cached. Each Version is assembled with the higher-offset byte as the major
 * part and the lower one as the minor part. MainFirmwareVersion also takes a four-byte build
 * number from offset 12 and a revision from offset 11. DeviceType turns the variant byte at offset
 * 9 into a device type through the ZalrevelConstants lookup map.
 */
using Zalrevel.Helpers;
using Zalrevel.Usb.Constants;
using Zalrevel.Usb.Constants.Enums;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;
using System;

namespace Zalrevel.Usb.Messages.Replies
{
    public sealed class RplVersionInfo : ReplyMessage
    {
        // Type of manikin
        public ManikinType ManikinType => Parameters.ToEnum<ManikinType>(0);

        // The messaging protocol version
        public Version ComProtocolVersion => new Version(Parameters.ToByte(2), Parameters.ToByte(1));

        // The board ID 
        public byte BoardAssemblyId => Parameters.ToByte(3);

        // The board ID 
        public byte BoardLayoutId => Parameters.ToByte(4);

        // The primary firmware of the manikin
        public Version MainFirmwareVersion => new Version(Parameters.ToByte(6), Parameters.ToByte(5), Parameters.ToInt32(12), Parameters.ToByte(11));

        // The secondary firmware of the mabikin
        public Version BootLoaderVersion => new Version(Parameters.ToByte(8), Parameters.ToByte(7));

        // The variant of the mabikin
        public ManikinVariant DeviceVariant => (ManikinVariant)Parameters.ToByte(9);

        // The zalrevel usb device type
        public ZalrevelDeviceType DeviceType
        {
            get
            {
                // The key check comes first so that variant bytes missing from the map yield
                // Unknown instead of reaching the indexer.
                if (!ZalrevelConstants.ZalrevelUsbDeviceVariantMap.ContainsKey((byte)DeviceVariant))
                {
                    return ZalrevelDeviceType.Unknown;
                }
                return ZalrevelConstants.ZalrevelUsbDeviceVariantMap[(byte)DeviceVariant];
            }
        }

        #region Rfid

        // The secondary firmware of the rfid reader
        public Version RfidFirmwareVersion => new Version(Parameters.ToByte(18), Parameters.ToByte(17), 0, Parameters.ToByte(19));
        #endregion

        #region Guides

        /// <summary>
        /// Major comes from offset 21 and minor from offset 20, the same two bytes that
        /// IsSkillGuideConnected tests. For example, byte 20 = 4 and byte 21 = 2 give 2.4.
        /// </summary>
        public Version SkillGuideFirmwareVersion => new Version(Parameters.ToByte(21), Parameters.ToByte(20));

        /// <summary>
        /// Both bytes zero means no guide is reported, and SkillGuideFirmwareVersion then reads
        /// 0.0; any nonzero byte counts as connected.
        /// </summary>
        public bool IsSkillGuideConnected => Parameters.ToByte(20) != 0 || Parameters.ToByte(21) != 0;

        /// <summary>
        /// Passes AedType.None to the helper as the fallback value for offset 22.
        /// </summary>
        public AedType AedType => Parameters.ToEnumOrDefault<AedType>(22, AedType.None);

        #endregion

        #region Overrides of Object
        public override string ToString()
        {
            // Prints only the manikin type, variant and main firmware version; the other decoded
            // fields are left out of the text.
            return
                $"{base.ToString()} | ManikinType={ManikinType} | DeviceVariant={DeviceVariant} | MainFirmwareVersion={MainFirmwareVersion}";
        }
        #endregion
    }
}
