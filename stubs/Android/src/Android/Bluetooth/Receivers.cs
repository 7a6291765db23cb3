// Stand-in for Mono.Android's intents and broadcast receivers, as far as the Bluetooth adapter's
// state broadcast needs them (Context.RegisterReceiver / UnregisterReceiver are reached as
// extension methods so the caller's source reads as on Android).
using System.Collections.Generic;
using Android.Simulation;

namespace Android.Content
{
    public partial class Intent
    {
        private readonly Dictionary<string, int> _extras = new Dictionary<string, int>();

        public Intent(string action) { Action = action; }

        public string Action { get; }

        public Intent PutExtra(string name, int value) { _extras[name] = value; return this; }

        public int GetIntExtra(string name, int defaultValue) => _extras.TryGetValue(name, out var value) ? value : defaultValue;
    }

    public class IntentFilter
    {
        public IntentFilter(string action) { Action = action; }

        public string Action { get; }
    }

    public abstract class BroadcastReceiver
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public static class ContextReceiverExtensions
    {
        public static Intent RegisterReceiver(this Context context, BroadcastReceiver receiver, IntentFilter filter)
        {
            Radio.RegisterReceiver(context, receiver, filter.Action);
            return null;
        }

        public static void UnregisterReceiver(this Context context, BroadcastReceiver receiver) => Radio.UnregisterReceiver(receiver);
    }
}
