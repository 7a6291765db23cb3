using System;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using UsbManikin;
using Xunit;
using Zalrevel.Usb;
using Zalrevel.Usb.Constants.Enums;
using Zalrevel.Usb.Messages;
using Zalrevel.Usb.Messages.Commands;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;
using Zalrevel.Usb.Messages.Replies;

namespace SkillReporter.Tests.Usb
{
    /// <summary>
    /// Frames, replies and a Manikin reached through its serial port.
    /// </summary>
    public class UsbManikinTests
    {
        // A subscription reply: header 0x80 + RPL_SUBSCRIPTION, then Modify and the two wave bits.
        private static readonly byte[] SubscriptionReplyContent = { 0x80 + 0x6C, 0, 0, 0, 1, 0x03, 0x00 };

        [Fact]
        public void Command_is_framed_with_crc_and_cobs_and_its_reply_parses()
        {
            var command = new CmdSubscribeToChannels(WaveTypeFlags.AbsoluteDepthWave | WaveTypeFlags.VentWave);

            // The framed bytes are pinned as a whole, so any change in the CRC or COBS step fails
            // here.
            Assert.Equal(new byte[] { 0x00, 0x02, 0xA3, 0x01, 0x01, 0x03, 0x01, 0x03, 0x03, 0x20, 0x8E, 0x00 }, command.Framed);

            // The reply is COBS-encoded and parsed back, so the parser sees the same kind of frame
            // the device sends.
            var reply = Message.FromRawArray(ReplyMessage.FromByteArray(SubscriptionReplyContent).CobsEncoded);

            var subscription = Assert.IsType<RplSubscription>(reply);
            Assert.Equal(CommandTypeReadOrModify.Modify, subscription.CommandType);
            Assert.Equal(WaveTypeFlags.AbsoluteDepthWave | WaveTypeFlags.VentWave, subscription.WaveTypeFlags);
        }

        [Theory]
        [InlineData(6)]  // a parameter byte changed: the CRC no longer holds
        [InlineData(-1)] // cut to five bytes: shorter than header and CRC
        public void Corrupt_frame_is_refused(int corruptedByte)
        {
            var raw = ReplyMessage.FromByteArray(SubscriptionReplyContent).CobsEncoded;
            if (corruptedByte < 0)
                raw = raw.Take(5).ToArray();
            else
                raw[corruptedByte] ^= 0x01;

            // A corrupt frame gives null, not an exception.
            Assert.Null(Message.FromRawArray(raw));
        }

        [Fact]
        public async Task Compression_on_the_manikin_arrives_as_an_event_with_its_depth()
        {
            // The device is declared after the manikin, so it is disposed first.
            using var manikin = new Manikin(serialNumber: "USB-4242");
            var port = new SerialPort(manikin.PortName, 115200);
            port.Open();
            using var device = new Device(port);

            // DeviceType is asserted only after the version information has been read.
            await device.ExchangeAlivePingAsync();
            Assert.Equal("USB-4242", await device.ReadSerialNumberAsync());
            await device.ReadVersionInformationAsync();
            Assert.Equal(ZalrevelDeviceType.ResusciJunior, device.DeviceType);
            await device.ReadWaveInfosAsync();
            await device.WriteAsync(new CmdStart());
            await device.WriteAsync<RplSessionControl>(new CmdSessionControl(SessionCommand.Start, false, false));
            await device.SubscribeToAllWavesAsync();

            // TrySetResult keeps the first compression event; later ones are ignored rather than
            // throwing.
            var detected = new TaskCompletionSource<RplCompDetectEv>();
            var deepestSample = 0;
            device.ReplyReceived += (_, reply) => { if (reply is RplCompDetectEv compression) detected.TrySetResult(compression); };
            // A sample without a depth counts as 0.
            device.SensorMessageReceived += (_, sample) => deepestSample = Math.Max(deepestSample, sample.AbsoluteDepthWave ?? 0);

            await Task.Run(() => manikin.Compress(depthMm: 54));
            // The wait is capped at five seconds, so a missing event fails the test instead of
            // hanging it.
            var compressionEvent = await detected.Task.WaitAsync(TimeSpan.FromSeconds(5));

            Assert.Equal(DeviceState.OPER, device.DeviceState);
            // 54 mm arrives as 5400, in hundredths of a millimetre.
            Assert.Equal(5400, compressionEvent.PeekDepth);
            Assert.Equal(5400, deepestSample);
            // A last round trip: every byte the manikin sent is read before the port closes.
            await device.ExchangeAlivePingAsync();
        }
    }
}
