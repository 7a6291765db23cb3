/*
 * Reads a WiFiConfigurationState from parameter offset 0 and a raw data byte from offset 1;
 * ToString prints both after the base text.
 */
using Zalrevel.Helpers;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Replies
{
    public sealed class RplWifiConfiguration : ReplyMessage
    {
        public WiFiConfigurationState WifiConfigurationState => Parameters.ToEnum<WiFiConfigurationState>(0);

        public byte Data => Parameters.ToByte(1);

        #region Overrides of Object

        public override string ToString()
        {
            return $"{base.ToString()} | {WifiConfigurationState} | {Data}";
        }
        #endregion
    }
}
