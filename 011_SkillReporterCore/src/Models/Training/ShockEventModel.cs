/*
 * A shock event with pre-shock and post-shock pause lengths. PeriShock is their sum, for example
 * 3000 + 2000 gives 5000, and JsonIgnore keeps it out of serialized JSON.
 */
using Zalrevel.TeamReporter.SummaryVideoLabelCreator.QcprModels;
using Newtonsoft.Json;

namespace SkillReporter.Core.Models.Training
{
    public class ShockEventModel : BaseEventModel, IShockDeliveredEvent 
    {
        public long PreShock { get; set; }
        public long PostShock { get; set; }
        [JsonIgnore]
        public long PeriShock => PreShock + PostShock;
    }
}
