/*
 * Base for messages sent from the PC to the device; each subclass supplies its message id, from
 * which the header is rebuilt on every read. The default state filter lists all eight device
 * states, and subclasses may override it.
 */
using Zalrevel.Helpers;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;
using System.Linq;


namespace Zalrevel.Usb.Messages
{
    /// <summary>
    /// A command message is a packet that is sent from the PC to the Zalrevel device. Handshake that initiates communication
    /// is a command message.
    /// </summary>
    public abstract class CommandMessage : Message
    {
        /// <summary>
        /// Indicates what kind of command message this is.
        /// </summary>
        public abstract Usb.Messages.CommunicationObjects.Enums.MessageId MessageId { get; }

        public virtual Usb.Messages.CommunicationObjects.Enums.DeviceState[] ManikinStatesFilter
        {
            get { return new Usb.Messages.CommunicationObjects.Enums.DeviceState[] { Usb.Messages.CommunicationObjects.Enums.DeviceState.IDLE, Usb.Messages.CommunicationObjects.Enums.DeviceState.INIT, Usb.Messages.CommunicationObjects.Enums.DeviceState.OPER, Usb.Messages.CommunicationObjects.Enums.DeviceState.ERROR, Usb.Messages.CommunicationObjects.Enums.DeviceState.CONFIG, Usb.Messages.CommunicationObjects.Enums.DeviceState.UNKNOWN, Usb.Messages.CommunicationObjects.Enums.DeviceState.SHUTDOWN, Usb.Messages.CommunicationObjects.Enums.DeviceState.STANDALONE }; }
        }

        public override byte[] Header
        {
            // Adding 128 to the id marks a command, e.g. id 5 gives first byte 133 (0x85),
            // followed by three zero bytes; values stored through the setter are not read back
            // here.
            get { return new ByteArrayBuilder().Append((byte)(((byte)MessageId) + 128)).Append((byte)0x0).Append((byte)0x0).Append((byte)0x0).ToByteArray(); }
            protected set
            {
                base.Header = value;
            }
        }

        #region Overrides

        public override string ToString()
        {
            if (Parameters != null && Parameters.Any())
            {
                // A lone parameter equal to the id's bitwise complement is left out of the text,
                // e.g. id 5 with the single parameter 0xFA prints only the id.
                if (Parameters.Length > 1 || Parameters.FirstOrDefault() != (byte)~(byte)this.MessageId)
                {
                    return $"{MessageId} | {Parameters.ToDebugString()}";
                }
            }

            return $"{MessageId}";
        }
        #endregion
    }


}
