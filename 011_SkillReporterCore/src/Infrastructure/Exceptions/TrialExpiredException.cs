/*
 * Marker exception with no message or data; callers recognise it by its type alone.
 */
using System;

namespace SkillReporter.Core.Infrastructure.Exceptions
{
    public class TrialExpiredException : Exception
    {
        public TrialExpiredException()
        {
        }
    }
}
