// Stand-in for MvvmCross's application, app start and view-model loader.
using System;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Navigation;

namespace MvvmCross.ViewModels
{
    public interface IMvxApplication
    {
        void Initialize();
    }

    public abstract class MvxApplication : IMvxApplication
    {
        /// <summary>Registers the app's services; the setup calls it once.</summary>
        public virtual void Initialize() { }

        /// <summary>Makes TMvxAppStart the app start, built (with its constructor arguments) when the setup starts the app.</summary>
        protected void RegisterCustomAppStart<TMvxAppStart>() where TMvxAppStart : class, IMvxAppStart =>
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMvxAppStart, TMvxAppStart>();
    }

    public interface IMvxAppStart
    {
        Task StartAsync(object hint = null);
    }

    public abstract class MvxAppStart : IMvxAppStart
    {
        private int started;

        protected MvxAppStart(IMvxApplication application, IMvxNavigationService navigationService)
        {
            Application = application;
            NavigationService = navigationService;
        }

        protected IMvxApplication Application { get; }

        protected IMvxNavigationService NavigationService { get; }

        /// <summary>Runs the start-up work, then shows the first view model; only the first call does anything.</summary>
        public async Task StartAsync(object hint = null)
        {
            if (Interlocked.Exchange(ref started, 1) == 1)
                return;

            var applicationHint = await ApplicationStartup(hint);
            await NavigateToFirstViewModel(applicationHint ?? hint);
        }

        protected virtual Task<object> ApplicationStartup(object hint = null) => Task.FromResult(hint);

        protected abstract Task NavigateToFirstViewModel(object hint = null);
    }

    public interface IMvxViewModelLoader
    {
        IMvxViewModel LoadViewModel(MvxViewModelRequest request);

        IMvxViewModel LoadViewModel<TParameter>(MvxViewModelRequest request, TParameter parameter);
    }

    /// <summary>
    /// Builds the requested view model through IoC (unless the request holds an instance) and runs
    /// its lifecycle: Start, Prepare, Prepare(parameter), then Initialize, which goes on in the
    /// background while the view is shown.
    /// </summary>
    public class MvxViewModelLoader : IMvxViewModelLoader
    {
        public IMvxViewModel LoadViewModel(MvxViewModelRequest request) => Load(request, viewModel => { });

        public IMvxViewModel LoadViewModel<TParameter>(MvxViewModelRequest request, TParameter parameter) =>
            Load(request, viewModel => ((IMvxViewModel<TParameter>)viewModel).Prepare(parameter));

        private static IMvxViewModel Load(MvxViewModelRequest request, Action<IMvxViewModel> prepare)
        {
            var viewModel = request.ViewModelInstance ??= (IMvxViewModel)Mvx.IoCProvider.IoCConstruct(request.ViewModelType);
            viewModel.Start();
            viewModel.Prepare();
            prepare(viewModel);
            viewModel.Initialize().ContinueWith(
                task => Console.Error.WriteLine($"{request.ViewModelType.Name}.Initialize failed: {task.Exception}"),
                TaskContinuationOptions.OnlyOnFaulted);
            return viewModel;
        }
    }
}
