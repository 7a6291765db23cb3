/*
 * Builds the Wi-Fi configuration command: either a read with just CommandType, or a modify
 * carrying channel, authentication, WLAN type, two flags and four strings. Fixed-size fields come
 * first and the strings last. Each string is written with AppendInAscii followed by a '\0'
 * character, so the strings are separated by terminators rather than length prefixes.
 */
using System;
using Zalrevel.Helpers;
using Zalrevel.Usb.Abstraction;
using Zalrevel.Usb.Constants.Enums;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Commands
{
    public sealed class CmdWifiConfiguration : CommandMessage
    {
        public override MessageId MessageId => MessageId.CMD_WIFI_CONFIGURATION;

        /// <summary>
        /// Leaves CommandType at its enum default and all four strings null.
        /// </summary>
        public CmdWifiConfiguration()
        {
        }

        public CmdWifiConfiguration(byte wifiChannel,
                                    WifiAuthentication wiFiAuthentication,
                                    WlanType wlanType,
                                    bool hiddenSsid,
                                    bool useDhcp,
                                    string ssid,
                                    string passPhrase,
                                    string ipAddress,
                                    string netMask)
        {
            WifiChannel = wifiChannel;
            WiFiAuthentication = wiFiAuthentication;
            WlanType = wlanType;
            HiddenSsid = hiddenSsid;
            UseDhcp = useDhcp;
            Ssid = ssid;
            PassPhrase = passPhrase;
            IpAddress = ipAddress;
            NetMask = netMask;

            CommandType = CommandTypeReadOrModify.Modify;
        }

        public CommandTypeReadOrModify CommandType { get; }
        /// <summary>
        /// Non-Read values, including unexpected ones, produce the full payload, with fields in the
        /// same order as the constructor parameters. IpAddress and NetMask are written even when
        /// UseDhcp is true.
        /// </summary>
        public override byte[] Parameters => CommandType switch
        {
            CommandTypeReadOrModify.Read => new ByteArrayBuilder()
                .Append(CommandType)
                .ToByteArray(),

            _ => new ByteArrayBuilder()
                .Append(CommandType)
                .Append(WifiChannel)
                .Append(WiFiAuthentication)
                .Append(WlanType)
                .Append(HiddenSsid)
                .Append(UseDhcp)
                .AppendInAscii(Ssid).Append('\0')
                .AppendInAscii(PassPhrase).Append('\0')
                .AppendInAscii(IpAddress).Append('\0')
                .AppendInAscii(NetMask).Append('\0')
                .ToByteArray()
        };

        public byte WifiChannel { get; }
        public WifiAuthentication WiFiAuthentication { get; }
        public WlanType WlanType { get; }
        public bool HiddenSsid { get; }
        public bool UseDhcp { get; }
        public string Ssid { get; }
        /// <summary>
        /// The passphrase is held and written to Parameters exactly as given; only ToString hides
        /// it.
        /// </summary>
        public string PassPhrase { get; }
        public string IpAddress { get; }
        public string NetMask { get; }

        public override DeviceState[] ManikinStatesFilter => new[] { DeviceState.IDLE, DeviceState.OPER, DeviceState.STANDALONE };

        /// <summary>
        /// PassPhrase is printed as *** so this output never contains the passphrase, while the
        /// other settings are shown in clear. Values other than Read and Modify throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public override string ToString() => CommandType switch
        {
            CommandTypeReadOrModify.Read => $"{base.ToString()} | {CommandType}",

            CommandTypeReadOrModify.Modify => $"{base.ToString()} | {CommandType} | " +
                                              $"WifiChannel={WifiChannel} | {WiFiAuthentication} | {WlanType} | " +
                                              $"HiddenSsid={HiddenSsid} | UseDhcp={UseDhcp} | Ssid={Ssid} | " +
                                              $"PassPhrase=*** | IpAddress={IpAddress} | NetMask={NetMask}",
            _ => throw new ArgumentOutOfRangeException()
        };
    }
}
