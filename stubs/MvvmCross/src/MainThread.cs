// Stand-in for MvvmCross's main-thread dispatcher: how view models, collections and commands reach the UI thread.
using System;
using System.Threading.Tasks;

namespace MvvmCross.Base
{
    public abstract class MvxMainThreadDispatcher
    {
        /// <summary>The dispatcher in use; while null (no UI thread, e.g. in tests) everything runs inline.</summary>
        public static MvxMainThreadDispatcher Instance { get; set; }

        public abstract bool IsOnMainThread { get; }

        /// <summary>Queues the action to run on the UI thread.</summary>
        public abstract void Post(Action action);

        /// <summary>Runs the action on the UI thread: at once when already there, else queued.</summary>
        public static void Run(Action action)
        {
            var dispatcher = Instance;
            if (dispatcher == null || dispatcher.IsOnMainThread)
                action();
            else
                dispatcher.Post(action);
        }

        /// <summary>Runs the function on the UI thread; the task completes when the function's task does.</summary>
        public static Task<T> RunAsync<T>(Func<Task<T>> function)
        {
            var dispatcher = Instance;
            if (dispatcher == null || dispatcher.IsOnMainThread)
                return function();

            var completion = new TaskCompletionSource<T>();
            dispatcher.Post(async () =>
            {
                try
                {
                    completion.SetResult(await function());
                }
                catch (Exception e)
                {
                    completion.SetException(e);
                }
            });
            return completion.Task;
        }
    }
}
