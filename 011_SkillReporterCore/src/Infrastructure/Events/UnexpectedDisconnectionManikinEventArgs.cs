/*
 * Immutable event data naming which ConnectionDeviceType an event concerns, fixed at construction
 * and read through Type.
 */
using System;

using SkillReporter.Core.Models.Enums;

namespace SkillReporter.Core.Infrastructure.Events
{
    public class UnexpectedDisconnectionManikinEventArgs : EventArgs
    {
        public ConnectionDeviceType Type { get; }

        public UnexpectedDisconnectionManikinEventArgs(ConnectionDeviceType type)
        {
            Type = type;
        }
    }
}
