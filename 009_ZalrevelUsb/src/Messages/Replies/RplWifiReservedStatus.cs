/*
 * Reads a WiFiReservedState from parameter offset 0, and ToString appends it to the base text.
 */
using Zalrevel.Helpers;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Replies
{
    public sealed class RplWifiReservedStatus : ReplyMessage
    {
        public WiFiReservedState WiFiReservedState => Parameters.ToEnum<WiFiReservedState>(0);

        #region Overrides of Object

        public override string ToString()
        {
            return $"{base.ToString()} | {WiFiReservedState}";
        }
        #endregion
    }
}
