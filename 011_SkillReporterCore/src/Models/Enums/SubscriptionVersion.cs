/*
 * Subscription and login tiers, from Unknown at 0 through the free and pro variants to Enterprise
 * at 6.
 */
using Newtonsoft.Json.Converters;
using System.Text.Json.Serialization;

namespace SkillReporter.Core.Models.Enums
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SubscriptionVersion
    {
        Unknown,
        Laerner,
        FreeWithLogin,
        FreeNoLogin, 
        ProWithLogin,
        ProNoLogin,
        Enterprise
    }
}
