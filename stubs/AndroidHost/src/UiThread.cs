// The phone's UI thread: a single thread running everything posted to it in order. It is the
// SynchronizationContext of that thread, so awaits on the UI thread come back to it.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace AndroidHost
{
    public sealed class UiThread : SynchronizationContext
    {
        private readonly BlockingCollection<(SendOrPostCallback Callback, object State)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        private readonly Thread thread;
        private int pending;
        private long lastRunTicks = DateTime.UtcNow.Ticks;

        public UiThread()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        private void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in queue.GetConsumingEnumerable())
            {
                try
                {
                    callback(state);
                }
                catch (Exception e)
                {
                    Console.WriteLine($"[UI thread] {e}");
                }
                finally
                {
                    Interlocked.Exchange(ref lastRunTicks, DateTime.UtcNow.Ticks);
                    Interlocked.Decrement(ref pending);
                }
            }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            Interlocked.Increment(ref pending);
            queue.Add((d, state));
        }

        public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs the function on the UI thread and waits for it; its exception is thrown here.</summary>
        public T Run<T>(Func<T> function)
        {
            if (Thread.CurrentThread == thread)
                return function();

            T result = default;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(_ =>
                {
                    try { result = function(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                }, null);
                done.Wait();
            }
            if (error != null)
                throw error;
            return result;
        }

        public void Run(Action action) => Run(() => { action(); return 0; });

        /// <summary>Waits until no HTTP request is in flight and nothing has run on the UI thread for the quiet time (at most the given time).</summary>
        public void Settle(int quietMs = 150, int maxMs = 5000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(maxMs);
            while (DateTime.UtcNow < end)
            {
                var quiet = DateTime.UtcNow - new DateTime(Interlocked.Read(ref lastRunTicks), DateTimeKind.Utc);
                if (Volatile.Read(ref pending) == 0 && HttpRequests.InFlight == 0 && quiet.TotalMilliseconds >= quietMs)
                    return;
                Thread.Sleep(20);
            }
        }
    }
}
