// Stand-in for Xamarin.Essentials.Permissions: the phone's runtime permissions. The host answers
// the requests: a permission is granted unless the host has put it in Denied.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Granted,
    }

    public static partial class Permissions
    {
        /// <summary>The permissions the host refuses (the user tapped "Deny").</summary>
        public static HashSet<Type> Denied { get; } = new HashSet<Type>();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().RequestAsync();

        public abstract class BasePermission
        {
            public virtual Task<PermissionStatus> RequestAsync()
                => Task.FromResult(Denied.Contains(GetType()) ? PermissionStatus.Denied : PermissionStatus.Granted);
        }

        public class StorageRead : BasePermission
        {
        }

        public class StorageWrite : BasePermission
        {
        }
    }
}
