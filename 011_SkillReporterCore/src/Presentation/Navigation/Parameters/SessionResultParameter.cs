/*
 * Bundles training session results, optionally with a TaskQueue, into one IParameter object, with
 * both values fixed at construction.
 */
using System.Collections.Generic;

using SkillReporter.Core.Infrastructure.Helpers.BackgroundTasks;
using SkillReporter.Core.Models.Training;

namespace SkillReporter.Core.Presentation.Navigation.Parameters
{
    public class SessionResultParameter : IParameter
    {
        public IEnumerable<TraningSessionDataModel> Results { get; }
        public TaskQueue PendingTasks { get; }

        public SessionResultParameter(IEnumerable<TraningSessionDataModel> results)
        {
            Results = results;
        }

        /// <summary>
        /// Chains to the one-argument constructor to set Results; when that constructor is used on
        /// its own, PendingTasks stays null.
        /// </summary>
        public SessionResultParameter(IEnumerable<TraningSessionDataModel> results, TaskQueue pendingTasks) : this(results)
        {
            PendingTasks = pendingTasks;
        }
    }
}
