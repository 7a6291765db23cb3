/*
 * Declares asynchronous control of an AED device: pairing and unpairing it, changing its scenario,
 * volume, operating mode, metronome, pads, child mode, language, pause duration and control
 * scenario, and syncing session time. Every setter except SyncSessionTimeAsync comes in two
 * overloads, one taking an AedDevice and one with no device argument, so a caller either names the
 * unit or issues the setting without one.
 */
using System;
using System.Threading.Tasks;
using SkillReporter.Core.Models.Devices.Aed;

namespace SkillReporter.Core.Services.Manikins.Aed
{
	public interface IAedBroadcasteService
	{
		/// <summary>
		/// Pairing reports its outcome as a bool, while unpairing returns no result.
		/// </summary>
		Task<bool> PairManikinAsync(AedDevice aed);

		Task UnpairManikinAsync(AedDevice aed);

		Task SetScenarioAsync(AedDevice aed, AedScenarioType scenarioType);

		Task SetScenarioAsync(AedScenarioType scenarioType);

		Task SetAudioVolumeAsync(AedDevice aed, uint volume);

		Task SetAudioVolumeAsync(uint volume);

		Task SetOperationalModeAsync(AedDevice aed, bool isFullyAutomatic);

		Task SetOperationalModeAsync(bool isFullyAutomatic);

		Task SetMetronomeAsync(AedDevice aed, bool isMetronome);

		Task SetMetronomeAsync(bool isMetronome);

		Task SetPadsAsync(AedDevice aed, PadsType pads);

		Task SetPadsAsync(PadsType pads);

		Task SetChildModeAsync(AedDevice aed, bool isChildMode);

		Task SetChildModeAsync(bool isChildMode);

		Task SetLanguageAsync(AedDevice aed, AedLanguagesType languagesType);

		Task SetLanguageAsync(AedLanguagesType languagesType);

		Task SetPauseDurationAsync(AedDevice aed, CPRCycleDuration cprPauseDuration);

		Task SetPauseDurationAsync(CPRCycleDuration cprPauseDuration);

		Task SetControlScenarioAsync(AedDevice aed, ControlScenarioType controlScenario);

		Task SetControlScenarioAsync(ControlScenarioType controlScenario);

		Task SyncSessionTimeAsync(AedDevice aed, TimeSpan time);
	}
}
