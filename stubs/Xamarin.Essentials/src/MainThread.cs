// Stand-in for Xamarin.Essentials.MainThread: runs work on the host's UI dispatcher, or inline
// on the caller's thread when the host has set none.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        /// <summary>
        /// The host's UI dispatcher, which its UI thread also installs as SynchronizationContext.Current;
        /// null means every thread counts as the main thread.
        /// </summary>
        public static SynchronizationContext Dispatcher { get; set; }

        public static bool IsMainThread => Dispatcher == null || SynchronizationContext.Current == Dispatcher;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread) action();
            else Dispatcher.Post(_ => action(), null);
        }

        public static Task InvokeOnMainThreadAsync(Action action) =>
            InvokeOnMainThreadAsync(() => { action(); return Task.CompletedTask; });

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask)
        {
            if (IsMainThread) return funcTask();
            var done = new TaskCompletionSource<object>();
            Dispatcher.Post(async _ =>
            {
                try { await funcTask(); done.SetResult(null); }
                catch (Exception e) { done.SetException(e); }
            }, null);
            return done.Task;
        }
    }
}
