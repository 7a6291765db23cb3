// Stand-in for MvvmCross's navigation service, presenter contract, presentation hints and views.
using System;
using System.Threading.Tasks;
using MvvmCross.Base;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Navigation
{
    public interface IMvxNavigationService
    {
        Task<bool> Navigate<TViewModel>() where TViewModel : IMvxViewModel;

        Task<bool> Navigate<TViewModel, TParameter>(TParameter param) where TViewModel : IMvxViewModel<TParameter>;

        /// <summary>Completes with the result the view model sets, or default when it closes without one.</summary>
        Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param) where TViewModel : IMvxViewModel<TParameter, TResult>;

        Task<bool> Navigate<TParameter>(IMvxViewModel<TParameter> viewModel, TParameter param);

        Task<bool> Close(IMvxViewModel viewModel);

        Task<bool> ChangePresentation(MvxPresentationHint hint);
    }

    /// <summary>
    /// Loads the view model (IoC construction and lifecycle) and has the presenter show, close or
    /// rearrange views on the UI thread.
    /// </summary>
    public class MvxNavigationService : IMvxNavigationService
    {
        private readonly IMvxViewPresenter viewPresenter;
        private readonly IMvxViewModelLoader viewModelLoader;

        public MvxNavigationService(IMvxViewPresenter viewPresenter, IMvxViewModelLoader viewModelLoader)
        {
            this.viewPresenter = viewPresenter;
            this.viewModelLoader = viewModelLoader;
        }

        public async Task<bool> Navigate<TViewModel>() where TViewModel : IMvxViewModel
        {
            var request = new MvxViewModelRequest(typeof(TViewModel));
            viewModelLoader.LoadViewModel(request);
            return await Show(request);
        }

        public async Task<bool> Navigate<TViewModel, TParameter>(TParameter param) where TViewModel : IMvxViewModel<TParameter>
        {
            var request = new MvxViewModelRequest(typeof(TViewModel));
            viewModelLoader.LoadViewModel(request, param);
            return await Show(request);
        }

        public async Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param)
            where TViewModel : IMvxViewModel<TParameter, TResult>
        {
            var request = new MvxViewModelRequest(typeof(TViewModel));
            var viewModel = (IMvxViewModelResult<TResult>)viewModelLoader.LoadViewModel(request, param);
            var closed = new TaskCompletionSource<object>();
            viewModel.CloseCompletionSource = closed;

            await Show(request);
            try
            {
                return (TResult)await closed.Task;
            }
            catch (Exception)
            {
                // Closed without a result (the source was cancelled or faulted).
                return default;
            }
        }

        public async Task<bool> Navigate<TParameter>(IMvxViewModel<TParameter> viewModel, TParameter param)
        {
            var request = new MvxViewModelRequest(viewModel.GetType()) { ViewModelInstance = viewModel };
            viewModelLoader.LoadViewModel(request, param);
            return await Show(request);
        }

        public async Task<bool> Close(IMvxViewModel viewModel) =>
            await MvxMainThreadDispatcher.RunAsync(() => viewPresenter.Close(viewModel));

        public async Task<bool> ChangePresentation(MvxPresentationHint hint) =>
            await MvxMainThreadDispatcher.RunAsync(() => viewPresenter.ChangePresentation(hint));

        private Task<bool> Show(MvxViewModelRequest request) =>
            MvxMainThreadDispatcher.RunAsync(() => viewPresenter.Show(request));
    }
}

namespace MvvmCross.Navigation.EventArguments
{
    /// <summary>The namespace 010 imports; the app uses no navigation event.</summary>
    internal static class NamespaceHolder
    {
    }
}

namespace MvvmCross.Presenters
{
    /// <summary>Shows, closes and rearranges the views of view models.</summary>
    public interface IMvxViewPresenter
    {
        Task<bool> Show(MvxViewModelRequest request);

        Task<bool> Close(IMvxViewModel viewModel);

        Task<bool> ChangePresentation(MvxPresentationHint hint);
    }
}

namespace MvvmCross.Presenters.Attributes
{
    /// <summary>Base of the attributes that tell the presenter how a view is shown.</summary>
    public abstract class MvxBasePresentationAttribute : Attribute
    {
    }
}

namespace MvvmCross.Presenters.Hints
{
    /// <summary>Pops views until the top one is of the given view-model type.</summary>
    public class MvxPopPresentationHint : MvxPresentationHint
    {
        public MvxPopPresentationHint(Type viewModelToPopTo, bool animated = true)
        {
            ViewModelToPopTo = viewModelToPopTo;
            Animated = animated;
        }

        public Type ViewModelToPopTo { get; }

        public bool Animated { get; }
    }

    public class MvxPopToRootPresentationHint : MvxPresentationHint
    {
        public MvxPopToRootPresentationHint(bool animated = true)
        {
            Animated = animated;
        }

        public bool Animated { get; }
    }

    /// <summary>Takes the view of the given view-model type out of the stacks, without navigating.</summary>
    public class MvxRemovePresentationHint : MvxPresentationHint
    {
        public MvxRemovePresentationHint(Type viewModelToRemove)
        {
            ViewModelToRemove = viewModelToRemove;
        }

        public Type ViewModelToRemove { get; }
    }
}

namespace MvvmCross.Views
{
    public interface IMvxView
    {
        object DataContext { get; set; }

        IMvxViewModel ViewModel { get; set; }
    }

    public interface IMvxView<TViewModel> : IMvxView where TViewModel : class, IMvxViewModel
    {
        new TViewModel ViewModel { get; set; }
    }
}
