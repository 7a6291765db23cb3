/*
 * Copies a firmware image embedded as a manifest resource in a given assembly out to a file under
 * the app data directory and returns that file as a FileInfo. StageAsync resolves the resource by
 * substring match on ManifestResourceName and requires exactly one hit. It then asks for
 * external-storage permissions, recreates the target file and copies the resource stream into it.
 * ToString names the package as assembly/resource for log output.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

using Zalrevel.Helpers;
using Zalrevel.Helpers.Logging;

using Xamarin.Essentials;

namespace Zalrevel.Ble.Firmware
{
    public class FirmwarePackage : BindableObject, ILoggableObject
    {
        public Assembly SourceAssembly { get; }

        public string ManifestResourceName { get; }

        public FirmwarePackage(Assembly assembly, string manifestResourceName)
        {
            SourceAssembly = assembly;
            ManifestResourceName = manifestResourceName;
        }

        public override string ToString()
            => $"{SourceAssembly.GetName().Name}/{ManifestResourceName}";

        private async Task RequestPermissionsAsync()
        {
            await NativePermission.RequestPermissionAsync("android.permission.READ_EXTERNAL_STORAGE");
            await NativePermission.RequestPermissionAsync("android.permission.WRITE_EXTERNAL_STORAGE");
        }

        public async Task<FileInfo> StageAsync(string filename = "package.zip")
        {
            this.Info("Staging", "FirmwarePackages");

            // Matching uses Contains rather than equality, so "fw.zip" matches
            // "MyAssembly.Resources.fw.zip" but also "MyAssembly.Resources.old_fw.zip"; the count
            // check below reports such a case.
            var resourcesFound = SourceAssembly.GetManifestResourceNames()
                .Where(name => name.Contains(ManifestResourceName))
                .ToList();

            // Both this failure and the multiple-match one return null instead of throwing, so
            // callers must check the result for null.
            if (!resourcesFound.Any()) {
                Logger.Error($"Couldn't find resource named '{ManifestResourceName}' in assembly '{SourceAssembly.GetName().Name}'.", "FirmwarePackages");
                Logger.Info($"Resources found : {string.Join(", ", SourceAssembly.GetManifestResourceNames())}", "FirmwarePackages");
                return null;
            }
            if (resourcesFound.Count >= 2) {
                Logger.Error($"Found multiple resources named '{ManifestResourceName}' in assembly '{SourceAssembly.GetName().Name}' : {string.Join(", ", resourcesFound)}", "FirmwarePackages");
                return null;
            }

            // Exactly one name remains after the two checks, so SingleOrDefault returns it.
            var manifestResourceName = resourcesFound.SingleOrDefault();
            var currentAssemblyResourceStream = SourceAssembly.GetManifestResourceStream(manifestResourceName);

            await RequestPermissionsAsync();

            var firmwareDirectoryPath = Path.Combine(FileSystem.AppDataDirectory, "Firmware");
            var filesPath = Path.Combine(firmwareDirectoryPath, filename);

            if (!Directory.Exists(firmwareDirectoryPath))
                Directory.CreateDirectory(firmwareDirectoryPath);

            // A previously staged file with the same name is removed, so the copy starts from an
            // empty file.
            if (File.Exists(filesPath))
                File.Delete(filesPath);

			using (FileStream fileStream = new FileStream(filesPath, FileMode.Create))
			{
				// If the resource stream is null, an empty file is still created and returned.
				if (currentAssemblyResourceStream != null)
				{
					// Copies one byte per iteration for Length bytes, which needs a stream that
					// reports its Length.
					for (int i = 0; i < currentAssemblyResourceStream.Length; ++i)
						fileStream.WriteByte((byte)currentAssemblyResourceStream.ReadByte());
				}

				fileStream.Close();
			}

            this.Info($"Staged into {filesPath}", "FirmwarePackages");
            return new FileInfo(filesPath);
        }
    }
}
