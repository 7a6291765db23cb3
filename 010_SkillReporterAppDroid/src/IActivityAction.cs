/*
 * Declares an event that reports window focus changes as a boolean.
 */
using System;

namespace SkillReporter.App.Droid
{
    public interface IActivityAction
    {
        event EventHandler<bool> WindowsFocusChanged;
    }
}
