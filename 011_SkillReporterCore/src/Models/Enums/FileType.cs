/*
 * Export formats that IFileService.SaveFileAsync takes together with session data.
 */
namespace SkillReporter.Core.Models.Enums
{
    public enum FileType
    {
        Pdf,
        Xlsx,
        Csv,
        Xml,
        Ssj
    }
}
