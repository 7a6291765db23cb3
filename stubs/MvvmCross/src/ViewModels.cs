// Stand-in for MvvmCross's view-model types: property change notification on the UI thread and the view-model lifecycle.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MvvmCross.Base;

namespace MvvmCross.ViewModels
{
    public abstract class MvxNotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raised on the UI thread; the task completes once the handlers have run.</summary>
        public Task RaisePropertyChanged([CallerMemberName] string whichProperty = "") =>
            MvxMainThreadDispatcher.RunAsync(() =>
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(whichProperty));
                return Task.FromResult(true);
            });

        public Task RaisePropertyChanged<T>(Expression<Func<T>> property) =>
            RaisePropertyChanged(((MemberExpression)property.Body).Member.Name);

        /// <summary>An empty property name tells bindings that every property changed.</summary>
        public Task RaiseAllPropertiesChanged() => RaisePropertyChanged(string.Empty);

        /// <summary>Assigns and raises only when the value differs; returns whether it did.</summary>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;

            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void InvokeOnMainThread(Action action) => MvxMainThreadDispatcher.Run(action);

        /// <summary>Runs the work on the UI thread and completes when it has; with maskExceptions its errors are only logged.</summary>
        protected Task InvokeOnMainThreadAsync(Func<Task> action, bool maskExceptions = true) =>
            MvxMainThreadDispatcher.RunAsync(async () =>
            {
                try
                {
                    await action();
                }
                catch (Exception e) when (maskExceptions)
                {
                    Console.Error.WriteLine($"Exception masked on the main thread: {e}");
                }
                return true;
            });
    }

    public interface IMvxViewModel
    {
        void ViewCreated();
        void ViewAppearing();
        void ViewAppeared();
        void ViewDisappearing();
        void ViewDisappeared();
        void ViewDestroy(bool viewFinishing = true);
        void Start();
        void Prepare();
        Task Initialize();
    }

    public interface IMvxViewModel<TParameter> : IMvxViewModel
    {
        void Prepare(TParameter parameter);
    }

    public interface IMvxViewModelResult<TResult> : IMvxViewModel
    {
        /// <summary>Set by the navigation service; the view model completes it with its result.</summary>
        TaskCompletionSource<object> CloseCompletionSource { get; set; }
    }

    public interface IMvxViewModel<TParameter, TResult> : IMvxViewModel<TParameter>, IMvxViewModelResult<TResult>
    {
    }

    public abstract class MvxViewModel : MvxNotifyPropertyChanged, IMvxViewModel
    {
        public virtual void ViewCreated() { }
        public virtual void ViewAppearing() { }
        public virtual void ViewAppeared() { }
        public virtual void ViewDisappearing() { }
        public virtual void ViewDisappeared() { }
        public virtual void ViewDestroy(bool viewFinishing = true) { }
        public virtual void Start() { }
        public virtual void Prepare() { }
        public virtual Task Initialize() => Task.CompletedTask;
    }

    /// <summary>Base of presentation hints handed to the presenter through ChangePresentation.</summary>
    public abstract class MvxPresentationHint
    {
    }

    /// <summary>What the presenter is asked to show: a view-model type and, once loaded, its instance.</summary>
    public class MvxViewModelRequest
    {
        public MvxViewModelRequest(Type viewModelType)
        {
            ViewModelType = viewModelType;
        }

        public Type ViewModelType { get; }

        public IMvxViewModel ViewModelInstance { get; set; }
    }
}
