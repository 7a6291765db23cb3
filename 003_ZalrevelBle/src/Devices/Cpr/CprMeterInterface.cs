using System.Threading.Tasks;
using Zalrevel.Ble.Abstraction;
using Zalrevel.Ble.ServiceDefinitions;

namespace Zalrevel.Ble.Devices.Cpr
{
    /// <summary>Sends commands to a CPR meter's command characteristic, whose notifications carry its messages.</summary>
    public class CprMeterInterface : ICprMeterInterface
    {
        private readonly Device _device;

        public CprMeterInterface(Device device) => _device = device;

        public Task SendCommandMessageAsync(CprMeterCommand command)
            => CprMeterServiceDefinition.Command.WriteAsync(_device, command.ToBytes());

        /// <summary>Drops every listener of the command characteristic, which turns its notifications off.</summary>
        public Task StopListeningForMessagesAsync() => _device.UnsubscribeAsync(CprMeterServiceDefinition.Command, null);
    }
}
