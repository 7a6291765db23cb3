/*
 * Defines the exceptions the BLE layer raises for missing services or characteristics, for failed
 * characteristic reads, writes and notification subscriptions, for pairing and unpairing failures,
 * and for refused or failed CprMeter2 firmware upgrades. Most of these types derive from
 * ZalrevelBleException, which only passes a message and an optional inner exception on to
 * Exception, so one catch of that base covers them. The adapter-off, pairing and unpairing
 * exceptions derive from Exception directly and escape such a catch. The characteristic-related
 * types keep the failing CharacteristicAccessService or Characteristic as a property, so a handler
 * can inspect it beyond the formatted text.
 */
using System;
using Zalrevel.Ble.CharacteristicAccess;
using Zalrevel.Helpers;

namespace Zalrevel.Ble.Exceptions
{
    public class ServiceNotFoundInDeviceException : ZalrevelBleException
    {
        public CharacteristicAccessService CharacteristicAccessService { get; }

        /// <summary>
        /// The message renders the device through its ToString, then the service name with its id
        /// in parentheses, as in "Can't find &lt;device&gt; &gt; &lt;ServiceName&gt;
        /// (&lt;ServiceId&gt;)".
        /// </summary>
        public ServiceNotFoundInDeviceException(CharacteristicAccessService characteristicAccessService, Device device)
             : base($"Can't find {device} > {characteristicAccessService.ServiceName} ({characteristicAccessService.ServiceId})")
        {
            CharacteristicAccessService = characteristicAccessService;
        }
    }

    public class CharacteristicNotFoundInServiceException : ZalrevelBleException
    {
        public CharacteristicAccessService CharacteristicAccessService { get; }

        /// <summary>
        /// The message walks device, service and characteristic, and puts only the characteristic
        /// id in parentheses.
        /// </summary>
        public CharacteristicNotFoundInServiceException(CharacteristicAccessService characteristicAccessService, Device device)
            : base($"Can't find {device} > {characteristicAccessService.ServiceName} > {characteristicAccessService.CharacteristicName} ({characteristicAccessService.CharacteristicId})")
        {
            CharacteristicAccessService = characteristicAccessService;
        }
    }

    public class BluetoothCharacteristicReadException : ZalrevelBleException
    {
        public Characteristic Characteristic { get; }

        public BluetoothCharacteristicReadException(Characteristic characteristic, Exception innerException)
            : base($"Failed to read from {characteristic}", innerException)
        {
            Characteristic = characteristic;
        }

        /// <summary>
        /// This overload receives no characteristic, so Characteristic stays null and a handler
        /// reading it must allow for that.
        /// </summary>
        public BluetoothCharacteristicReadException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// innerException defaults to null, so a failure can be reported with explanatory text
        /// alone; that text is appended after " : " to the standard "Failed to read from" prefix.
        /// </summary>
        public BluetoothCharacteristicReadException(Characteristic characteristic, string message, Exception innerException = null)
            : base($"Failed to read from {characteristic} : {message}", innerException)
        {
            Characteristic = characteristic;
        }
    }

    public class BluetoothCharacteristicSubscribeException : ZalrevelBleException
    {
        public Characteristic Characteristic { get; }

        public BluetoothCharacteristicSubscribeException(Characteristic characteristic, Exception innerException)
            : base($"Failed to subscribe to notification from {characteristic}", innerException)
        {
            Characteristic = characteristic;
        }

        /// <summary>
        /// As with the read exception, the caller's text follows " : " and the inner exception is
        /// optional.
        /// </summary>
        public BluetoothCharacteristicSubscribeException(Characteristic characteristic, string message, Exception innerException = null)
            : base($"Failed to subscribe to notification from {characteristic} : {message}", innerException)
        {
            Characteristic = characteristic;
        }
    }

    public class BluetoothCharacteristicUnsubscribeException : ZalrevelBleException
    {

        public Characteristic Characteristic { get; }

        public BluetoothCharacteristicUnsubscribeException(Characteristic characteristic, Exception innerException)
            : base($"Failed to subscribe to notification from {characteristic}", innerException)
        {
            Characteristic = characteristic;
        }

        public BluetoothCharacteristicUnsubscribeException(Characteristic characteristic, string message, Exception innerException = null)
            : base($"Failed to subscribe to notification from {characteristic} : {message}", innerException)
        {
            Characteristic = characteristic;
        }
    }

    public class BluetoothCharacteristicWriteException : ZalrevelBleException
    {
        public Characteristic Characteristic { get; }

        /// <summary>
        /// Holds a reference to the caller's array, not a copy, so later changes the caller makes
        /// to that array show up here.
        /// </summary>
        public byte[] Value { get; }

        /// <summary>
        /// The payload is rendered with ToDebugString inside the message, so the log text shows
        /// which bytes the write tried to send.
        /// </summary>
        public BluetoothCharacteristicWriteException(Characteristic characteristic, byte[] value, Exception innerException)
            : base($"Failed to write {value.ToDebugString()} on {characteristic}", innerException)
        {
            Characteristic = characteristic;
            Value = value;
        }

        /// <summary>
        /// Sets neither Characteristic nor Value, so both stay null for exceptions built this way.
        /// </summary>
        public BluetoothCharacteristicWriteException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public BluetoothCharacteristicWriteException(Characteristic characteristic, byte[] value, string message, Exception innerException = null)
            : base($"Failed to write {value.ToDebugString()} on {characteristic} : {message}", innerException)
        {
            Characteristic = characteristic;
            Value = value;
        }
    }

    /// <summary>
    /// Not derived from ZalrevelBleException, so catching that base class does not catch this one.
    /// </summary>
    public sealed class BluetoothAdapterIsOffException : Exception
    {
        /// <summary>
        /// The message is fixed and the inner exception is optional, so this can be thrown with no
        /// underlying error at all.
        /// </summary>
        public BluetoothAdapterIsOffException(Exception innerException = null)
            : base("Bluetooth Adapter Is Off - Try to manually turn-on Bluetooth", innerException)
        {
        }
    }

    public class ZalrevelBleException : Exception
    {
        public ZalrevelBleException(string message) : base(message)
        {
        }

        public ZalrevelBleException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class CprMeter2DfuUpgradeDeniedBatteryTooLowException : ZalrevelBleException
    {
        /// <summary>
        /// Only formats the message and does not compare batteryLevel with minBatteryLevelRequired
        /// itself; for example, address "dev1", level 8 and the default minimum 10 give "CprMeter2
        /// 'dev1' has battery-level '8%' &lt;= 10% which is the minimum allowed - refusing to
        /// upgrade the firmware under such circumstances."
        /// </summary>
        public CprMeter2DfuUpgradeDeniedBatteryTooLowException(string bluetoothAddress, int batteryLevel, int minBatteryLevelRequired = 10)
            : base(
                // ReSharper disable once UseStringInterpolation
                string.Format(
                    "CprMeter2 '{0}' has battery-level '{1}%' <= {2}% which is the minimum allowed - refusing to upgrade the firmware under such circumstances.",
                    bluetoothAddress,
                    batteryLevel,
                    minBatteryLevelRequired
                )
            )
        {
        }
    }

    /// <summary>
    /// Derives directly from Exception, like the pairing error below, and is missed by a
    /// ZalrevelBleException catch.
    /// </summary>
    public class BluetoothUnpairingFailedException : Exception
    {
        /// <summary>
        /// The address is quoted in the message, and the caught exception becomes the inner
        /// exception.
        /// </summary>
        public BluetoothUnpairingFailedException(string deviceBluetoothAddress, Exception exception) 
            : base("Bluetooth unpairing failed for device '" + deviceBluetoothAddress + "'", exception)
        {
        }
    }

    public class BluetoothPairingFailedException : Exception
    {
        public BluetoothPairingFailedException(string deviceBluetoothAddress, Exception exception) 
            : base("Bluetooth pairing failed for device '" + deviceBluetoothAddress + "'", exception)
        {
        }
    }

    public class CprMeter2DfuUpgradeFailedToRemoveBluetoothBondingException : ZalrevelBleException
    {
        public CprMeter2DfuUpgradeFailedToRemoveBluetoothBondingException(string bluetoothAddress)
            : base("Failed to remove bluetooth-bond from CprMeter2 '" + bluetoothAddress + "'.")
        {
        }
    }

    public class CprMeter2DfuUpgradeFailedToCreateBluetoothBondException : ZalrevelBleException
    {
        public CprMeter2DfuUpgradeFailedToCreateBluetoothBondException(string bluetoothAddress)
            : base("Failed to create bond to CprMeter2 '" + bluetoothAddress + "'.")
        {
        }
    }

    public class CprMeter2DfuUpgradeFailedToRebootAsDfuTargException : ZalrevelBleException
    {
        /// <summary>
        /// Lets the caller attach the underlying error together with its own text.
        /// </summary>
        public CprMeter2DfuUpgradeFailedToRebootAsDfuTargException(string message, Exception innerException) 
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Chains to the message-only overload through a named argument, supplying fixed advice
        /// text and no inner exception.
        /// </summary>
        public CprMeter2DfuUpgradeFailedToRebootAsDfuTargException() : this(
            message: "DfuTarg didn't appear in time! This is a known issue with CprMeter2 devices. Reboot the device and try again."
        )
        {
        }

        public CprMeter2DfuUpgradeFailedToRebootAsDfuTargException(string message) : base(message)
        {
        }
    }
}
