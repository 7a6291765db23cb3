/*
 * View models that host child view models inside named containers of their own view. SetContent
 * constructs the child through the IoC container and runs its Start, Prepare and Initialize steps,
 * the last without awaiting. It then raises SetNestedViewModel so the view can place the child in
 * the named container. If the type does not construct as an IMvxNestableViewModel it returns null
 * without raising the event. The generic variants add a typed Prepare and a close completion
 * source that is cancelled when a finishing view is destroyed.
 */
using System;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.ViewModels;
using SkillReporter.Core.Infrastructure.Extensions;

namespace SkillReporter.Core.Presentation.ViewModels.Base
{
    public abstract class MvxNestableViewModel : BaseViewModel, IMvxNestableViewModel
    {   
        #region Events
        
        public event EventHandler SetNestedViewModel;
        
        #endregion

        #region Methods

        public virtual IMvxNestableViewModel SetContent(Type viewModelType, string containerName,
            bool suppressAppearing = false)
        {
            // The as cast turns a type that does not implement IMvxNestableViewModel into null.
            var viewModel = Mvx.IoCProvider.IoCConstruct(viewModelType) as IMvxNestableViewModel;
            if (viewModel == null)
                return null;
            
            viewModel.Start();
            viewModel.Prepare();
            // Initialize is not awaited, so the event below can fire before the child has finished
            // initializing.
            viewModel.Initialize().Forget();
            
            // With no handler attached, the child is still created and returned but placed
            // nowhere.
            SetNestedViewModel?.Invoke(this, new NestedViewModelEventArgs
            {
                ContainerName = containerName,
                ViewModel = viewModel,
                SuppressAppearing = suppressAppearing
            });
            
            return viewModel;
        }

        #endregion
    }

    public abstract class MvxNestableViewModel<TParameter> : MvxNestableViewModel, IMvxViewModel<TParameter>
    {
        #region Methods
        
        public abstract void Prepare(TParameter parameter);

        #endregion
    }

    public abstract class MvxNestableViewModelResult<TResult> : MvxNestableViewModel, IMvxViewModelResult<TResult>
    {
        #region Variables

        private TaskCompletionSource<object> closeCompletionSource;

        #endregion

        public virtual bool IsCanceledWhenDestroy => true;

        public System.Threading.Tasks.TaskCompletionSource<object> CloseCompletionSource
        {
            get => closeCompletionSource;
            set
            {
                if (Equals(closeCompletionSource, value))
                    return;

                closeCompletionSource = value;
                RaisePropertyChanged(nameof(CloseCompletionSource));
            }
        }

        #region Methods

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // Unlike the non-nestable result classes, cancellation here also requires
            // viewFinishing, so destroying the view with viewFinishing false leaves a pending
            // result open.
            if (viewFinishing && CloseCompletionSource != null
                && !CloseCompletionSource.Task.IsCompleted
                && !CloseCompletionSource.Task.IsFaulted
                && IsCanceledWhenDestroy) 
                CloseCompletionSource?.TrySetCanceled();
            
            base.ViewDestroy(viewFinishing);
        }

        #endregion
    }

    public abstract class MvxNestableViewModel<TParameter, TResult> : MvxNestableViewModelResult<TResult>, IMvxViewModel<TParameter, TResult>
    {
        #region Methods
        
        public abstract void Prepare(TParameter parameter);

        #endregion
    }

    /// <summary>
    /// Carries the target container name, the child and the SuppressAppearing flag passed through
    /// unchanged from SetContent.
    /// </summary>
    public class NestedViewModelEventArgs : EventArgs, INestedViewModelEventArgs
    {
        #region Properties
        
        public string ContainerName { get; set; }
        
        public IMvxNestableViewModel ViewModel { get; set; }
        
        public bool SuppressAppearing { get; set; }

        #endregion
    }
}
