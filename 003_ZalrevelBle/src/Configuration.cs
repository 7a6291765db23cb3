using Zalrevel.Ble.Constants.Enums;

namespace Zalrevel.Ble
{
    public class Configuration
    {
        public static Configuration Instance { get; } = new Configuration();

        /// <summary>Longest wait for one GATT operation (connect, read, write, subscribe).</summary>
        public int IdleTimeoutInMilliseconds { get; set; } = 10000;

        /// <summary>Longest wait for a device to answer right after connecting.</summary>
        public int PreConnectionPingTimeout { get; set; } = 5000;

        /// <summary>A device not heard for this long (and not connected) has disappeared.</summary>
        public int DisappearanceTimeoutInMilliseconds { get; set; } = 10000;

        public ServicesExplorationBehavior ServicesExplorationBehavior { get; set; } = ServicesExplorationBehavior.ExploreOnDemand;
    }
}
