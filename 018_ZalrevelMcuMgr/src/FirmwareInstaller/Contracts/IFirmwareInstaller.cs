using System;
using System.Threading.Tasks;
using Zalrevel.McuMgr.Common.Events;
using Zalrevel.McuMgr.FirmwareInstaller.Contracts.Enums;
using Zalrevel.McuMgr.FirmwareInstaller.Contracts.Events;

namespace Zalrevel.McuMgr.FirmwareInstaller.Contracts
{
    /// <summary>
    /// Installs a firmware image on a device over the McuMgr (SMP) service: uploads it, marks it
    /// for test, confirms it and resets the device into it.
    /// </summary>
    public interface IFirmwareInstaller
    {
        /// <summary>
        /// Raised with level "Info" or "Error", category "FirmwareInstaller" and the device address
        /// as resource.
        /// </summary>
        event EventHandler<LogEmittedEventArgs> LogEmitted;
        event EventHandler<StateChangedEventArgs> StateChanged;
        /// <summary>
        /// The arguments carry only a percentage, the device's acknowledged offset times 100
        /// divided by the image length.
        /// </summary>
        event EventHandler<FirmwareUploadProgressPercentageAndDataThroughputChangedEventArgs> FirmwareUploadProgressPercentageAndDataThroughputChanged;

        /// <summary>Completes when the device was reset into the new image; throws when the installation fails.</summary>
        Task InstallAsync(byte[] data, EFirmwareInstallationMode mode, int? estimatedSwapTimeInMilliseconds = null, int? windowCapacity = null, int? memoryAlignment = null, int? pipelineDepth = null, int? byteAlignment = null);

        /// <summary>
        /// Ends a running installation, which then throws FirmwareInstallationCancelledException
        /// instead of its own failure.
        /// </summary>
        void Disconnect();
    }
}

namespace Zalrevel.McuMgr.FirmwareInstaller.Contracts.Enums
{
    /// <summary>
    /// TestOnly sends only the test request, ConfirmOnly only the confirm request, TestAndConfirm
    /// test first and then confirm.
    /// </summary>
    public enum EFirmwareInstallationMode
    {
        TestOnly,
        ConfirmOnly,
        TestAndConfirm,
    }

    /// <summary>
    /// InstallAsync passes Idle, Validating, Uploading, Testing and/or Confirming, Resetting,
    /// Complete; it ends in Cancelled or Error when it fails.
    /// </summary>
    public enum EFirmwareInstallationState
    {
        None,
        Idle,
        Validating,
        Uploading,
        Paused,
        Testing,
        Confirming,
        Resetting,
        Complete,
        Cancelled,
        Error,
    }
}

namespace Zalrevel.McuMgr.FirmwareInstaller.Contracts.Events
{
    public class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(EFirmwareInstallationState newState) => NewState = newState;

        public EFirmwareInstallationState NewState { get; }
    }

    public class FirmwareUploadProgressPercentageAndDataThroughputChangedEventArgs : EventArgs
    {
        public FirmwareUploadProgressPercentageAndDataThroughputChangedEventArgs(int progressPercentage) => ProgressPercentage = progressPercentage;

        public int ProgressPercentage { get; }
    }
}

namespace Zalrevel.McuMgr.FirmwareInstaller.Contracts.Exceptions
{
    public class FirmwareInstallationCancelledException : Exception
    {
        public FirmwareInstallationCancelledException() : base("The firmware installation was cancelled") { }
    }
}

namespace Zalrevel.McuMgr.Common.Events
{
    public class LogEmittedEventArgs : EventArgs
    {
        public LogEmittedEventArgs(string level, string category, string resource, string message)
        {
            Level = level;
            Category = category;
            Resource = resource;
            Message = message;
        }

        public string Level { get; }
        public string Category { get; }
        public string Resource { get; }
        public string Message { get; }
    }
}
