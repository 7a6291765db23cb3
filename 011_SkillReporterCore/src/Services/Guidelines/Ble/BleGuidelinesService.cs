/*
 * Sends each guideline request for a manikin to one of two configuration objects, chosen by the
 * manikin's firmware type. Little firmware goes to the Little configuration, and every other
 * firmware type goes to the Resusci configuration. Both configurations are created once in the
 * constructor from the same setting service. The service holds no other state.
 */
using System.Threading.Tasks;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Devices.Manikins;
using SkillReporter.Core.Models.Training;
using SkillReporter.Core.Services.Guidelines.Ble.Configurations;
using SkillReporter.Core.Services.Settings;

namespace SkillReporter.Core.Services.Guidelines.Ble {
    internal class BleGuidelinesService {
        private readonly LittleGuidelinesConfiguration littleGuidelinesConfiguration;
        private readonly ResusciGuidelinesConfiguration resusciGuidelinesConfiguration;
        
        /// <summary>
        /// Both configurations get the same setting service, so limits and guidelines for either
        /// firmware family are read from one settings source.
        /// </summary>
        public BleGuidelinesService(ISettingService settingService) {
            littleGuidelinesConfiguration = new LittleGuidelinesConfiguration(settingService);
            resusciGuidelinesConfiguration = new ResusciGuidelinesConfiguration(settingService);
        }

        public Task<LimitsSettingsModel> GetLimitsAsync(ManikinDevice manikin) {
            // The test is "not Little" rather than "is Resusci", so any firmware type other than
            // Little, including values added later, takes the Resusci path.
            return manikin.DeviceFirmwareType != DeviceFirmwareType.Little 
                ? resusciGuidelinesConfiguration.GetLimitsAsync(manikin)
                : littleGuidelinesConfiguration.GetLimitsAsync(manikin);
        }

        /// <summary>
        /// The chosen configuration's task is returned without being awaited. Its failures reach
        /// the caller when it awaits, but a null manikin throws at once when DeviceFirmwareType is
        /// read.
        /// </summary>
        public Task ConfigureAHAGuideline(ManikinDevice manikin) {
            return manikin.DeviceFirmwareType != DeviceFirmwareType.Little
                ? resusciGuidelinesConfiguration.ConfigureAHAGuideline(manikin)
                : littleGuidelinesConfiguration.ConfigureAHAGuideline(manikin);
        }

        public Task ConfigureCustomGuideline(ManikinDevice manikin) {
            return manikin.DeviceFirmwareType != DeviceFirmwareType.Little
                ? resusciGuidelinesConfiguration.ConfigureCustomGuideline(manikin)
                : littleGuidelinesConfiguration.ConfigureCustomGuideline(manikin);
        }
    
        public Task ConfigureERCGuideline(ManikinDevice manikin) {
            return manikin.DeviceFirmwareType != DeviceFirmwareType.Little
                ? resusciGuidelinesConfiguration.ConfigureERCGuideline(manikin)
                : littleGuidelinesConfiguration.ConfigureERCGuideline(manikin);
        }

        public Task ConfigureSRFACGuideline(ManikinDevice manikin) {
            return manikin.DeviceFirmwareType != DeviceFirmwareType.Little
                ? resusciGuidelinesConfiguration.ConfigureSRFACGuideline(manikin)
                : littleGuidelinesConfiguration.ConfigureSRFACGuideline(manikin);
        }

        /// <summary>
        /// Both flags are passed to whichever method is chosen. On the Little path they go to
        /// ChangeLittlesPreVentilationAsync, which decides how each flag is used.
        /// </summary>
        public Task SetHandPositionAndPreVentilation(ManikinDevice manikin, bool handPositionEnabled, bool preVentilationEnabled) {
            return manikin.DeviceFirmwareType != DeviceFirmwareType.Little
                ? resusciGuidelinesConfiguration.ChangeHandPositionAndPreVentilationFeedbackAsync(manikin, handPositionEnabled, preVentilationEnabled)
                : littleGuidelinesConfiguration.ChangeLittlesPreVentilationAsync(manikin, handPositionEnabled, preVentilationEnabled);
        }
    }
}
