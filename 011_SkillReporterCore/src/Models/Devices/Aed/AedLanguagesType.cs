/*
 * Languages for AED devices, numbered implicitly from Danish at 0 to Japanese at 15.
 */
namespace SkillReporter.Core.Models.Devices.Aed
{
    public enum AedLanguagesType
    {
        Danish,
        German,
        English,
        Spanish,
        French,
        Italian,
        Dutch,
        Norwegian,
        Polish,
        PortugalBrazil,
        Portugal,
        Finnish,
        Swedish,
        Chinese,
        Korean,
        Japanese
    }
}
