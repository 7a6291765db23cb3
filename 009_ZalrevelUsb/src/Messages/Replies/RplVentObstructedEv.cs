/*
 * Exposes the byte at parameter offset 0 as the obstructed airway peak pressure, which ToString
 * prints with a Pa suffix.
 */
using System;
using Zalrevel.Helpers;

namespace Zalrevel.Usb.Messages.Replies
{
    public sealed class RplVentObstructedEv : ReplyMessage
    {
        #region Overrides of Object
        public override string ToString()
        {
            return $"{base.ToString()} | {AirwayObstructedPeakPressure} Pa";
        }
        #endregion

        // Peak pressure of the obstructed airway
        public byte AirwayObstructedPeakPressure => Parameters.ToByte(0);
    }
}
