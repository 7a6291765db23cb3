/*
 * Backs the outdated-software dialog: Prepare copies a manikin name and firmware restriction type
 * from the dialog parameter into bindable properties, and the two tap handlers close the dialog
 * with a Negative or Positive DialogResult. Each handler completes CloseCompletionSource first and
 * navigates back only if it was the first to complete it, so the awaiting caller receives a single
 * result and repeated taps do not navigate twice.
 */
using System;
using System.Threading.Tasks;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Presentation.Navigation.Parameters;
using SkillReporter.Core.Presentation.Navigation.Results;
using SkillReporter.Core.Presentation.ViewModels.Base;

namespace SkillReporter.Core.Presentation.ViewModels.Shared
{
    public class OutdatedSoftwareViewModel : BaseDialogViewModel<FirmwareDialogParameter, DialogResult>
    {
        private string manikinName;
        private FirmwareRestrictionType firmwareRestrictionType;

        public override string AnalyticsTitle => "Outdated software pop-up";

        public string ManikinName
        {
            get => manikinName;
            set
            {
                // The case-insensitive comparison means a name that differs only in letter case,
                // such as "Manikin A" then "MANIKIN A", keeps the old value and raises no
                // notification.
                if (string.Equals(manikinName, value, StringComparison.InvariantCultureIgnoreCase))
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
        /// A null parameter throws here, because both properties are read from it without a check.
        /// </summary>
        public override void Prepare(FirmwareDialogParameter parameter)
        {
            ManikinName = parameter.ManikinName;
            FirmwareRestrictionType = parameter.FirmwareRestrictionType;
        }

        protected override void OnNegativeTap()
        {
            base.OnNegativeTap();

            // The result is set before navigating back, so whoever awaits the dialog gets the
            // choice as the dialog closes. Only the first result is kept; later taps are ignored.
            if (!CloseCompletionSource.TrySetResult(new DialogResult(ResultAlertType.Negative)))
                return;
            // OnNegativeTap returns void, so the navigation task is started but not awaited.
            GoBack.ExecuteAsync().Forget();
        }

        protected override Task OnPositiveTapAsync()
        {
            base.OnNegativeTap();

            // Completes the awaited result with Positive; when a result was already set, nothing
            // is navigated and a completed task is returned.
            if (!CloseCompletionSource.TrySetResult(new DialogResult(ResultAlertType.Positive)))
                return Task.CompletedTask;
            // The navigation task is returned, so the tap completes only once the dialog has
            // closed.
            return GoBack.ExecuteAsync();
        }
    }
}
