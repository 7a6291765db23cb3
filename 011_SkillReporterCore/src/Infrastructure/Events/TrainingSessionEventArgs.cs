/*
 * Immutable event data wrapping a training session item view model, so handlers receive the item
 * itself rather than an index or id.
 */
using System;
using SkillReporter.Core.Presentation.ViewModels.Base.Items;

namespace SkillReporter.Core.Infrastructure.Events
{
    public class TrainingSessionEventArgs : EventArgs
    {
        public BaseTrainingSessionItemViewModel Model { get; }

        public TrainingSessionEventArgs(BaseTrainingSessionItemViewModel model)
        {
            Model = model;
        }
    }
}
