using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Services.ApplicationServices.PhoneAction;
using SkillReporter.Core.Services.Files;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace SkillReporter.App.Droid.Services
{
    /**
 * This class is responsible for creating files on the device's file system.
 */

    public class FileService : BaseFileService
    {
        /// <summary>
        /// Used only to ask for storage permission before a file is created.
        /// </summary>
        private readonly IPhoneActionService phoneActionService;

        public TaskCompletionSource<string> DialogPickerCompletionSource { get; private set; }

        public FileService(IPhoneActionService phoneActionService)
        {
            this.phoneActionService = phoneActionService;
        }

        /**
         * This method overrides the method from BaseFileService.
         * Requests the storage permission before the file is created.
         * If the permission is granted, the file is created by the base implementation.
         * 
         * @param path is the path of the file to create.
         * @return the stream of the created file, or null if the permission was not granted.
         */
        public override async Task<Stream> CreateFileAsync(string path)
        {
            // Failures are reported to the shared async error handler and then rethrown, so
            // callers still see the exception.
            try
            {
                // This goes through the phone action service, not through the private method in
                // this class.
                var permissionsGranted = await phoneActionService.RequestStoragePermissionAsync();

                // A null stream means the user refused storage access, so callers must check for
                // null before writing.
                return permissionsGranted
                    ? await base.CreateFileAsync(path)
                    : null;
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /**
         * This checks the permission status of storage read and storage write.
         * Each permission that is not granted yet is requested.
         * Returns true only if both permissions are granted.
         * 
         * @return true if storage read and storage write are granted, otherwise false.
         */
        private async Task<bool> RequestStoragePermissionAsync()
        {
            // Both permissions are checked and requested in turn, even when the read permission
            // has already been refused.
            try
            {
                var storageReadPermissionStatus = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
                if (storageReadPermissionStatus != PermissionStatus.Granted)
                {
                    storageReadPermissionStatus = await Permissions.RequestAsync<Permissions.StorageRead>();
                }

                var storageWritePermissionStatus = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
                if (storageWritePermissionStatus != PermissionStatus.Granted)
                {
                    storageWritePermissionStatus = await Permissions.RequestAsync<Permissions.StorageWrite>();
                }

                // Returns true only when read and write are both granted; one refusal makes the
                // result false.
                return storageReadPermissionStatus == PermissionStatus.Granted
                    && storageWritePermissionStatus == PermissionStatus.Granted;
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }
    }
}
