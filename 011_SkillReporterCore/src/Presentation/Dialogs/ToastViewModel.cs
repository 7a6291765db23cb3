/*
 * Minimal dialog view model that shows the message from its ToastParameter, with an empty
 * analytics title.
 */
using SkillReporter.Core.Presentation.Navigation.Parameters;
using SkillReporter.Core.Presentation.ViewModels.Base;

namespace SkillReporter.Core.Presentation.Dialogs {
    public class ToastViewModel : BaseDialogViewModel<ToastParameter> {
        #region Properties

        public override string AnalyticsTitle => string.Empty;

        #endregion

        #region Methods

        public override void Prepare(ToastParameter parameter) {
            Message = parameter.Message;
        }
        #endregion
    }
}
