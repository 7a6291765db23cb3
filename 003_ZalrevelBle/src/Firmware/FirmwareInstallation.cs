/*
 * Picks and drives a firmware installation for a device. Two static factories map a device, or a
 * firmware module, to a per-family subclass by device type, and for the Resusci family also by
 * module type; they return null when no branch matches. Each subclass stages the package to a file
 * and builds a DfuInstallation through GetDfuInstallation. It wires that installation's error,
 * progress and state events to OnDfuError, OnDfuProgress and OnDfuInstallationStateChanged, then
 * awaits it. Properties are stored through the base GetValue/SetValue pair, and the logging
 * setters write a line only when SetValue reports a change.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.OS;
using Zalrevel.Ble.Abstraction;
using Zalrevel.Ble.Constants.Enums;
using Zalrevel.Ble.Maintenance;
using Zalrevel.Dfu;
using Zalrevel.Dfu.Enums;
using Zalrevel.Dfu.EventArgs;
using Zalrevel.Helpers.Logging;

namespace Zalrevel.Ble.Firmware
{
    public abstract class FirmwareInstallation : MaintenanceOperation
    {
        /// <summary>
        /// Android Build.Model values that make GetDfuInstallation use a packet receipt
        /// notification parameter of 1 instead of 6; List.Contains matches them exactly and
        /// case-sensitively.
        /// </summary>
        protected readonly List<string> PacketReceiptNotificationParameterModels = new List<string>()
        {
            "ANE-LX1",
            "MAR-LX1A",
            "SNE-LX1",
            "FIG-LX1",
            "RNE-L21",
            "PRA-LX1",
            "JDN2-W09",
            "CMR-W09",
        };
        
        /// <summary>
        /// Checks run in order and the first match wins, so ShockLink is tested before the family
        /// sets. For a Resusci-family device, Unknown breaks out of the switch and falls through to
        /// return null, CanModule also returns null, and a value outside the handled cases throws.
        /// Callers must handle a null result.
        /// </summary>
        public static FirmwareInstallation ForSpecificDeviceAndFirmwarePackage(IDevice device, FirmwarePackage firmwarePackage, FirmwareModuleType firmwareModuleType = FirmwareModuleType.Unknown)
        {
            if (device.DeviceType == ZalrevelDeviceType.ShockLink)
            {
                return new FirmwareInstallationOnShocklink(device.Id, firmwarePackage);
            }
            
            if (ZalrevelDeviceTypes.LittleFamily.Contains(device.DeviceType))
            {
                return new FirmwareInstallationOnLittle(device.Id, firmwarePackage);
            }

            if (ZalrevelDeviceTypes.CprMeterFamily.Contains(device.DeviceType))
            {
                return new FirmwareInstallationOnCprMeter(device.Id, firmwarePackage);
            }

            if (ZalrevelDeviceTypes.ResusciFamily.Contains(device.DeviceType))
            {
                switch (firmwareModuleType)
                {
                    case FirmwareModuleType.Unknown:
                        break;
                    
                    case FirmwareModuleType.Main:
                        return new FirmwareInstallationOnResusciMain(device.Id, firmwarePackage);

                    case FirmwareModuleType.CanMain:
                        return new FirmwareInstallationOnResusciCanMain(device.Id, firmwarePackage);
                        
                    case FirmwareModuleType.CanModule: //NOT SUPPORTED
                        return null;
                        
                    default:
                        throw new ArgumentOutOfRangeException(nameof(firmwareModuleType));
                }
            }

            return null;
        }

        /// <summary>
        /// Does the same mapping as the device-based factory but uses the module's own device and
        /// module types. Here CanModule yields an installation, and only CprMeter2 reaches the CPR
        /// meter branch. An Unknown module type or an unmatched device type returns null.
        /// </summary>
        public static FirmwareInstallation ForModule(FirmwareModule firmwareModule)
        {
            if (firmwareModule.DeviceType == ZalrevelDeviceType.ShockLink)
            {
                return new FirmwareInstallationOnShocklink(firmwareModule);
            }

            if (firmwareModule.DeviceType == ZalrevelDeviceType.CprMeter2)
            {
                return new FirmwareInstallationOnCprMeter(firmwareModule);
            }
            
            if (ZalrevelDeviceTypes.LittleFamily.Contains(firmwareModule.DeviceType))
            {
                return new FirmwareInstallationOnLittle(firmwareModule);
            }

            if (ZalrevelDeviceTypes.ResusciFamily.Contains(firmwareModule.DeviceType))
            {
                switch (firmwareModule.FirmwareModuleType)
                {
                    case FirmwareModuleType.Unknown:
                        break;

                    case FirmwareModuleType.Main:
                        return new FirmwareInstallationOnResusciMain(firmwareModule);

                    case FirmwareModuleType.CanMain:
                        return new FirmwareInstallationOnResusciCanMain(firmwareModule);

                    case FirmwareModuleType.CanModule:
                        return new FirmwareInstallationOnResusciCanModule(firmwareModule);

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            return null;
        }

        /// <summary>
        /// Assigned only in the constructor; it is logged under the FirmwarePackages category only
        /// when the value actually changes.
        /// </summary>
        public FirmwarePackage AppFirmwarePackage
        {
            get => GetValue<FirmwarePackage>();
            private set
            {
                if (SetValue(value))
                {
                    this.Info($"AppFirmwarePackage = {value}", "FirmwarePackages");
                }
            }
        }

        public System.IO.FileInfo FirmwarePackageFileInfo
        {
            get => GetValue<System.IO.FileInfo>();
            protected set
            {
                if (SetValue(value))
                {
                    this.Info($"FirmwarePackageFileInfo = {value}", "FirmwarePackages");
                }
            }
        }

        /// <summary>
        /// Stays unset until a subclass's RunAsync creates it, and the Task property reads through
        /// it.
        /// </summary>
        public DfuInstallation DfuInstallation
        {
            get => GetValue<DfuInstallation>();
            protected set
            {
                SetValue(value);
            }
        }

        /// <summary>
        /// Virtual so a subclass can expose a different task; by default it is the task of the DFU
        /// installation itself.
        /// </summary>
        public virtual Task Task => DfuInstallation.Task;

        protected FirmwareInstallation(string deviceId, FirmwarePackage firmwarePackage) : base(deviceId)
        {
            AppFirmwarePackage = firmwarePackage;
        }

        public DfuError DfuError
        {
            get => GetValue<DfuError>();
            set
            {
                if (SetValue(value))
                {
                    this.Warn($"DfuError = {value}");
                }
            }
        }
        
        /// <summary>
        /// Stores the DFU-specific code first, so it is already set when OnError reports the
        /// failure through the base operation with a generic BluetoothStatus.
        /// </summary>
        protected void OnDfuError(string errorMessage, DfuError errorStatusCode)
        {
            DfuError = errorStatusCode;
            
            OnError(errorMessage, BluetoothStatus.UnknownError);
        }

        /// <summary>
        /// Passes DFU progress unchanged to the base operation's Progress.
        /// </summary>
        protected void OnDfuProgress(double progress)
        {
            Progress = progress;
        }

        public DfuState DfuState
        {
            get => GetValue<DfuState>();
            set
            {
                if (SetValue(value))
                {
                    this.Info($"DfuState = {value} ({(int) value})");
                }
            }
        }
        
        /// <summary>
        /// Only Aborted becomes an operation error, reported as cancellation; every other state is
        /// just stored. The work is synchronous, and the method returns a finished task so the
        /// async void event handlers can await it.
        /// </summary>
        protected Task OnDfuInstallationStateChanged(DfuState dfuState)
        {
            DfuState = dfuState;

            if (dfuState == DfuState.Aborted)
            {
                OnError("Aborted", BluetoothStatus.OperationCancelled);
            }
            
            return Task.CompletedTask;
        }

        /// <summary>
        /// Targets the operation's own DeviceId; the CPR meter flow uses the two-argument form
        /// because it connects to whatever device it found by id or by the DfuTarg name.
        /// </summary>
        protected DfuInstallation GetDfuInstallation(string filePath)
        {
            return GetDfuInstallation(DeviceId, filePath);
        }

        protected virtual DfuInstallation GetDfuInstallation(string deviceId, string filePath)
        {
            //In theory we should be able to just use a value of 1 on all devices but on some
            //devices it simply doesn't work well. We arrived at this list after some
            //experimenting and then data taken from the wild.
            ushort packetReceiptNotificationParameter = PacketReceiptNotificationParameterModels.Contains(Build.Model) ? (ushort) 1 : (ushort) 6;
            
            // Every installation gets notifications disabled and buttonless secure DFU enabled;
            // only the receipt parameter varies. For example, a phone whose model is in the list
            // gets 1, and any other phone gets 6.
            return new DfuInstallation(deviceId, filePath)
            {
                PacketReceiptNotificationParameter = packetReceiptNotificationParameter,
                DisableNotification = true,
                EnableUnsafeExperimentalButtonlessServiceInSecureDfu = true,
            };
        }

        public override string ToString() => $"Installation of {AppFirmwarePackage} on {DeviceId}";
    }
}
