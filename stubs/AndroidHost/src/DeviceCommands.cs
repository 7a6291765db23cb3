// The phone's device commands: the one place where commands about the phone and the world around it
// (permissions, battery; later Bluetooth and the simulated manikins and AED trainers) are dispatched.
using System;
using System.Globalization;
using Xamarin.Essentials;

namespace AndroidHost
{
    public static class DeviceCommands
    {
        public const string Help = "grant <permission> | deny <permission> | battery <percent>";

        /// <summary>Runs the command; false when it is no device command.</summary>
        public static bool Run(string verb, string argument)
        {
            switch (verb)
            {
                case "grant":
                case "deny":
                    var permission = argument.Contains('.') ? argument : "android.permission." + argument.ToUpperInvariant();
                    lock (Permissions.Table)
                        Permissions.Table[permission] = verb == "grant" ? PermissionStatus.Granted : PermissionStatus.Denied;
                    Console.WriteLine($"[phone] {permission}: {Permissions.Table[permission]}");
                    return true;
                case "battery":
                    Battery.ChargeLevel = double.Parse(argument.TrimEnd('%'), CultureInfo.InvariantCulture) / 100;
                    Console.WriteLine($"[phone] battery at {Battery.ChargeLevel:P0}");
                    return true;
                default:
                    return false;
            }
        }
    }
}
