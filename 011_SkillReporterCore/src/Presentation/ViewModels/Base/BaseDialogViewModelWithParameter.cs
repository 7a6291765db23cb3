/*
 * Dialog base that takes a navigation parameter; derived dialogs must implement Prepare to receive
 * it.
 */
using SkillReporter.Core.Presentation.Navigation.Parameters;
using MvvmCross.ViewModels;

namespace SkillReporter.Core.Presentation.ViewModels.Base
{
    ///<inheritdoc cref="BaseDialogViewModel"/>
    public abstract class BaseDialogViewModel<TParameter> : BaseDialogViewModel, IMvxViewModel<TParameter>
        where TParameter : IParameter
    {
        public abstract void Prepare(TParameter parameter);
    }
}
