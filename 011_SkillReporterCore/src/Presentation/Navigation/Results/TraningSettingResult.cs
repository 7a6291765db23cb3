/*
 * Returns a session time type and a resuscitation protocol together as one result. Both are set by
 * the constructor and cannot change.
 */
using SkillReporter.Core.Models.Enums;

namespace SkillReporter.Core.Presentation.Navigation.Results
{
    public class TraningSettingResult : IResult
    {
        public SessionTimeType TimeType { get; }

        public ResuscitationProtocolType ProtocolType { get; }

        public TraningSettingResult(SessionTimeType timeType, ResuscitationProtocolType protocolType)
        {
            TimeType = timeType;
            ProtocolType = protocolType;
        }
    }
}
