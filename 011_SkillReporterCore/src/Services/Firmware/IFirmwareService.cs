/*
 * Updates or downgrades a device's firmware, reports UpdatingFirmwareProgress through IProgress,
 * and returns a bool.
 */
using System;
using System.Threading.Tasks;
using SkillReporter.Core.Models;
using SkillReporter.Core.Models.Devices;

namespace SkillReporter.Core.Services.Firmware
{
    public interface IFirmwareService
    {
        Task<bool> UpdateFirmwareAsync(ZalrevelDevice device, IProgress<UpdatingFirmwareProgress> progress);

        Task<bool> DowngradeFirmwareAsync(ZalrevelDevice device, IProgress<UpdatingFirmwareProgress> progress);
    }
}
