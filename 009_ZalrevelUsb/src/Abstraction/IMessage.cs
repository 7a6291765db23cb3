using System.ComponentModel;
using Zalrevel.Helpers.Logging;

namespace Zalrevel.Usb.Abstraction
{
    /// <summary>
    /// These are the properties that allow constructing a body and sending it to a message
    /// </summary>
    public interface IMessage : INotifyPropertyChanged, ILoggableObject
    {
        /// <summary>
        /// Holds the command-specific payload only. The header, CRC, COBS encoding and framing are
        /// built from it.
        /// </summary>
        byte[] Parameters { get; }

        byte[] Header { get; }
        byte[] MessageContent { get; }
        /// <summary>
        /// Crc16Bytes and Crc16Full are exposed separately. Crc16Full is named for the complete CRC
        /// and Crc16Bytes for its bytes.
        /// </summary>
        byte[] Crc16Bytes { get; }
        byte[] Crc16Full { get; }
        byte[] CobsEncoded { get; }
        byte[] Framed { get; }
   }
}
