/*
 * Reacts to the system broadcast sent when location providers change by reading whether the GPS
 * provider is enabled and publishing that flag as a LocationStateMessage through the MvvmCross
 * messenger, so subscribers learn of the change without polling.
 */
using System;

using SkillReporter.Core.Infrastructure.Messages;
using Android.Content;
using Android.Locations;
using Android.App;
using MvvmCross.Plugin.Messenger;
using MvvmCross;

namespace SkillReporter.App.Droid.BroadcastReceivers
{
    [BroadcastReceiver(Enabled = true, Exported = false)]
    public class LocationProviderChangedReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            if (!LocationManager.ProvidersChangedAction.Equals(intent.Action))
            {
                return;
            }
            IMvxMessenger messenger = null;
            // The IoC provider can be null before setup has run; in that case, or when no
            // messenger is registered, the broadcast is dropped.
            Mvx.IoCProvider?.TryResolve<IMvxMessenger>(out messenger);
            if (messenger == null)
            { 
                return;
            }

            var locationManager = (LocationManager)Application.Context.GetSystemService(Context.LocationService);
            var isGpsEnabled = locationManager.IsProviderEnabled(LocationManager.GpsProvider);

            messenger.Publish(new LocationStateMessage(this, isGpsEnabled));
        }
    }
}
