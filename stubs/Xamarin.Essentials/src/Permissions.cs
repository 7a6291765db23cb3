// Stand-in for Xamarin.Essentials.Permissions and Platform: runtime permissions answered from the
// host's permission table (Android permission name -> the user's answer; granted when absent).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content.PM;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted,
    }

    public static partial class Permissions
    {
        /// <summary>The host's permission table: what the user answers for each Android permission.</summary>
        public static Dictionary<string, PermissionStatus> Table { get; } = new Dictionary<string, PermissionStatus>();

        /// <summary>How often the user denied each permission the app asked for: after one denial Android calls for a
        /// rationale; after the second it asks no more (the app must send the user to its settings).</summary>
        static readonly Dictionary<string, int> Denials = new Dictionary<string, int>();

        // The phone asks the same table, e.g. before it lets the app scan.
        static Permissions() => Android.Phone.IsGranted = permission => Answer(permission) == PermissionStatus.Granted;

        static PermissionStatus Answer(string permission)
        {
            lock (Table) return Table.TryGetValue(permission, out var status) ? status : PermissionStatus.Granted;
        }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() =>
            new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() =>
            new TPermission().RequestAsync();

        public static bool ShouldShowRationale<TPermission>() where TPermission : BasePermission, new() =>
            new TPermission().ShouldShowRationale();

        public abstract class BasePermission
        {
            public abstract Task<PermissionStatus> CheckStatusAsync();
            public abstract Task<PermissionStatus> RequestAsync();
            public abstract bool ShouldShowRationale();
        }

        public class BasePlatformPermission : BasePermission
        {
            public virtual (string androidPermission, bool isRuntime)[] RequiredPermissions => new (string, bool)[0];

            IEnumerable<string> RuntimePermissions => RequiredPermissions.Where(p => p.isRuntime).Select(p => p.androidPermission);

            public override Task<PermissionStatus> CheckStatusAsync() =>
                Task.FromResult(RuntimePermissions.All(p => Answer(p) == PermissionStatus.Granted)
                    ? PermissionStatus.Granted : PermissionStatus.Denied);

            public override Task<PermissionStatus> RequestAsync()
            {
                var missing = RuntimePermissions.Where(p => Answer(p) != PermissionStatus.Granted).ToList();
                if (missing.Count > 0)
                {
                    Console.WriteLine($"[Permissions] request {string.Join(", ", missing)}: denied");
                    lock (Denials) missing.ForEach(p => Denials[p] = Denials.GetValueOrDefault(p) + 1);
                }
                return CheckStatusAsync();
            }

            public override bool ShouldShowRationale()
            {
                lock (Denials) return RuntimePermissions.Any(p => Denials.GetValueOrDefault(p) == 1 && Answer(p) != PermissionStatus.Granted);
            }
        }

        public class LocationWhenInUse : BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions => new[]
            {
                ("android.permission.ACCESS_COARSE_LOCATION", true),
                ("android.permission.ACCESS_FINE_LOCATION", true),
            };
        }

        public class LocationAlways : BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions => new[]
            {
                ("android.permission.ACCESS_COARSE_LOCATION", true),
                ("android.permission.ACCESS_FINE_LOCATION", true),
                ("android.permission.ACCESS_BACKGROUND_LOCATION", true),
            };
        }

        public class StorageRead : BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions => new[]
            {
                ("android.permission.READ_EXTERNAL_STORAGE", true),
            };
        }

        public class StorageWrite : BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions => new[]
            {
                ("android.permission.WRITE_EXTERNAL_STORAGE", true),
            };
        }
    }

    public static class Platform
    {
        public static Android.App.Activity CurrentActivity { get; private set; }

        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle)
        {
            CurrentActivity = activity;
        }

        /// <summary>The activity hands on the user's answers to a permission request.</summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            lock (Permissions.Table)
            {
                for (var i = 0; i < permissions.Length && i < grantResults.Length; i++)
                {
                    Permissions.Table[permissions[i]] = grantResults[i] == Permission.Granted
                        ? PermissionStatus.Granted : PermissionStatus.Denied;
                }
            }
        }
    }
}
