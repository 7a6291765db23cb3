/*
 * Messenger message that carries a device, a failure flag and a delay; the constructor sets only
 * the device.
 */
using System;
using MvvmCross.Plugin.Messenger;
using SkillReporter.Core.Models.Devices;

namespace SkillReporter.Core.Infrastructure.Messages {
    public class DeviceDisappearedMessage : MvxMessage {
        public ZalrevelDevice Device { get; set; }
        public bool IsFailed { get; set; }

        /// <summary>
        /// Zero unless the sender sets it after construction.
        /// </summary>
        public TimeSpan Delay { get; set; } = TimeSpan.Zero;

        public DeviceDisappearedMessage(object sender, ZalrevelDevice device) : base(sender) {
            Device = device;
        }
    }
}
