/*
 * Sends settings to AED training manikins by building a payload and advertising it over BLE for a
 * short window. Most settings come in two forms. The per-device form first pairs the device if its
 * IsPair flag is false, then targets its serial number. The global form sends the same setting
 * twice, first to all paired and then to all unpaired peripherals. Every command goes through
 * BroadcastAsync, which lets only one advertisement run at a time and records failures in crash
 * analytics instead of throwing. Pairing state lives on the AedDevice itself: PairManikinAsync
 * sets it and UnpairManikinAsync clears it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Zalrevel.Ble;
using Zalrevel.Ble.Abstraction;
using Zalrevel.Ble.Broadcaster;
using Zalrevel.Ble.Commands.Broadcaster;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Models.Devices.Aed;
using SkillReporter.Core.Services.Analytics;

namespace SkillReporter.Core.Services.Manikins.Aed
{
    public class AedBroadcasteService : IAedBroadcasteService
    {
        /// <summary>
        /// Central id written into every payload, both through the shared builder and through the
        /// pair and unpair builders, so all commands from this service carry the same central id.
        /// </summary>
        private const ushort CentralId = 12345;

        private readonly ICrashAnalyticsService analyticsService;
        /// <summary>
        /// One-slot gate taken by BroadcastAsync, so concurrent callers queue and one command's
        /// stop/start/stop cycle cannot cut into another's advertisement.
        /// </summary>
        private readonly SemaphoreSlim semaphoreCommand = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Created once per service instance with the central id and the paired-peripherals target
        /// preset. Every setter starts its chain from it and adds a peripheral or target plus the
        /// setting.
        /// </summary>
        private IAedBroadcastPayloadBuilder StandardPayloadBuilder { get; } = new AedBroadcastPayloadBuilder()
            .WithCentralId(CentralId)
            .WithBroadcastToAllPairedPeripherals();

        public AedBroadcasteService(ICrashAnalyticsService analyticsService)
        {
            this.analyticsService = analyticsService;
        }

        /// <summary>
        /// Uses a fresh builder instead of StandardPayloadBuilder, so the payload holds only the
        /// central id, the serial number and the pair command.
        /// </summary>
        public async Task<bool> PairManikinAsync(AedDevice aed)
        {
            try
            {
                var payloadBuilder = new AedBroadcastPayloadBuilder()
                    .WithCentralId(CentralId)
                    .WithPeripheral(aed.SerialNumber)
                    .WithPairCommand();

                // BroadcastAsync catches broadcast errors itself, so the false result below comes
                // only from exceptions raised outside it, such as a null aed; IsPair then stays
                // unchanged.
                await BroadcastAsync(payloadBuilder);

                // Marks the device as paired so later per-device setters skip the extra pairing
                // broadcast.
                aed.IsPair = true;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike pairing, nothing here catches, so an exception raised outside BroadcastAsync
        /// reaches the caller. IsPair is cleared only after the two-second window ends.
        /// </summary>
        public async Task UnpairManikinAsync(AedDevice aed)
        {
            var payloadBuilder = new AedBroadcastPayloadBuilder()
                .WithCentralId(CentralId)
                .WithPeripheral(aed.SerialNumber)
                .WithUnpairCommand();

            await BroadcastAsync(payloadBuilder);

            aed.IsPair = false;
        }

        public async Task SetScenarioAsync(AedDevice aed, AedScenarioType scenarioType)
        {
            // Pairs on demand: an unpaired device gets a pair broadcast of about two seconds
            // before the scenario broadcast, so the call takes roughly four seconds in that case.
            if (!aed.IsPair)
            {
                await PairManikinAsync(aed);
            }

            // Targets one peripheral by serial number and sends the scenario enum as its unsigned
            // numeric value.
            var payloadBuilder = StandardPayloadBuilder
                .WithPeripheral(aed.SerialNumber)
                .WithScenario((uint)scenarioType);

            await BroadcastAsync(payloadBuilder);
        }

        /// <summary>
        /// Global form: two separate broadcast windows, paired peripherals then unpaired ones, so
        /// the call takes about four seconds. No device's IsPair flag is read or changed.
        /// </summary>
        public async Task SetScenarioAsync(AedScenarioType scenarioType)
        {
            var payloadBuilder = StandardPayloadBuilder
                .WithScenario((uint)scenarioType)
                .WithBroadcastToAllPairedPeripherals();

            await BroadcastAsync(payloadBuilder);

            // Second payload starts again from the shared builder and switches the target to
            // unpaired peripherals.
            payloadBuilder = StandardPayloadBuilder
                .WithScenario((uint)scenarioType)
                .WithBroadcastToAllUnpairedPeripherals();

            await BroadcastAsync(payloadBuilder);
        }

        /// <summary>
        /// Same pair-then-send pattern, passing the volume value through unchanged.
        /// </summary>
        public async Task SetAudioVolumeAsync(AedDevice aed, uint volume)
        {
            if (!aed.IsPair)
            {
                await PairManikinAsync(aed);
            }

            var payloadBuilder = StandardPayloadBuilder
                .WithPeripheral(aed.SerialNumber)
                .WithAudioVolume(volume);

            await BroadcastAsync(payloadBuilder);
        }

        public async Task SetAudioVolumeAsync(uint volume)
        {
            // Setting first, target second, in the same paired-then-unpaired sequence as the other
            // global setters.
            var payloadBuilder = StandardPayloadBuilder.WithAudioVolume(volume)
                         .WithBroadcastToAllPairedPeripherals();

            await BroadcastAsync(payloadBuilder);

            payloadBuilder = StandardPayloadBuilder.WithAudioVolume(volume)
                         .WithBroadcastToAllUnpairedPeripherals();

            await BroadcastAsync(payloadBuilder);
        }

        public async Task SetOperationalModeAsync(AedDevice aed, bool isFullyAutomatic)
        {
            if (!aed.IsPair)
            {
                await PairManikinAsync(aed);
            }

            // True maps to AUTO and false to MANUAL.
            var payloadBuilder = StandardPayloadBuilder
                .WithPeripheral(aed.SerialNumber)
                .WithOperationalMode(isFullyAutomatic ? IAedBroadcastPayloadBuilder.EAedCommandParameters.AUTO : IAedBroadcastPayloadBuilder.EAedCommandParameters.MANUAL);

            await BroadcastAsync(payloadBuilder);
        }

        public async Task SetOperationalModeAsync(bool isFullyAutomatic)
        {
            // Mode is computed once and reused for both the paired and the unpaired broadcast.
            var mode = isFullyAutomatic ? IAedBroadcastPayloadBuilder.EAedCommandParameters.AUTO : IAedBroadcastPayloadBuilder.EAedCommandParameters.MANUAL;

            var payloadBuilder = StandardPayloadBuilder.WithOperationalMode(mode)
                                                       .WithBroadcastToAllPairedPeripherals();

            await BroadcastAsync(payloadBuilder);

            payloadBuilder = StandardPayloadBuilder.WithOperationalMode(mode)
                                                    .WithBroadcastToAllUnpairedPeripherals();

            await BroadcastAsync(payloadBuilder);
        }

        public async Task SetMetronomeAsync(AedDevice aed, bool isMetronome)
        {
            if (!aed.IsPair)
            {
                await PairManikinAsync(aed);
            }

            // True sends ON and false sends OFF for the metronome during CPR.
            var payloadBuilder = StandardPayloadBuilder
                .WithPeripheral(aed.SerialNumber)
                .WithMetronomeDuringCpr(isMetronome
                    ? IAedBroadcastPayloadBuilder.EAedCommandParameters.ON
                    : IAedBroadcastPayloadBuilder.EAedCommandParameters.OFF);

            await BroadcastAsync(payloadBuilder);
        }

        public async Task SetMetronomeAsync(bool isMetronome)
        {
            var metronome = isMetronome ? IAedBroadcastPayloadBuilder.EAedCommandParameters.ON : IAedBroadcastPayloadBuilder.EAedCommandParameters.OFF;

            var payloadBuilder = StandardPayloadBuilder.WithMetronomeDuringCpr(metronome)
                                                       .WithBroadcastToAllPairedPeripherals();

            await BroadcastAsync(payloadBuilder);

            payloadBuilder = StandardPayloadBuilder.WithMetronomeDuringCpr(metronome)
                                                   .WithBroadcastToAllUnpairedPeripherals();

            await BroadcastAsync(payloadBuilder);
        }

        public async Task SetPadsAsync(AedDevice aed, PadsType pads)
        {
            if (!aed.IsPair)
            {
                await PairManikinAsync(aed);
            }

            // The pads type goes through the ToAedPads extension before it is placed in the
            // payload.
            var payloadBuilder = StandardPayloadBuilder
                .WithPeripheral(aed.SerialNumber)
                .WithPadsOverride(pads.ToAedPads());

            await BroadcastAsync(payloadBuilder);
        }

        public async Task SetPadsAsync(PadsType pads)
        {
            // The pads value is converted separately for each of the two broadcasts.
            var payloadBuilder = StandardPayloadBuilder
                .WithPadsOverride(pads.ToAedPads())
                .WithBroadcastToAllPairedPeripherals();

            await BroadcastAsync(payloadBuilder);

            payloadBuilder = StandardPayloadBuilder
                .WithPadsOverride(pads.ToAedPads())
                .WithBroadcastToAllUnpairedPeripherals();


            await BroadcastAsync(payloadBuilder);
        }

        public async Task SetChildModeAsync(AedDevice aed, bool isChildMode)
        {
            if (!aed.IsPair)
            {
                await PairManikinAsync(aed);
            }

            // True selects CHILD and false selects ADULT for patient age.
            var payloadBuilder = StandardPayloadBuilder
                .WithPeripheral(aed.SerialNumber)
                .WithPatientAge(isChildMode
                    ? IAedBroadcastPayloadBuilder.EAedCommandParameters.CHILD
                    : IAedBroadcastPayloadBuilder.EAedCommandParameters.ADULT);

            await BroadcastAsync(payloadBuilder);
        }

        public async Task SetChildModeAsync(bool isChildMode)
        {
            var patient = isChildMode ? IAedBroadcastPayloadBuilder.EAedCommandParameters.CHILD : IAedBroadcastPayloadBuilder.EAedCommandParameters.ADULT;

            var payloadBuilder = StandardPayloadBuilder.WithPatientAge(patient)
                                                       .WithBroadcastToAllPairedPeripherals();

            await BroadcastAsync(payloadBuilder);

            payloadBuilder = StandardPayloadBuilder.WithPatientAge(patient)
                                                   .WithBroadcastToAllUnpairedPeripherals();


            await BroadcastAsync(payloadBuilder);
        }


        public async Task SetLanguageAsync(AedDevice aed, AedLanguagesType languagesType)
        {
            if (!aed.IsPair)
            {
                await PairManikinAsync(aed);
            }

            // The language type goes through the ToAedLanguage extension into the payload's
            // audio-language field.
            var payloadBuilder = StandardPayloadBuilder
                .WithPeripheral(aed.SerialNumber)
                .WithAudioLanguage(languagesType.ToAedLanguage());

            await BroadcastAsync(payloadBuilder);
        }

        public async Task SetLanguageAsync(AedLanguagesType languagesType)
        {
            var payloadBuilder = StandardPayloadBuilder
                .WithAudioLanguage(languagesType.ToAedLanguage())
                .WithBroadcastToAllPairedPeripherals(); ;

            await BroadcastAsync(payloadBuilder);

            payloadBuilder = StandardPayloadBuilder
                .WithAudioLanguage(languagesType.ToAedLanguage())
                .WithBroadcastToAllUnpairedPeripherals();

            await BroadcastAsync(payloadBuilder);
        }

        public async Task SetPauseDurationAsync(AedDevice aed, CPRCycleDuration cprPauseDuration)
        {
            if (!aed.IsPair)
            {
                await PairManikinAsync(aed);
            }

            // The cycle duration goes through ToAedCprPauseDuration before it is written as the
            // CPR pause duration.
            var payloadBuilder = StandardPayloadBuilder
                .WithPeripheral(aed.SerialNumber)
                .WithCprPauseDuration(cprPauseDuration.ToAedCprPauseDuration());

            await BroadcastAsync(payloadBuilder);

        }

        public async Task SetPauseDurationAsync(CPRCycleDuration cprPauseDuration)
        {
            var payloadBuilder = StandardPayloadBuilder.WithCprPauseDuration(cprPauseDuration.ToAedCprPauseDuration())
                                                       .WithBroadcastToAllPairedPeripherals();

            await BroadcastAsync(payloadBuilder);

            payloadBuilder = StandardPayloadBuilder.WithCprPauseDuration(cprPauseDuration.ToAedCprPauseDuration())
                                                   .WithBroadcastToAllUnpairedPeripherals();

            await BroadcastAsync(payloadBuilder);
        }

        public async Task SetControlScenarioAsync(AedDevice aed, ControlScenarioType controlScenario)
        {
            if (!aed.IsPair)
            {
                await PairManikinAsync(aed);
            }

            // The control scenario goes through ToAedControlScenario and is sent as a
            // session-control value.
            var payloadBuilder = StandardPayloadBuilder
                .WithPeripheral(aed.SerialNumber)
                .WithSessionControl(controlScenario.ToAedControlScenario());

            await BroadcastAsync(payloadBuilder);
        }

        public async Task SetControlScenarioAsync(ControlScenarioType controlScenario)
        {
            var payloadBuilder = StandardPayloadBuilder.WithSessionControl(controlScenario.ToAedControlScenario())
                                                       .WithBroadcastToAllPairedPeripherals();

            await BroadcastAsync(payloadBuilder);

            payloadBuilder = StandardPayloadBuilder.WithSessionControl(controlScenario.ToAedControlScenario())
                                                   .WithBroadcastToAllUnpairedPeripherals();


            await BroadcastAsync(payloadBuilder);
        }
        

        /// <summary>
        /// Only a per-device form exists for time sync; it pairs first if needed, like the other
        /// per-device setters.
        /// </summary>
        public async Task SyncSessionTimeAsync(AedDevice aed, TimeSpan time)
        {
            if (!aed.IsPair)
            {
                await PairManikinAsync(aed);
            }

            // The uint cast drops the fraction of TotalSeconds: 1 min 30.7 s gives 90.7 and sends
            // 90.
            var payloadBuilder = StandardPayloadBuilder
                .WithPeripheral(aed.SerialNumber)
                .WithSyncSessionTime((uint)time.TotalSeconds);

            await BroadcastAsync(payloadBuilder);
        }



        /// <summary>
        /// Single path for every command. It waits its turn on the semaphore, stops any running
        /// advertisement, advertises the new payload, holds it for two seconds, then stops. Each
        /// call therefore takes at least two seconds plus any wait for earlier commands.
        /// </summary>
        private async Task BroadcastAsync(IAedBroadcastPayloadBuilder payloadBuilder)
        {
            try
            {
                await semaphoreCommand.WaitAsync();

                // Stops whatever advertisement is running, so each command starts from a stopped
                // broadcaster.
                await Broadcaster.Instance.StopBroadcastingAsync();

                // Build runs here, inside the gate, so the payload reflects the builder's state at
                // send time.
                await Broadcaster.Instance.StartBroadcastingShortCompanyUuidAndCustomPayloadAsync(payloadBuilder.Build());

                // Keeps the payload on air for two seconds so peripherals can receive it. The
                // caller's await lasts at least this long.
                await Task.Delay(TimeSpan.FromSeconds(2));

                // Ends the advertisement so the payload is not repeated after its window.
                await Broadcaster.Instance.StopBroadcastingAsync();
            }
            catch (Exception exception)
            {
                // The error is recorded and not rethrown, so callers continue as if the broadcast
                // had completed.
                analyticsService.TrackError(exception);
            }
            finally
            {
                // Runs on every path, so the next queued command can proceed even after a failed
                // broadcast.
                semaphoreCommand.Release();
            }
        }
    }
}
