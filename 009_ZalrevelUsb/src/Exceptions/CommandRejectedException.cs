/*
 * Carries a device's command-rejected reply as an exception, optionally together with the message
 * that was rejected.
 */
using System;
using Zalrevel.Usb.Messages;
using Zalrevel.Usb.Messages.Replies;

namespace Zalrevel.Usb.Exceptions
{
    public class CommandRejectedException : Exception
    {
        /// <summary>
        /// The base Exception is built without a message, so Message holds the default text, and
        /// RejectedMessage stays null with this constructor.
        /// </summary>
        public CommandRejectedException(RplCommandRejected rplCommandRejected)
        {
            RplCommandRejected = rplCommandRejected;
        }

        public CommandRejectedException(RplCommandRejected rplCommandRejected, Message rejectedMessage)
        {
            RplCommandRejected = rplCommandRejected;
            RejectedMessage = rejectedMessage;
        }

        public RplCommandRejected RplCommandRejected { get; }
        public Message RejectedMessage { get; }
    }
}
