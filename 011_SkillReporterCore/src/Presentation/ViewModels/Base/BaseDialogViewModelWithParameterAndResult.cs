/*
 * Dialog base combining a navigation parameter with a returned result: derived classes implement
 * Prepare to receive the parameter, and the completion source created in the constructor carries
 * the result back, being cancelled in ViewDestroy if the view goes away first.
 */
using SkillReporter.Core.Presentation.Navigation.Parameters;
using SkillReporter.Core.Presentation.Navigation.Results;
using MvvmCross.ViewModels;
using System.Threading.Tasks;

namespace SkillReporter.Core.Presentation.ViewModels.Base
{
    public abstract class BaseDialogViewModel<TParameter, TResult> : BaseDialogViewModel, IMvxViewModel<TParameter, TResult>
    where TParameter : IParameter
    where TResult : IResult
    {
        private TaskCompletionSource<object> _closeCompletionSource;

        public abstract void Prepare(TParameter parameter);

        public TaskCompletionSource<object> CloseCompletionSource
        {
            get { return _closeCompletionSource; }
            set
            {
                // Reference comparison; notification fires only when a different completion source
                // instance is assigned.
                if (Equals(_closeCompletionSource, value))
                {
                    return;
                }
                _closeCompletionSource = value;
                RaisePropertyChanged(() => CloseCompletionSource);
            }
        }

        public BaseDialogViewModel()
        {
            CloseCompletionSource = new TaskCompletionSource<object>();
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // Cancelling releases any awaiter when the dialog closes without a result; completed
            // sources are left untouched.
            if (CloseCompletionSource != null
                && !CloseCompletionSource.Task.IsCompleted
                && !CloseCompletionSource.Task.IsFaulted)
            {
                CloseCompletionSource?.TrySetCanceled();
            }

            base.ViewDestroy(viewFinishing);
        }
    }
}
