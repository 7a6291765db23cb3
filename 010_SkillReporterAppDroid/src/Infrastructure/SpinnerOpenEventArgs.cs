/*
 * Event data carrying one immutable flag that tells whether a spinner opened or closed.
 */
using System;

namespace SkillReporter.App.Droid.Infrastructure
{
  public class SpinnerOpenEventArgs : EventArgs
    {
        public bool IsOpened { get; }

        public SpinnerOpenEventArgs(bool isOpened)
        {
            IsOpened = isOpened;
        }
    }
}
