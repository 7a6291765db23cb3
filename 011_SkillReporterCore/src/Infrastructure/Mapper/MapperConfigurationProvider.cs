/*
 * Builds a new AutoMapper configuration containing only MapperProfile on every call to
 * GetConfiguration; nothing is cached.
 */
using System.Runtime.InteropServices.ComTypes;
using Microsoft.Extensions.Configuration;
using AutoMapper;

namespace SkillReporter.Core.Infrastructure.Mapper {
    public class MapperConfigurationProvider : ConfigurationProvider {
        public static MapperConfiguration GetConfiguration() => new MapperConfiguration(
            cfg => { cfg.AddProfile(typeof(MapperProfile)); });
    }
}
