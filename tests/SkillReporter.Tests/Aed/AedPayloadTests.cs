using System;
using Xunit;
using Zalrevel.Ble.Commands.Broadcaster;
using P = Zalrevel.Ble.Commands.Broadcaster.IAedBroadcastPayloadBuilder.EAedCommandParameters;

namespace SkillReporter.Tests.Aed
{
    public class AedPayloadTests
    {
        public static TheoryData<Func<IAedBroadcastPayloadBuilder, IAedBroadcastPayloadBuilder>, ushort, uint> Commands => new()
        {
            { b => b.WithPairCommand(), 1, 1 },
            { b => b.WithUnpairCommand(), 1, 2 },
            { b => b.WithScenario(3), 2, 3 },
            { b => b.WithAudioLanguage(P.LANGUAGE_GERMAN), 3, 8 },
            { b => b.WithAudioVolume(75), 4, 75 },
            { b => b.WithPatientAge(P.CHILD), 5, 2 },
            { b => b.WithMetronomeDuringCpr(P.OFF), 6, 0 },
            { b => b.WithOperationalMode(P.MANUAL), 7, 2 },
            { b => b.WithPadsOverride(P.FORCE_PADS_ON), 8, 1 },
            { b => b.WithCprPauseDuration(P.CPR_CYCLE_NORWEGIAN), 9, 2 },
            { b => b.WithSessionControl(P.END_SCENARIO), 10, 1 },
            { b => b.WithSyncSessionTime(90), 11, 90 },
            // A name number goes as the ASCII codes of its two digits, the second first: 42 as '2' (0x32), '4' (0x34).
            { b => b.WithDeviceRenamedTo(42), 12, 0x3234 },
        };

        /// <summary>
        /// The payload is the 128-bit service id an AED trainer reads as "9c3c1ee208", the parameter (8 hex digits),
        /// the command (4), the central id (4), the peripheral id (4) and the client type (2).
        /// </summary>
        [Theory]
        [MemberData(nameof(Commands))]
        public void ThePayloadOfEachCommandCarriesItsCommandAndParameterWhereTheTrainerReadsThem(
            Func<IAedBroadcastPayloadBuilder, IAedBroadcastPayloadBuilder> command, ushort commandId, uint parameter)
        {
            var payload = command(new AedBroadcastPayloadBuilder().WithCentralId(12345).WithPeripheral("AED-7781")).Build().ToString("N");

            Assert.StartsWith("9c3c1ee208", payload);
            Assert.Equal(parameter, Convert.ToUInt32(payload.Substring(10, 8), 16));
            Assert.Equal(commandId, Convert.ToUInt16(payload.Substring(18, 4), 16));
            Assert.Equal(12345, Convert.ToUInt16(payload.Substring(22, 4), 16));
        }
    }
}
