// Counts the app's HTTP requests in flight (from System.Net.Http's diagnostic events), so the phone
// waits for the back-end's answers before it prints the screen.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace AndroidHost
{
    public sealed class HttpRequests : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        private static int inFlight;

        public static int InFlight => Volatile.Read(ref inFlight);

        public static void Watch() => DiagnosticListener.AllListeners.Subscribe(new HttpRequests());

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this, name => name.StartsWith("System.Net.Http.HttpRequestOut"));
        }

        public void OnNext(KeyValuePair<string, object> value)
        {
            if (value.Key == "System.Net.Http.HttpRequestOut.Start")
                Interlocked.Increment(ref inFlight);
            else if (value.Key == "System.Net.Http.HttpRequestOut.Stop")
                Interlocked.Decrement(ref inFlight);
        }

        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }
    }
}
