/*
 * Names the logging categories used by the USB code and pairs each with a starting LogLevel; all
 * four categories start at Warning.
 */
using System.Runtime.CompilerServices;
using System.Collections.Generic;

using Zalrevel.Helpers.Logging;

namespace Zalrevel.Usb
{
    public static class LoggingFlags
    {
        public const string Scanning = "Scanning";
        public const string DeviceInformation = "DeviceInformation";
        public const string DeviceIO = "DeviceIO";
        public const string SensorMessage = "SensorMessage";

        /// <summary>
        /// Keys are the constants above; the field is public, static and not readonly, so both the
        /// dictionary and its entries can be replaced at run time.
        /// </summary>
        public static IDictionary<string,LogLevel> Defaults = new Dictionary<string,LogLevel>
        {
            { Scanning, LogLevel.Warning },
            { DeviceInformation, LogLevel.Warning },
            { DeviceIO, LogLevel.Warning },
            { SensorMessage, LogLevel.Warning }
        };
    }
}
