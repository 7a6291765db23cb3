// Stand-in for MvvmCross.Forms' main-thread dispatcher: the UI thread is Xamarin.Forms' main thread.
using System;
using MvvmCross.Base;
using Xamarin.Forms;

namespace MvvmCross.Forms.Core
{
    public class MvxFormsMainThreadDispatcher : MvxMainThreadDispatcher
    {
        public override bool IsOnMainThread
        {
            get
            {
                try
                {
                    return !Device.IsInvokeRequired;
                }
                catch (InvalidOperationException)
                {
                    // No platform services (Forms.Init has not run): there is no UI thread, so run inline.
                    return true;
                }
            }
        }

        public override void Post(Action action) => Device.BeginInvokeOnMainThread(action);
    }
}
