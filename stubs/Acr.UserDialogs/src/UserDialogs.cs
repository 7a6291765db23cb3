// Stand-in for Acr.UserDialogs: a toast is printed as a line the host shows.
using System;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        void Toast(string message);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new ConsoleUserDialogs();

        public static Android.App.Activity Activity { get; private set; }

        public static void Init(Android.App.Activity activity)
        {
            Activity = activity;
        }

        class ConsoleUserDialogs : IUserDialogs
        {
            public void Toast(string message) => Console.WriteLine($"[Toast] {message}");
        }
    }
}
