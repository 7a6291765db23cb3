/*
 * Alert kinds that IDialogService.ShowInfoAsync takes with its title, message and button text.
 */
namespace SkillReporter.Core.Models.Enums
{
    public enum AlertType
    {
        Removing,
        Confirm,
        Prompt,
        Warning,
        SingOut
    }
}
