/*
 * Keeps process-wide USB settings in one shared instance; each flag is read and written through
 * the BindableObject base's GetValue and SetValue, with its getter passing its own default.
 */
using Zalrevel.Helpers;

namespace Zalrevel.Usb
{
    public class Configuration: BindableObject
    {
        /// <summary>
        /// Private, so Instance is the only object this class creates.
        /// </summary>
        private Configuration()
        {
        }

        public bool IgnoreMessagesWithFaultyCrc
        {
            get => GetValue(defaultValue: true);
            set => SetValue(value);
        }

        public bool BeepWhenDeviceIsReady
        {
            get => GetValue(defaultValue: false);
            set => SetValue(value);
        }
        
        public static Configuration Instance { get; } = new Configuration();
    }
}
