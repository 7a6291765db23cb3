using System;
using System.Threading.Tasks;
using Android.Simulation;
using Xunit;
using Zalrevel.Ble;
using Zalrevel.Ble.Commands.Broadcaster;
using Zalrevel.Ble.Constants.Enums;
using Zalrevel.Ble.Exceptions;
using Zalrevel.Ble.ServiceDefinitions;
using Zalrevel.Ble.ServiceDefinitions.Compression;
using EAedCommandParameters = Zalrevel.Ble.Commands.Broadcaster.IAedBroadcastPayloadBuilder.EAedCommandParameters;

namespace SkillReporter.Tests.Ble
{
    /// <summary>Zalrevel.Ble against the simulated radio; one class, so the shared scanner and radio are used by one test at a time.</summary>
    [Collection("Radio")]
    public class BleTests : IAsyncLifetime
    {
        /// <summary>
        /// The one peripheral a test added, taken off the radio in DisposeAsync so the next test
        /// starts with an empty radio.
        /// </summary>
        private SimulatedPeripheral _peripheral;

        public Task InitializeAsync() => Scanner.Instance.StartScanningAsync();

        public async Task DisposeAsync()
        {
            // Turned on first because a test may leave the radio off, and removing the peripheral
            // and stopping the scan need it on.
            Radio.IsOn = true;
            if (_peripheral != null) Radio.Remove(_peripheral);
            await Scanner.Instance.StopScanningAsync();
        }

        private async Task<Device> AppearedAsync(SimulatedPeripheral peripheral)
        {
            _peripheral = Radio.Add(peripheral);
            // Bounded at 5 s so a device that never appears fails the test instead of hanging it.
            return await Scanner.Instance.WaitForDeviceToAppearAsync(peripheral.Address).WaitAsync(TimeSpan.FromSeconds(5));
        }

        private static async Task Eventually(Func<bool> condition)
        {
            // Polls every 20 ms and fails after 5000 ms, that is 250 polls.
            for (var waited = 0; !condition(); waited += 20)
            {
                Assert.True(waited < 5000, "condition not met within 5 s");
                await Task.Delay(20);
            }
        }

        [Fact]
        public async Task ScanFindsAManikinWithItsTypeAndAdvertisedSerialNumber()
        {
            var device = await AppearedAsync(new SimulatedManikin((byte)ZalrevelDeviceType.LittleJunior, "Little Junior", "LJ-2041187"));

            // The device can appear before its advertised details are parsed, so the serial number
            // is awaited first.
            await Eventually(() => device.AdvertisedLittleInfo.SerialNumber != null);

            Assert.Equal(ZalrevelDeviceType.LittleJunior, device.DeviceType);
            Assert.Equal("LJ-2041187", device.AdvertisedLittleInfo.SerialNumber);
        }

        [Fact]
        public async Task ACompressionOfTheManikinArrivesAsACompleteEventWithItsDepth()
        {
            var manikin = new SimulatedManikin((byte)ZalrevelDeviceType.ResusciAnneQcpr, "Resusci Anne", "RA-5512");
            var device = await AppearedAsync(manikin);
            var completed = new TaskCompletionSource<CompressionCompleteEvent>();

            Assert.True(await device.ConnectAsync());
            // Subscribed before compressing, or the event could fire with no handler and the wait
            // would time out.
            Assert.True(await CompressionServiceDefinition.CompressionCompleteEvent.TrySubscribeAsync(device, e => completed.TrySetResult(e)));
            await manikin.CompressAsync(depthInMm: 55, ratePerMinute: 110);

            var compression = await completed.Task.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal(55, compression.MaxCompressionDepth);
            Assert.Equal(110, compression.CompressionRate);
            Assert.False(compression.IncompleteRelease);
        }

        [Fact]
        public async Task ABroadcastPayloadChangesTheAddressedAedTrainersLanguage()
        {
            var device = await AppearedAsync(new SimulatedAedTrainer((byte)ZalrevelDeviceType.AED, "AED Trainer", "AED-7781"));
            await Eventually(() => device.AdvertisedAedInfo.SerialNumber != null);

            var payload = new AedBroadcastPayloadBuilder()
                .WithCentralId(12345)
                .WithPeripheral(device.AdvertisedAedInfo.SerialNumber)
                .WithAudioLanguage(EAedCommandParameters.LANGUAGE_GERMAN)
                .Build();
            // Broadcasting is stopped in finally so a failed wait leaves no payload on air for
            // later tests.
            await Zalrevel.Ble.Broadcaster.Broadcaster.Instance.StartBroadcastingShortCompanyUuidAndCustomPayloadAsync(payload);
            try
            {
                await Eventually(() => device.AdvertisedAedInfo.AudioLanguageId == (byte)EAedCommandParameters.LANGUAGE_GERMAN);
            }
            finally
            {
                await Zalrevel.Ble.Broadcaster.Broadcaster.Instance.StopBroadcastingAsync();
            }
        }

        [Fact]
        public async Task ReadingWhatTheDeviceLacksRaisesTheLibrarysOwnExceptions()
        {
            var device = await AppearedAsync(new SimulatedManikin((byte)ZalrevelDeviceType.LittleAnneQcpr, "Little Anne QCPR", "LA-300400"));
            Assert.True(await device.ConnectAsync());

            // This manikin's session service lacks the hand-position characteristic and it has no
            // AED link service, so each lookup raises its own exception.
            await Assert.ThrowsAsync<CharacteristicNotFoundInServiceException>(() => SessionServiceDefinition.HandPositionStatistics.ReadAsync(device));
            await Assert.ThrowsAsync<ServiceNotFoundInDeviceException>(() => AedLinkServiceDefinition.AedEvent.ReadAsync(device));
            // Subscribing reports the missing service as false rather than throwing.
            Assert.False(await AedLinkServiceDefinition.AedEvent.TrySubscribeAsync(device, _ => { }));
        }

        [Fact]
        public async Task ALostManikinIsReportedAsUnexpectedlyDisconnected()
        {
            var device = await AppearedAsync(new SimulatedManikin((byte)ZalrevelDeviceType.LittleBaby, "Little Baby", "LB-900"));
            var lost = new TaskCompletionSource<Device>();
            void OnLost(object sender, Device d) { if (d == device) lost.TrySetResult(d); }
            Assert.True(await device.ConnectAsync());

            // Scanner is a singleton, so the handler is removed in finally or it would outlive
            // this test.
            Scanner.Instance.UnexpectedDisconnection += OnLost;
            try
            {
                Radio.Remove(_peripheral);
                await lost.Task.WaitAsync(TimeSpan.FromSeconds(5));
            }
            finally
            {
                Scanner.Instance.UnexpectedDisconnection -= OnLost;
            }
            Assert.False(device.IsConnected);
        }

        [Fact]
        public async Task AManikinNoLongerHeardDisappears()
        {
            var device = await AppearedAsync(new SimulatedManikin((byte)ZalrevelDeviceType.LittleAnne, "Little Anne", "LA-77"));
            var gone = new TaskCompletionSource<Device>();
            void OnGone(object sender, Device d) { if (d == device) gone.TrySetResult(d); }
            var timeout = Configuration.Instance.DisappearanceTimeoutInMilliseconds;
            // Shortened so the disappearance falls well within the 5 s wait; the old value is
            // restored in finally for later tests.
            Configuration.Instance.DisappearanceTimeoutInMilliseconds = 300;
            Scanner.Instance.DeviceDisappeared += OnGone;
            try
            {
                Radio.Remove(_peripheral);
                await gone.Task.WaitAsync(TimeSpan.FromSeconds(5));
            }
            finally
            {
                Scanner.Instance.DeviceDisappeared -= OnGone;
                Configuration.Instance.DisappearanceTimeoutInMilliseconds = timeout;
            }
            Assert.Null(Scanner.Instance.GetDeviceOrDefault(device.Id));
        }

        [Fact]
        public async Task SwitchingBluetoothOffIsReportedAndStopsScanning()
        {
            var states = new System.Collections.Generic.List<bool>();
            void OnState(object sender, bool isOn) => states.Add(isOn);
            Scanner.Instance.AdapterStateChanged += OnState;
            try
            {
                // The assertions right after this expect the adapter state and the stopped scan to
                // take effect at once.
                Radio.IsOn = false;

                Assert.False(Scanner.Instance.IsAdapterOn);
                Assert.False(Scanner.Instance.IsRunning);
                await Assert.ThrowsAsync<BluetoothAdapterIsOffException>(() => Scanner.Instance.StartScanningAsync());

                // Turned back on inside the try so the handler records true as well, giving
                // exactly one event per change.
                Radio.IsOn = true;
            }
            finally
            {
                Scanner.Instance.AdapterStateChanged -= OnState;
            }
            Assert.Equal(new[] { false, true }, states);
        }
    }
}
