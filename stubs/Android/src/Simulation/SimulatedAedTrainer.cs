// Stand-in for an AED trainer: it advertises its state (extended response with serial number and
// firmware chunks) and obeys the remote commands a phone broadcasts as a 128-bit service UUID
// ("9c3c1ee208" + parameter, command, central id, short peripheral id, client type in hex),
// changing the state it advertises. Over a connection it takes a new name (the control service's name
// characteristic) and firmware through the McuMgr (SMP) service: image upload, test/confirm and reset,
// after which it runs and advertises the new image.
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using Android.Bluetooth;
using Android.Bluetooth.LE;

namespace Android.Simulation
{
    public class SimulatedAedTrainer : SimulatedPeripheral
    {
        private const ushort Everyone = 0xFFFF;
        private static readonly Guid Smp = Guid.Parse("8d53dc1d-1db7-4cd3-868b-8a527460aa84"), SmpCharacteristic = Guid.Parse("da2e7828-fbce-4e01-ae9e-261174997c48");
        private string _lastCommand;
        private byte[] _image = new byte[0];
        private bool _isImagePending;

        public SimulatedAedTrainer(byte deviceType, string name, string serialNumber)
            : base(deviceType, name, serialNumber)
        {
            Serve(Smp, SmpCharacteristic, GattProperty.WriteNoResponse | GattProperty.Notify, new byte[0], OnSmpRequest);
            Serve(CustomId(0x0900), CustomId(0x0903), GattProperty.Write, new byte[0], v => Name = Encoding.UTF8.GetString(v));
        }

        public Version FirmwareVersion { get; set; } = new Version(2, 1, 0, 37);
        public ushort PairedCentralId { get; private set; } = Everyone;
        public byte AudioVolume { get; private set; } = 50;
        public byte NumberOfScenarios { get; set; } = 6;
        public byte ScenarioIndex { get; private set; } = 1;
        public byte ScenarioState { get; private set; }
        public byte AudioLanguageId { get; private set; }
        public byte PadsOverride { get; private set; }
        public byte CprPauseDuration { get; private set; } = 1;
        public bool IsFullyAutomatic { get; private set; }
        public bool IsChildMode { get; private set; }
        public bool IsMetronomeOn { get; private set; } = true;
        public bool IsConfigured { get; private set; } = true;
        public bool IsBatteryLow { get; set; }

        /// <summary>CRC-16/CCITT (polynomial 0x1021, start 0xFFFF) of the ASCII serial number: the short id commands address.</summary>
        public ushort ShortId => Encoding.ASCII.GetBytes(SerialNumber).Aggregate((ushort)0xFFFF, (crc, b) =>
        {
            crc ^= (ushort)(b << 8);
            for (var i = 0; i < 8; i++) crc = (ushort)((crc & 0x8000) != 0 ? (crc << 1) ^ 0x1021 : crc << 1);
            return crc;
        });

        internal override void OnPhoneAdvertisement(AdvertiseData data)
        {
            foreach (var text in data.ServiceUuids.Select(u => u.Uuid.Guid.ToString("N")).Where(t => t.StartsWith("9c3c1ee208") && t != _lastCommand))
            {
                _lastCommand = text;
                var parameter = Convert.ToUInt32(text.Substring(10, 8), 16);
                var command = Convert.ToUInt16(text.Substring(18, 4), 16);
                var central = Convert.ToUInt16(text.Substring(22, 4), 16);
                var peripheral = Convert.ToUInt16(text.Substring(26, 4), 16);
                var isForMe = peripheral == ShortId || peripheral == Everyone && (central == Everyone || central == PairedCentralId);
                if (isForMe) Obey(command, parameter, central);
            }
        }

        private void Obey(ushort command, uint parameter, ushort central)
        {
            switch (command)
            {
                case 1: PairedCentralId = parameter == 1 ? central : Everyone; break;
                case 2: ScenarioIndex = (byte)parameter; break;
                case 3: AudioLanguageId = (byte)parameter; break;
                case 4: AudioVolume = (byte)parameter; break;
                case 5: IsChildMode = parameter == 2; break;
                case 6: IsMetronomeOn = parameter == 1; break;
                case 7: IsFullyAutomatic = parameter == 1; break;
                case 8: PadsOverride = (byte)parameter; break;
                case 9: CprPauseDuration = (byte)parameter; break;
                case 10: ScenarioState = (byte)parameter; break;
                case 12: Name = $"{(char)(parameter & 0xFF)}{(char)((parameter >> 8) & 0xFF)}"; break;
                case 13: IsConfigured = parameter == 1; break;
            }
        }

        /// <summary>
        /// An SMP request (op, flags, length, group, sequence, id, payload): image upload (group 1,
        /// id 1: offset, total length, data), image state (group 1, id 0: test or confirm) and reset
        /// (group 0, id 5), which restarts into a pending image. Each is answered with return code 0.
        /// </summary>
        private void OnSmpRequest(byte[] request)
        {
            var group = request[5];
            var id = request[7];
            var answer = new List<byte> { 0 };
            if (group == 1 && id == 1)
            {
                var offset = BitConverter.ToInt32(request, 8);
                if (offset == 0) _image = new byte[BitConverter.ToInt32(request, 12)];
                var data = request.Skip(16).ToArray();
                data.CopyTo(_image, offset);
                answer.AddRange(BitConverter.GetBytes(offset + data.Length));
            }
            else if (group == 1 && id == 0)
                _isImagePending = true;

            Notify(Smp, SmpCharacteristic, new byte[] { 3, 0, 0, (byte)answer.Count, 0, group, request[6], id }.Concat(answer).ToArray());
            if (group == 0 && id == 5)
                Restart(() =>
                {
                    if (_isImagePending) FirmwareVersion = VersionOf(_image) ?? FirmwareVersion;
                    _isImagePending = false;
                });
        }

        internal override byte[] NextAdvertisement()
        {
            const byte aedExtendedResponse = 5;
            var flags = (byte)((PadsOverride == 1 ? 3 : 0) | (IsFullyAutomatic ? 1 << 3 : 0) | (IsChildMode ? 1 << 4 : 0) | (IsMetronomeOn ? 1 << 5 : 0) | (IsConfigured ? 1 << 6 : 0));
            var serial = Encoding.UTF8.GetBytes(SerialNumber).Take(15).ToArray();
            var payload = new[] { aedExtendedResponse }.Concat(BitConverter.GetBytes(Clock)).Concat(BitConverter.GetBytes(PairedCentralId))
                .Concat(new byte[] { AudioVolume, NumberOfScenarios, ScenarioIndex, 0, AudioLanguageId, flags, 0, 0, 0 })
                .Concat(new[] { (byte)(0x10 | serial.Length) }).Concat(serial)
                .Concat(new byte[] { 0x26, (byte)FirmwareVersion.Major, (byte)FirmwareVersion.Minor })
                .Concat(BitConverter.GetBytes((short)FirmwareVersion.Build)).Concat(BitConverter.GetBytes((short)FirmwareVersion.Revision));
            return Advertisement((byte)(IsBatteryLow ? 2 : 1), payload.ToArray());
        }
    }
}
