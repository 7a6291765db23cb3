/*
 * Groups a session time type, a chosen resuscitation protocol, a sequence of protocol values and a
 * CPR type into one IParameter, all fixed once at construction.
 */
using System.Collections.Generic;

using SkillReporter.Core.Models.Enums;

namespace SkillReporter.Core.Presentation.Navigation.Parameters
{
    public class TraningSettingParameter : IParameter
    {
        public SessionTimeType TimeType { get; }
        public ResuscitationProtocolType ProtocolType { get; }
        public IEnumerable<ResuscitationProtocolType> ResuscitationProtocolValues { get; }
        public CprType CprType { get; }
        public TraningSettingParameter(SessionTimeType timeType, ResuscitationProtocolType protocolType, IEnumerable<ResuscitationProtocolType> resuscitationProtocolValues, CprType cprType)
        {
            this.TimeType = timeType;
            this.ProtocolType = protocolType;
            // The reference is stored as given, so the enumerable is neither copied nor enumerated
            // here.
            this.ResuscitationProtocolValues = resuscitationProtocolValues;
            this.CprType = cprType;
        }
    }
}
