/*
 * Reads byte 0 as the soft-surface control flag and appends its value to the base text.
 */
using Zalrevel.Helpers;

namespace Zalrevel.Usb.Messages.Replies {
    public sealed class RplSoftSurfaceCtrl : ReplyMessage {
        public bool SurfaceCommandControl => Parameters.ToBoolean(0);

        public override string ToString() {
            return $"{base.ToString()} | {SurfaceCommandControl}";
        }
    }
}
