/*
 * Describes one entry in a training navigation list. The training type, the command and the new
 * flag are fixed at construction, while the beta flag can change later and notifies bindings when
 * it does.
 */
using MvvmCross.Commands;

using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Presentation.ViewModels.Base.Items;

namespace SkillReporter.Core.Presentation.ViewModels.Training.Items
{
    public class TrainingNavigationItemViewModel : BaseItemViewModel
    {
        private bool _isBetaVersion;

        public MvxAsyncCommand Command { get; }
        
        public TrainingNavigationType TrainingType { get; }
        
        public bool IsBetaVersion
        {
            get => _isBetaVersion;
            set
            {
                if (_isBetaVersion == value) return;

                _isBetaVersion = value;
                RaisePropertyChanged(nameof(IsBetaVersion));
            }
        }

        public bool IsNewVersion { get; }

        public TrainingNavigationItemViewModel(TrainingNavigationType type, MvxAsyncCommand command, bool isBetaVersion = false, bool isNewVersion = false)
        {
            TrainingType = type;
            Command = command;
            // Goes through the setter. The field starts false, so passing true raises a change
            // notification during construction and passing false returns early.
            IsBetaVersion = isBetaVersion;
            IsNewVersion = isNewVersion;
        }
    }
}
