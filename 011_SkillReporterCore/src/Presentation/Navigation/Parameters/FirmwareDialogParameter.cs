/*
 * Pairs a manikin name with a firmware restriction type for a firmware dialog. Both are read-only
 * once the constructor sets them.
 */
using SkillReporter.Core.Models.Enums;

namespace SkillReporter.Core.Presentation.Navigation.Parameters
{
    public class FirmwareDialogParameter : IParameter
    {
        public string ManikinName { get; }

        public FirmwareRestrictionType FirmwareRestrictionType { get; }

        public FirmwareDialogParameter(string manikinName, FirmwareRestrictionType firmwareRestrictionType)
        {
            ManikinName = manikinName;
            FirmwareRestrictionType = firmwareRestrictionType;
        }
    }
}
