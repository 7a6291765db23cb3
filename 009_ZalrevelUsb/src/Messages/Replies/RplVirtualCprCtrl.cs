/*
 * Reads an enabled flag from parameter offset 0, which ToString shows as Enabled or Disabled.
 */
using Zalrevel.Helpers;

namespace Zalrevel.Usb.Messages.Replies
{
    public sealed class RplVirtualCprCtrl : ReplyMessage
    {
        public bool Enabled => Parameters.ToBoolean(0);
        public override string ToString()
        {
            return base.ToString() + " | " + (Enabled ? "Enabled" : "Disabled");
        }
    }
}
