using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Zalrevel.Helpers
{
    /// <summary>
    /// Only the two storage permission names are asked for; any other name returns Unknown without
    /// asking.
    /// </summary>
    public static class NativePermission
    {
        /// <summary>Asks the phone for an Android permission, e.g. "android.permission.READ_EXTERNAL_STORAGE".</summary>
        public static Task<PermissionStatus> RequestPermissionAsync(string permission) => permission switch
        {
            "android.permission.READ_EXTERNAL_STORAGE" => Permissions.RequestAsync<Permissions.StorageRead>(),
            "android.permission.WRITE_EXTERNAL_STORAGE" => Permissions.RequestAsync<Permissions.StorageWrite>(),
            _ => Task.FromResult(PermissionStatus.Unknown),
        };
    }
}
