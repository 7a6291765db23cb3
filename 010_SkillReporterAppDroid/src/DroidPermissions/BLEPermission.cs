using SkillReporter.Core.Infrastructure.Permissions;
using System;
using System.Collections.Generic;

namespace SkillReporter.App.Droid.DroidPermissions
{
    /// <summary>
    /// Lists the Bluetooth runtime permissions that the shared BLE permission logic requests on
    /// Android.
    /// </summary>
    public class BLEPermission : BlePermission
    {
        /**
         * This property overrides the property from Permissions.BlePermission class.
         * Returns the required Permissions for the Android application.
         * Permissions are required to access BLUETOOTH_SCAN and BLUETOOTH_CONNECT.
         * 
         * @return Pairs of BLE Permissions. 
         */
        public override (string, bool)[] RequiredPermissions
        {
            get
            {
                // Each entry pairs an Android permission name with a flag that is true for both
                // entries. A new array is built on each read.
                var permissions = new List<(string, bool)>();
                permissions.Add(new ValueTuple<string, bool>("android.permission.BLUETOOTH_SCAN", true));
                permissions.Add(new ValueTuple<string, bool>("android.permission.BLUETOOTH_CONNECT", true));

                return permissions.ToArray();
            }
        }
    }
}
