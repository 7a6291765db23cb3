/*
 * Shows a loading dialog whose variant comes from the parameter's LoadingSessionType, and closes
 * itself when disposed.
 */
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Presentation.Navigation.Parameters;
using SkillReporter.Core.Presentation.ViewModels.Base;
using System;

namespace SkillReporter.Core.Presentation.Dialogs
{
    public class LoadingSessionViewModel : BaseDialogViewModel<LoadingSessionParameter>, IDisposable
    {
        private LoadingSessionType loadingSessionType;

        public override string AnalyticsTitle => "Loading Session View";

        public LoadingSessionType LoadingSessionType
        {
            get => loadingSessionType;
            set
            {
                if (loadingSessionType == value)
                    return;

                SetProperty(ref loadingSessionType, value);
            }
        }

        public override void Prepare(LoadingSessionParameter parameter)
        {
            LoadingSessionType = parameter.LoadingSessionType;
        }

        /// <summary>
        /// Disposing, for example at the end of a using block, asks the navigation service to close
        /// this view. The close task is not awaited, so Dispose does not wait for it.
        /// </summary>
        public void Dispose()
        {
            NavigationService.CloseViewAsync(this);
        }
    }
}
