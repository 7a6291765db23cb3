/*
 * Opens and creates files by path, and saves either sessions in a chosen FileType or raw bytes
 * under a name, returning FileData.
 */
using System.IO;
using System.Threading.Tasks;
using SkillReporter.Core.Models;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Training;

namespace SkillReporter.Core.Services.Files
{
    public interface IFileService
    {
        Task OpenFileAsync(string path);

        Task<Stream> CreateFileAsync(string path);

        Task<FileData> SaveFileAsync(FileType fileType, params TraningSessionDataModel[] dataModels);

        Task<FileData> SaveFileAsync(byte[] bytes, string fileName);
    }
}
