/*
 * Dialog base that can hand a result back to whoever navigated to it: it creates a completion
 * source per instance and, if the view is destroyed before that source finishes, cancels it so
 * anything awaiting its Task is released instead of waiting.
 */
using SkillReporter.Core.Presentation.Navigation.Results;
using MvvmCross.ViewModels;
using System.Threading.Tasks;

namespace SkillReporter.Core.Presentation.ViewModels.Base
{
    public abstract class BaseDialogViewModelResult<TResult> : BaseDialogViewModel, IMvxViewModelResult<TResult>
        where TResult : IResult
    {
        private TaskCompletionSource<object> _closeCompletionSource;

        public TaskCompletionSource<object> CloseCompletionSource
        {
            get { return _closeCompletionSource; }
            set
            {
                if (Equals(_closeCompletionSource, value))
                {
                    return;
                }
                _closeCompletionSource = value;
                RaisePropertyChanged(() => CloseCompletionSource);
            }
        }

        public BaseDialogViewModelResult()
        {
            CloseCompletionSource = new TaskCompletionSource<object>();
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // Only an unfinished source is cancelled; a result already set or an earlier fault
            // stays as it is.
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
