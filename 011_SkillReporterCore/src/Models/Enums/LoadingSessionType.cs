/*
 * Loading phases passed to IDialogService.ShowLoadingSessionAsync.
 */
namespace SkillReporter.Core.Models.Enums {
    public enum LoadingSessionType {

        SettingUp,
        Starting,
        LoadingResults
    }
}
