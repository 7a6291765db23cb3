/*
 * Backs the update-available dialog. Prepare copies the dialog parameter's manikin name and
 * firmware restriction type into bindable properties, and the negative and positive taps return
 * the matching DialogResult. Each tap handler navigates back only when its TrySetResult call
 * succeeds, so one result reaches the awaiting caller and a second tap neither changes it nor
 * closes the dialog again.
 */
using System.Threading.Tasks;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Presentation.Navigation.Parameters;
using SkillReporter.Core.Presentation.Navigation.Results;
using SkillReporter.Core.Presentation.ViewModels.Base;
using SkillReporter.Core.Presentation.ViewModels.Base.Items;

namespace SkillReporter.Core.Presentation.ViewModels.Shared
{
    public class UpdateAvailableViewModel : BaseDialogViewModel<FirmwareDialogParameter, DialogResult>
    {
        private string manikinName;
        private FirmwareRestrictionType firmwareRestrictionType;

        public override string AnalyticsTitle { get; } = "Update Available Pop-up";

        public string ManikinName
        {
            get => manikinName;
            set
            {
                // Names that are equal apart from letter case count as unchanged, so the stored
                // casing stays and no notification is raised.
                if (string.Equals(manikinName, value, System.StringComparison.InvariantCultureIgnoreCase))
                    return;

                manikinName = value;
                RaisePropertyChanged(() => ManikinName);
            }
        }

        public FirmwareRestrictionType FirmwareRestrictionType
        {
            get => firmwareRestrictionType;
            set
            {
                if (firmwareRestrictionType == value)
                    return;

                firmwareRestrictionType = value;
                RaisePropertyChanged(() => FirmwareRestrictionType);
            }
        }

        /// <summary>
        /// The parameter must not be null, because both values are read from it directly.
        /// </summary>
        public override void Prepare(FirmwareDialogParameter parameter)
        {
            ManikinName = parameter.ManikinName;
            FirmwareRestrictionType = parameter.FirmwareRestrictionType;
        }

        protected override void OnNegativeTap()
        {
            base.OnNegativeTap();

            // Completes the awaited dialog result before closing. Only the first result is kept;
            // later taps are ignored.
            if (!CloseCompletionSource.TrySetResult(new DialogResult(ResultAlertType.Negative)))
                return;
            // The override is void, so closing is started without being awaited.
            GoBack.ExecuteAsync().Forget();
        }

        protected override Task OnPositiveTapAsync()
        {
            base.OnNegativeTap();

            // When a result already exists, a completed task is returned and no navigation
            // happens.
            if (!CloseCompletionSource.TrySetResult(new DialogResult(ResultAlertType.Positive)))
                return Task.CompletedTask;
            // The caller can await this task to know when the dialog has closed.
            return GoBack.ExecuteAsync();
        }
    }
}
