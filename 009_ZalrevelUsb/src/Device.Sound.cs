using System.Threading.Tasks;
using Zalrevel.Usb.Messages.Commands;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb
{
    public partial class Device
    {
        /// <summary>No command of this protocol names a sound; the sound number goes out as a debug command.</summary>
        public Task PlaySoundAsync(int sound) => WriteAsync(new CmdDebug((DebugCommand)sound));
    }
}
