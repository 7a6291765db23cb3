using System;
using System.Threading.Tasks;
using Zalrevel.Ble.Constants.Enums;
using Zalrevel.Helpers;
using Zalrevel.Helpers.Logging;

namespace Zalrevel.Ble.Maintenance
{
    public enum MaintenanceOperationState
    {
        NotStarted,
        Running,
        Succeeded,
        Failed,
    }

    /// <summary>A long job on one device (e.g. a firmware installation) with its state, progress and error.</summary>
    public abstract class MaintenanceOperation : BindableObject, ILoggableObject
    {
        protected MaintenanceOperation(string deviceId) => DeviceId = deviceId;

        public string DeviceId { get; }

        public event EventHandler<MaintenanceOperationState> StateChanged;

        public MaintenanceOperationState State
        {
            // Reads NotStarted until the first assignment.
            get => GetValue(MaintenanceOperationState.NotStarted);
            protected set
            {
                // StateChanged is raised only when SetValue returns true.
                if (SetValue(value))
                    StateChanged?.Invoke(this, value);
            }
        }

        /// <summary>0..1</summary>
        public double Progress
        {
            // Reads 0 until a subclass sets it.
            get => GetValue(0.0);
            protected set => SetValue(value);
        }

        public string ErrorMessage
        {
            get => GetValue<string>();
            private set => SetValue(value);
        }

        public BluetoothStatus ErrorStatus
        {
            // Reads Success until OnError stores a status.
            get => GetValue(BluetoothStatus.Success);
            private set => SetValue(value);
        }

        public abstract Task RunAsync();

        /// <summary>
        /// The message and status are stored before State changes, so StateChanged handlers already
        /// see this failure's details.
        /// </summary>
        protected void OnError(string message, BluetoothStatus status)
        {
            this.Error($"{this} failed : {message} ({status})");
            ErrorMessage = message;
            ErrorStatus = status;
            State = MaintenanceOperationState.Failed;
        }

        public override string ToString() => $"{GetType().Name} on {DeviceId}";
    }
}
