// The phone's device commands: the one place where commands about the phone and the world around it
// are dispatched: permissions, battery, Bluetooth, and the simulated manikins and AED trainers near
// the phone (Android.Simulation.Radio).
using System;
using System.Globalization;
using System.Linq;
using Android.Simulation;
using Xamarin.Essentials;
using Zalrevel.Ble.Constants.Enums;

namespace AndroidHost
{
    public static class DeviceCommands
    {
        public const string Help = "grant <permission> | deny <permission> | battery [manikin] <percent> | bluetooth on|off | location on|off | devices | " +
            "add <device type> [name] [firmware version] | remove <device> | compress <manikin> <depth mm> [rate] [count] [incomplete] [misplaced] | ventilate <manikin> <volume ml> [count]";

        private static int added;

        /// <summary>Runs the command; false when it is no device command.</summary>
        public static bool Run(string verb, string argument, UiThread ui)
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
                case "battery" when !char.IsDigit(argument[0]):
                    var charged = (SimulatedManikin)Find(argument, out var level);
                    charged.BatteryLevel = (byte)Number(level[0].TrimEnd('%'));
                    Console.WriteLine($"[phone] {charged.Name}'s battery at {charged.BatteryLevel}%");
                    return true;
                case "battery":
                    // Xamarin.Essentials reports Battery.ChargeLevel from 0.0 to 1.0 and only for
                    // reading; this stub lets the command set it, so "battery 40%" stores 0.4.
                    Battery.ChargeLevel = Number(argument.TrimEnd('%')) / 100;
                    Console.WriteLine($"[phone] battery at {Battery.ChargeLevel:P0}");
                    return true;
                case "bluetooth":
                    // Android tells the app about the adapter's state on its main thread.
                    ui.Run(() => Radio.IsOn = argument.Equals("on", StringComparison.OrdinalIgnoreCase));
                    Console.WriteLine($"[phone] Bluetooth {(Radio.IsOn ? "on" : "off")}");
                    return true;
                case "location":
                    // Android broadcasts the change of location providers on its main thread.
                    ui.Run(() => Android.Phone.IsLocationOn = argument.Equals("on", StringComparison.OrdinalIgnoreCase));
                    Console.WriteLine($"[phone] location {(Android.Phone.IsLocationOn ? "on" : "off")}");
                    return true;
                case "devices":
                    foreach (var device in Radio.Peripherals)
                        Console.WriteLine($"[phone] {device.Name} ({device.SerialNumber}, {(ZalrevelDeviceType)device.DeviceType}){(device.IsConnected ? " connected" : "")}" +
                            (device is SimulatedAedTrainer aed ? $": scenario {aed.ScenarioIndex}, pause {aed.CprPauseDuration}, language {aed.AudioLanguageId}, volume {aed.AudioVolume}, " +
                                $"pads {aed.PadsOverride}, child mode {aed.IsChildMode}, fully automatic {aed.IsFullyAutomatic}, metronome {aed.IsMetronomeOn}, session {aed.ScenarioState}" : "") +
                            (device is SimulatedManikin m ? ", depth " + m.DepthLimits : ""));
                    return true;
                case "add":
                    var words = argument.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                    var type = Enum.Parse<ZalrevelDeviceType>(words[0], true);
                    var name = words.Length > 1 ? words[1] : type.ToString();
                    // A manikin's firmware version may end the command, e.g. "add LittleAnne 1.4.1.127".
                    var last = name.LastIndexOf(' ') + 1;
                    var firmware = name[last..].Count(c => c == '.') == 3 ? Version.Parse(name[last..]) : null;
                    if (firmware != null) name = last > 0 ? name[..(last - 1)] : type.ToString();
                    var serial = $"SIM-{++added:0000}";
                    Radio.Add(ZalrevelDeviceTypes.AedFamily.Contains(type)
                        ? new SimulatedAedTrainer((byte)type, name, serial)
                        : (SimulatedPeripheral)new SimulatedManikin((byte)type, name, serial, firmware));
                    Console.WriteLine($"[phone] {name} ({serial}) switched on near the phone");
                    return true;
                case "remove":
                    Radio.Remove(Find(argument, out _));
                    return true;
                case "compress":
                    var manikin = (SimulatedManikin)Find(argument, out var values);
                    manikin.CompressAsync((byte)Number(values[0]), values.Length > 1 ? (byte)Number(values[1]) : (byte)110,
                        values.Length > 2 ? (int)Number(values[2]) : 1, values.Contains("incomplete"), values.Contains("misplaced")).Wait();
                    return true;
                case "ventilate":
                    var ventilated = (SimulatedManikin)Find(argument, out var volumes);
                    ventilated.VentilateAsync((ushort)Number(volumes[0]), volumes.Length > 1 ? (int)Number(volumes[1]) : 1).Wait();
                    return true;
                default:
                    return false;
            }
        }

        private static double Number(string text) => double.Parse(text, CultureInfo.InvariantCulture);

        /// <summary>The device whose name or serial number starts the argument; the rest are its values.</summary>
        private static SimulatedPeripheral Find(string argument, out string[] values)
        {
            foreach (var device in Radio.Peripherals.OrderByDescending(p => p.Name.Length))
            {
                foreach (var name in new[] { device.Name, device.SerialNumber })
                {
                    if (argument.Equals(name, StringComparison.OrdinalIgnoreCase) || argument.StartsWith(name + " ", StringComparison.OrdinalIgnoreCase))
                    {
                        values = argument.Substring(name.Length).Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        return device;
                    }
                }
            }
            throw new ArgumentException($"no device named '{argument}' near the phone (see 'devices')");
        }
    }
}
