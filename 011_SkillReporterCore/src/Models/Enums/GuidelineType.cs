/*
 * Guideline sets that IGuidelinesService.SetGuidelineAsync applies to a manikin.
 */
namespace SkillReporter.Core.Models.Enums {
    public enum GuidelineType {

        Aha,                                    
        Erc,                                    
        Srfac,
        Custom
    }
}
