using System.Threading.Tasks;
using Zalrevel.Ble.ServiceDefinitions;

namespace Zalrevel.Ble.Abstraction
{
    /// <summary>The message channel of a CPR meter.</summary>
    public interface ICprMeterInterface
    {
        Task SendCommandMessageAsync(CprMeterCommand command);

        Task StopListeningForMessagesAsync();
    }
}
