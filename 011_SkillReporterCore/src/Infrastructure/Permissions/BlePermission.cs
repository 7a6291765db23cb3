/*
 * Abstract base for platform permissions, built on the Xamarin.Essentials platform permission base
 * class.
 */
using Xamarin.Essentials;

namespace SkillReporter.Core.Infrastructure.Permissions {
    public abstract class BlePermission : Xamarin.Essentials.Permissions.BasePlatformPermission {
        protected BlePermission() { }
    }
}
