// Stand-in for MvvmCross's commands: canExecute gating, CanExecuteChanged on the UI thread, async commands that refuse to run twice at once.
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.Base;

namespace MvvmCross.Commands
{
    public interface IMvxCommand : ICommand
    {
        void Execute();

        void RaiseCanExecuteChanged();
    }

    public interface IMvxCommand<in T> : IMvxCommand
    {
        void Execute(T parameter);
    }

    public interface IMvxAsyncCommand : IMvxCommand
    {
        Task ExecuteAsync(object parameter = null);
    }

    public interface IMvxAsyncCommand<in T> : IMvxCommand<T>
    {
        Task ExecuteAsync(T parameter);
    }

    public abstract class MvxCommandBase
    {
        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged() =>
            MvxMainThreadDispatcher.Run(() => CanExecuteChanged?.Invoke(this, EventArgs.Empty));

        /// <summary>
        /// A bound CommandParameter arrives as given by XAML: a string becomes the enum or value
        /// type the command takes.
        /// </summary>
        protected static T Convert<T>(object parameter) => parameter switch
        {
            T value => value,
            null => default,
            _ when typeof(T).IsEnum => (T)Enum.Parse(typeof(T), parameter.ToString(), true),
            _ => (T)System.Convert.ChangeType(parameter, typeof(T), CultureInfo.InvariantCulture),
        };
    }

    public class MvxCommand : MvxCommandBase, IMvxCommand
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public MvxCommand(Action execute, Func<bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public bool CanExecute(object parameter) => canExecute?.Invoke() ?? true;

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
                execute();
        }

        public void Execute() => Execute(null);
    }

    public class MvxCommand<T> : MvxCommandBase, IMvxCommand<T>
    {
        private readonly Action<T> execute;

        /// <summary>
        /// Takes no canExecute, so CanExecute is always true here, unlike MvvmCross's
        /// MvxCommand&lt;T&gt;, whose constructor also accepts one.
        /// </summary>
        public MvxCommand(Action<T> execute)
        {
            this.execute = execute;
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => execute(Convert<T>(parameter));

        public void Execute(T parameter) => execute(parameter);

        public void Execute() => execute(default);
    }

    /// <summary>
    /// While an execution runs, the command cannot execute and further calls return at once.
    /// Execute(...) starts the work without waiting for it; ExecuteAsync(...) returns its task.
    /// </summary>
    public abstract class MvxAsyncCommandBase : MvxCommandBase
    {
        private readonly Func<bool> canExecute;
        private int running;

        protected MvxAsyncCommandBase(Func<bool> canExecute)
        {
            this.canExecute = canExecute;
        }

        public bool CanExecute(object parameter) => running == 0 && (canExecute?.Invoke() ?? true);

        public void Execute(object parameter) => ExecuteAsync(parameter);

        public void Execute() => ExecuteAsync(null);

        public async Task ExecuteAsync(object parameter = null)
        {
            if (!CanExecute(parameter) || Interlocked.Exchange(ref running, 1) == 1)
                return;

            RaiseCanExecuteChanged();
            try
            {
                await ExecuteCoreAsync(parameter);
            }
            finally
            {
                running = 0;
                RaiseCanExecuteChanged();
            }
        }

        protected abstract Task ExecuteCoreAsync(object parameter);
    }

    public class MvxAsyncCommand : MvxAsyncCommandBase, IMvxAsyncCommand
    {
        private readonly Func<Task> execute;

        public MvxAsyncCommand(Func<Task> execute, Func<bool> canExecute = null) : base(canExecute)
        {
            this.execute = execute;
        }

        protected override Task ExecuteCoreAsync(object parameter) => execute();
    }

    public class MvxAsyncCommand<T> : MvxAsyncCommandBase, IMvxAsyncCommand<T>
    {
        private readonly Func<T, Task> execute;

        /// <summary>
        /// canExecute is fixed to null here; MvvmCross's MvxAsyncCommand&lt;T&gt; also accepts a
        /// canExecute.
        /// </summary>
        public MvxAsyncCommand(Func<T, Task> execute) : base(null)
        {
            this.execute = execute;
        }

        public void Execute(T parameter) => ExecuteAsync(parameter);

        public Task ExecuteAsync(T parameter) => base.ExecuteAsync(parameter);

        protected override Task ExecuteCoreAsync(object parameter) => execute(Convert<T>(parameter));
    }
}
