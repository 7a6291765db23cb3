/*
 * Immutable event data giving the unsigned index of the player an event reports on.
 */
using System;

namespace SkillReporter.Core.Infrastructure.Events
{
    public class PlayerFinishedEventArgs : EventArgs
    {
        public uint PlayerIndex { get; }

        public PlayerFinishedEventArgs(uint playerIndex)
        {
            PlayerIndex = playerIndex;
        }
    }
}
