/*
 * Selects the object view shown in alert dialogs; None is 0, and some dialog methods take it as
 * nullable.
 */
namespace SkillReporter.Core.Models.Enums
{
    public enum AlertObjectViewType
    {
        None,
        Compare,
        Manikin,
        Editing,
        Restart,
        Warning,
        RenameSession,
        Download,
        SignIn,
        ExternalLink,
        Graduation,
        ManageAccount
    }
}
