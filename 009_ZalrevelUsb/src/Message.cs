using Zalrevel.Helpers;
using Zalrevel.Helpers.Logging;
using Zalrevel.Usb.Abstraction;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalrevel.Usb
{
    /// <summary>
    /// Represents a message to the Zalrevel device (Ask) or response from the device (Answer).
    /// </summary>
    public abstract class Message : Zalrevel.Helpers.BindableObject, Abstraction.IMessage
    {
        /// <summary>
        /// Any additional parameters to the message (that are not part of the standard message header). Differs per message type.
        /// </summary>
        public virtual byte[] Parameters { get; protected set; }

        /// <summary>
        /// First four bytes of the message. First byte is messageId, second and third reserved, fourth is crc16 of the first three.
        /// </summary>
        public virtual byte[] Header { get; protected set; }

        /// <summary>
        /// The message content that is CRC checked and encoded using the Cobs algorithm to be able to tell the length of the packet when receiving it.
        /// </summary>
        public virtual byte[] MessageContent { get { return new ByteArrayBuilder().Append(Header).Append(Parameters).ToByteArray(); } internal set  {
                // The first four bytes become the header and the rest the parameters; input
                // shorter than four bytes leaves Parameters empty.
                Header = value.Take(4).ToArray();
                Parameters = value.Skip(4).ToArray();
            } }

        /// <summary>
        /// Cyclic Redundancy Checksum (http://en.wikipedia.org/wiki/Cyclic_redundancy_check) of message is appended to the communication to ensure integrity of the data across the channel.
        /// </summary>
        public byte[] Crc16Bytes { get { return Helpers.MessageTools.GetCrc16(this.MessageContent); } }

        /// <summary>
        /// The entire message that contains message content and crc16
        /// </summary>
        public byte[] Crc16Full { get { return new ByteArrayBuilder().Append(MessageContent).Append(Crc16Bytes).ToByteArray(); } }

        /// <summary>
        /// The message that is COBS framed.
        /// </summary>
        public byte[] CobsEncoded { get { return Helpers.MessageTools.CobsEncode(Crc16Full); } }

        /// <summary>
        /// The bytes the messages encodes to when sent over the serial comm port.
        /// </summary>
        public byte[] Framed { get { return EnsureZeroFrame(this.CobsEncoded); } }

        public override string ToString()
        {
            return $"{this.Header.ToDebugString()} | {this.Parameters.ToDebugString()}";
        }

        /// <summary>
        /// A zero is added at the start and at the end unless one is already there, so each frame
        /// is delimited by zero bytes on both sides. An empty input becomes two zeros.
        /// </summary>
        private static byte[] EnsureZeroFrame(byte[] message)
        {
            var res = new List<byte>();
            if (message.FirstOrDefault() != 0)
            {
                res.Add(0);
            }
            res.AddRange(message);
            if (res.LastOrDefault() != 0)
            {
                res.Add(0);
            }
            return res.ToArray();
        }

        public static Message FromRawArray(byte[] rawArray)
        {
            // A null input returns null rather than throwing.
            if (rawArray == null)
            {
                return null;
            }
            var decoded = Helpers.MessageTools.CobsDecode(rawArray);
            // At least six bytes are needed: a four-byte header and the two-byte CRC. Shorter
            // input is logged and dropped.
            if (decoded.Length < 6)
            {
                Logger.Error($"MessageToShort (<6) : {decoded.ToDebugString()}, raw");
                return null;
            }
            // The last two decoded bytes are the CRC-16; everything before them is header plus
            // parameters. A 10-byte decode gives 8 content bytes and 2 CRC bytes.
            var messageContent = decoded.Take(decoded.Length - 2).ToArray();
            var receivedCrc = decoded.Skip(decoded.Length - 2).Take(2).ToArray();

            Message msg = null;
            // First bytes above 0x80 are parsed as replies, all others as sensor packets; 0x80
            // itself therefore goes to the sensor path.
            if (messageContent.First() > 0x80)
            {
                msg = Messages.ReplyMessage.FromByteArray(messageContent);
            }
            else
            {
                msg = Messages.SensorMessage.FromByteArray(messageContent);
            }
            // The CRC is recomputed from the parsed message, so it must equal the received bytes
            // exactly. Depending on configuration, a mismatch either drops the message or throws.
            if (!msg.Crc16Bytes.SequenceEqual(receivedCrc))
            {
                msg.Error($"Crc16 Mismatch in {decoded.ToDebugString()}", "DeviceIO");
                msg.Info($"(1) Crc16 calculated for {msg.MessageContent.ToDebugString()} is {msg.Crc16Bytes.ToDebugString()}", "DeviceIO");
                msg.Info($"(2) Crc16 received for {messageContent.ToDebugString()} is {receivedCrc.ToDebugString()}", "DeviceIO");
                if (Configuration.Instance.IgnoreMessagesWithFaultyCrc)
                    return null;
                throw new Exception($"Crc16 Mismatch in {decoded.ToDebugString()} | (1) Crc16 calculated for {msg.MessageContent.ToDebugString()} is {msg.Crc16Bytes.ToDebugString()}) | (2) Crc16 received for {messageContent.ToDebugString()} is {receivedCrc.ToDebugString()}");
            }
            return msg;
        }
    }
}
