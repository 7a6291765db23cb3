/*
 * Decodes a sensor event: the sensor type comes from parameter offset 0 and the active state from
 * offset 1, and ToString shows both after the message id.
 */
using Zalrevel.Helpers;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;
// ReSharper disable InconsistentNaming

namespace Zalrevel.Usb.Messages.Replies
{
    public sealed class RplBooleanSensorEv : ReplyMessage
    {
        public SensorType SensorType => Parameters.ToEnum<SensorType>(0);
        public bool SensorActive => Parameters.ToBoolean(1);

        public override string ToString()
        {
            return $"{base.ToString()} | {SensorType} | SensorActive={SensorActive}";
        }
    }
}
