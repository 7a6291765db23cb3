/*
 * Carries AED devices plus an IsAllDevices flag for scenario configuration. The two are set
 * independently, so nothing ties the flag to the contents of the list.
 */
using System.Collections.Generic;
using SkillReporter.Core.Models.Devices.Aed;

namespace SkillReporter.Core.Presentation.Navigation.Parameters
{
    public class ScenarioConfigParameter : IParameter
    {
        public bool IsAllDevices { get; }

        public IEnumerable<AedDevice> AedDevices { get; }

        public ScenarioConfigParameter(bool isAllDevices, IEnumerable<AedDevice> aedDevices)
        {
            IsAllDevices = isAllDevices;
            AedDevices = aedDevices;
        }
    }
}
