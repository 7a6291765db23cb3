/*
 * Reads a jaw thrust flag from parameter offset 0, which ToString shows as Jaw thrust or No Jaw
 * thrust after the base text.
 */
using System;
using Zalrevel.Helpers;

namespace Zalrevel.Usb.Messages.Replies
{
    public sealed class RplVentJawThrustEv : ReplyMessage
    {
        #region Overrides of Object
        public override string ToString()
        {
            return $"{base.ToString()} | {(StateJawThrust ? "Jaw thrust" : "No Jaw thrust")}";
        }
        #endregion

        // State of Jaw thrust  Yes or false
        public bool StateJawThrust =>Parameters.ToBoolean( 0);
    }
}
