/*
 * Creates training-session export files in the app's local data folder and passes them to the
 * platform to share or open. The save methods build a path and create the file. They return the
 * path and the still-open stream together in a FileData, so the caller must write to or dispose
 * that stream. OpenFileAsync takes such a path.
 */
using SkillReporter.Core.Services.Files;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Models;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Training;
using Xamarin.Essentials;
using DeviceInfo = Xamarin.Essentials.DeviceInfo;

namespace SkillReporter.Core.Services.Files
{
    public class BaseFileService : IFileService
    {
        public virtual Task<FileData> SaveFileAsync(FileType fileType, params TraningSessionDataModel[] dataModels)
        {
            // The name carries only the day, so saving the same session twice on one day replaces
            // the earlier file, because File.Create truncates an existing file.
            string fileName = GenerateFileName(dataModels)+ "." + fileType.GetFileType();
            string fileNameWithPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), fileName);
            var stream = File.Create(fileNameWithPath);
            return Task.FromResult(new FileData(fileNameWithPath, stream));
        }

        public virtual Task<FileData> SaveFileAsync(byte[] bytes, string fileName)
        {
            string fileNameWithPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), fileName);
            var stream = File.Create(fileNameWithPath);
            // The returned stream stays open and is positioned after the written bytes, so a
            // reader must seek back to zero first.
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
            return Task.FromResult(new FileData(fileNameWithPath, stream));
        }
        
        public virtual Task<Stream> CreateFileAsync(string path)
        {
            // Unlike the save methods, this uses the path as given rather than placing the file
            // under local app data.
            return Task.FromResult(File.Create(path) as Stream);
        }

        public virtual Task OpenFileAsync(string path)
        {
            // Every platform except UWP goes through the share sheet instead of opening the file
            // directly.
            if (DeviceInfo.Platform != DevicePlatform.UWP)
            {
                return Share.RequestAsync(new ShareFileRequest
                {
                    File = new ShareFile(path)
                });
            }

            return Launcher.OpenAsync(new OpenFileRequest
            {
                File = new ReadOnlyFile(path),
                PresentationSourceBounds = DeviceInfo.Platform == DevicePlatform.iOS
                                         && DeviceInfo.Idiom == DeviceIdiom.Tablet
                    ? new Rectangle(0, 20, 0, 0)
                    : Rectangle.Empty
            });
        }

        protected string GenerateFileName(params TraningSessionDataModel[] dataModels)
        {
            // With one model, the name uses its title, or its manikin name when the title is
            // empty, giving yyyyMMdd_Title_Guideline_Session. An empty or multi-model array takes
            // the yyyyMMdd_table name.
            if (dataModels.Length == 1)
            {
                var dataModel = dataModels.First();
                var deviceName = string.IsNullOrEmpty(dataModel.Title) ? dataModel.DeviceInfo.ManikinName : dataModel.Title;
                return $"{DateTime.Now:yyyyMMdd}_{deviceName}_{dataModel.Guideline}_Session";
            }
            else
            {
                return $"{DateTime.Now:yyyyMMdd}_table";
            }
        }
    }
}
