/*
 * Keeps three flags in Xamarin.Essentials Preferences, one per permission prompt, and each reads
 * as true until something stores a value. The key is the property's own name via nameof, so
 * renaming a property starts it again from true and leaves the old value unread.
 */
using Xamarin.Essentials;

namespace SkillReporter.App.Droid.Infrastructure
{
    public static class ShouldShowRationalePermission
    {
        public static bool InitalShouldShowRationaleLocationInUse
        {
            get => Preferences.Get(nameof(InitalShouldShowRationaleLocationInUse), true);
            set => Preferences.Set(nameof(InitalShouldShowRationaleLocationInUse), value);
        }

        public static bool InitalShouldShowRationaleLocationAlways
        {
            get => Preferences.Get(nameof(InitalShouldShowRationaleLocationAlways), true);
            set => Preferences.Set(nameof(InitalShouldShowRationaleLocationAlways), value);
        }

        public static bool InitalShouldShowRationaleBluetoothScanConnect
        {
            get => Preferences.Get(nameof(InitalShouldShowRationaleBluetoothScanConnect), true);
            set => Preferences.Set(nameof(InitalShouldShowRationaleBluetoothScanConnect), value);
        }
    }
}
