/*
 * Holds the AED devices for the screen opened by NavigateLanguageConfigAsync. Unlike
 * BaseTrainingParameter, its property has a public setter.
 */
using System.Collections.Generic;
using SkillReporter.Core.Models.Devices.Aed;

namespace SkillReporter.Core.Presentation.Navigation.Parameters
{
    public class LanguageConfigParameter : IParameter
    {
        public IEnumerable<AedDevice> AedDevices { get; set; }

        public LanguageConfigParameter(IEnumerable<AedDevice> aedDevices)
        {
            AedDevices = aedDevices;
        }
    }
}
