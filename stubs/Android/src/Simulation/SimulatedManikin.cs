// Stand-in for a CPR training manikin with a Bluetooth LE link (the Little and Resusci families):
// it advertises its type, status, firmware, serial number and last score, serves the device
// information, battery, compression, ventilation, feedback, session, guideline, lifetime and
// control characteristics, and, when told to compress or ventilate, notifies waves, complete
// events, feedback and a score computed from what it was told. Told to (buttonless DFU or the
// DfuMode characteristic) it restarts into its bootloader, takes a firmware image over the secure
// DFU service and restarts running it. Value layouts are little-endian and mirror the value types
// Zalrevel.Ble reads.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.Bluetooth;

namespace Android.Simulation
{
    public class SimulatedManikin : SimulatedPeripheral
    {
        private const GattProperty R = GattProperty.Read, W = GattProperty.Write, N = GattProperty.Notify;
        private static readonly Guid Compression = CustomId(0x0100), Ventilation = CustomId(0x0200), Feedback = CustomId(0x0300),
            Session = CustomId(0x0400), Guidelines = CustomId(0x0500), LifeTime = CustomId(0x0600), Control = CustomId(0x0900);
        private static readonly Guid SecureDfu = StandardId(0xFE59), DfuControlPoint = Guid.Parse("8ec90001-f315-4f60-9fb8-838830daea50"),
            DfuPacket = Guid.Parse("8ec90002-f315-4f60-9fb8-838830daea50"), ButtonlessDfu = Guid.Parse("8ec90003-f315-4f60-9fb8-838830daea50");

        private readonly List<(byte Depth, byte Rate, bool IncompleteRelease, bool IncorrectHandPosition)> _compressions = new List<(byte, byte, bool, bool)>();
        private readonly List<(ushort Volume, byte Rate, ushort InflationTime)> _ventilations = new List<(ushort, byte, ushort)>();
        // Compressions (true) and ventilations (false) per cycle: a cycle of each starts where the other kind ends.
        private readonly List<(bool Compressions, int Count)> _cycles = new List<(bool, int)>();
        private uint? _sessionStart;
        private uint _sessionEnd, _lastCompression;
        private ushort _pauses;
        private int _advertisementIndex;
        private uint _lifetimeCompressions, _lifetimeVentilations;
        private Dictionary<Guid, Dictionary<Guid, SimulatedCharacteristic>> _application;
        private string _applicationName;
        private readonly List<byte> _image = new List<byte>();

        public SimulatedManikin(byte deviceType, string name, string serialNumber, Version firmwareVersion = null)
            : base(deviceType, name, serialNumber)
        {
            Serve(StandardId(0x180A), StandardId(0x2A25), R, Encoding.UTF8.GetBytes(serialNumber));
            Serve(StandardId(0x180A), StandardId(0x2A26), R, null);
            Serve(StandardId(0x180A), StandardId(0x2A28), R, null);
            Serve(StandardId(0x180F), StandardId(0x2A19), R | N, new byte[] { 80 });

            foreach (var id in new ushort[] { 0x0101, 0x0102, 0x0103, 0x0104 }) Serve(Compression, CustomId(id), N, new byte[0]);
            foreach (var id in new ushort[] { 0x0201, 0x0202 }) Serve(Ventilation, CustomId(id), N, new byte[0]);
            Serve(Feedback, CustomId(0x0301), N, new byte[0]);

            Serve(Session, CustomId(0x0401), R | W | N, new byte[3], OnSessionControl);
            Serve(Session, CustomId(0x0402), R | W, new byte[1]);
            Serve(Session, CustomId(0x0403), R | N, new byte[19]);
            Serve(Session, CustomId(0x0404), R | N, new byte[4]);
            Serve(Session, CustomId(0x0405), W, new byte[1]);
            foreach (var id in new ushort[] { 0x0406, 0x0407, 0x0408, 0x0409, 0x040B, 0x040C, 0x040D }) Serve(Session, CustomId(id), R, new byte[0]);
            // Hand position is sensed by the Resusci family (types 10 and up) and Little Baby (4).
            if (deviceType >= 10 || deviceType == 4) Serve(Session, CustomId(0x040A), R, new byte[0]);
            Serve(Session, CustomId(0x040F), W, new byte[1]);

            // Its family's official limits: adult, child (Junior) or infant (Baby).
            var family = deviceType is 4 or 15 or 16 ? 2 : deviceType is 3 or 6 or 17 or 20 ? 1 : 0;
            byte[] Description(byte organisation) => new byte[] { organisation, 0xE4, 0x07, 1, 0, (byte)family, 0, 0xE4, 0x07, 1, 1 };
            Serve(Guidelines, CustomId(0x0501), R, new byte[] { 1 });
            Serve(Guidelines, CustomId(0x0502), W, new byte[1]);
            Serve(Guidelines, CustomId(0x0503), R | W, new byte[] { 30, 30, 30 });
            Serve(Guidelines, CustomId(0x0504), R | W, family == 2 ? new byte[] { 35, 45, 0 } : new byte[] { 50, 60, 0 });
            Serve(Guidelines, CustomId(0x0505), R, new byte[] { 10, 5 });
            Serve(Guidelines, CustomId(0x0506), R | W, new byte[] { 100, 120 });
            Serve(Guidelines, CustomId(0x0507), R, new byte[] { 5, 2 });
            Serve(Guidelines, CustomId(0x0508), R | W, new byte[] { 5, 7, 9, 10, 60, 80, 80 });
            Serve(Guidelines, CustomId(0x0509), R | W, new byte[] { 8, 10 });
            Serve(Guidelines, CustomId(0x050A), R, new byte[] { 0xE8, 0x03, 0xD0, 0x07 });
            Serve(Guidelines, CustomId(0x050B), R | W, new[] { new ushort[] { 500, 600 }, new ushort[] { 300, 400 }, new ushort[] { 30, 50 } }[family].SelectMany(BitConverter.GetBytes).ToArray());
            Serve(Guidelines, CustomId(0x050C), R | W, new byte[] { 2, 2, 2 });
            Serve(Guidelines, CustomId(0x050D), R | W, new byte[3]);
            Serve(Guidelines, CustomId(0x050E), R, new byte[] { 1, 1, 1, 1, 0 });
            Serve(Guidelines, CustomId(0x050F), R | W, new byte[] { 1, 1, 1, 0 });
            // An official guideline's description (not user-defined) loads its limits: those the manikin started with.
            var official = Enumerable.Range(0x0503, 11).Select(id => CustomId((ushort)id)).Where(id => Characteristic(Guidelines, id).Properties.HasFlag(W))
                .ToDictionary(id => id, id => Characteristic(Guidelines, id).Value);
            Serve(Guidelines, CustomId(0x0510), R | W, Description(0), v =>
            {
                if (v[6] == 0) foreach (var limit in official) Characteristic(Guidelines, limit.Key).Value = limit.Value.ToArray();
            });
            Serve(Guidelines, CustomId(0x0511), R, new byte[] { 100, 0 });
            // The official guidelines it keeps (AHA, ERC): each one's description, then its limits in the characteristics' order.
            Serve(Guidelines, CustomId(0x0512), R, new byte[] { 0, 1 }.SelectMany(organisation => Description(organisation)
                .Concat(official.Where(limit => limit.Key != CustomId(0x050D)).SelectMany(limit => limit.Value))).ToArray());

            Serve(LifeTime, CustomId(0x0601), R, new byte[8]);
            foreach (var id in new ushort[] { 0x0602, 0x0603, 0x0604 }) Serve(LifeTime, CustomId(id), R, new byte[0]);

            Serve(Control, CustomId(0x0901), R | W, new byte[1], v => Characteristic(Control, CustomId(0x0901)).Value = new byte[] { 1 });
            Serve(Control, CustomId(0x0902), R | W, new byte[1], v => EnterBootloader());
            Serve(Control, CustomId(0x0903), W, new byte[0], v => Name = Encoding.UTF8.GetString(v));
            Serve(Control, CustomId(0x0904), R, null);
            Serve(SecureDfu, ButtonlessDfu, W | N, new byte[0], v => { Notify(SecureDfu, ButtonlessDfu, new byte[] { 0x20, v.FirstOrDefault(), 1 }); EnterBootloader(); });
            SetFirmwareVersion(firmwareVersion ?? new Version(1, 4, 2, 134));
        }

        public Version FirmwareVersion { get; private set; }

        /// <summary>Running its bootloader: named DfuTarg, serving only the DFU control point and packet characteristics.</summary>
        public bool IsInDfuMode => _application != null;

        public byte BatteryLevel
        {
            get => Characteristic(StandardId(0x180F), StandardId(0x2A19)).Value[0];
            set => Notify(StandardId(0x180F), StandardId(0x2A19), new[] { value });
        }

        public bool IsSessionRunning { get; private set; }

        /// <summary>The compression depth limits (mm) of the active guideline, as last written.</summary>
        public string DepthLimits => $"{Characteristic(Guidelines, CustomId(0x0504)).Value[0]}-{Characteristic(Guidelines, CustomId(0x0504)).Value[1]} mm";

        /// <summary>
        /// Runs compressions at the given rate (per minute): a depth wave, a complete event and a
        /// feedback per compression (and its score too in moving-average scoring mode), then the score
        /// of all compressions and ventilations so far. A pause of 3 s after them is reported as
        /// compression inactivity, each second, until the next compression or the session's end.
        /// </summary>
        public async Task CompressAsync(byte depthInMm, byte ratePerMinute = 110, int count = 1, bool incompleteRelease = false, bool incorrectHandPosition = false)
        {
            var period = 60000 / Math.Max((int)ratePerMinute, 1);
            for (var i = 0; i < count; i++)
            {
                var start = _lastCompression = Clock;
                if (IsSessionRunning) _sessionStart ??= start;
                AddToCycle(true);
                var releaseDepth = (byte)(incompleteRelease ? 8 : 0);
                for (var step = 1; step <= 10; step++)
                {
                    var depth = step <= 5 ? depthInMm * step / 5 : releaseDepth + (depthInMm - releaseDepth) * (10 - step) / 5;
                    Notify(Compression, CustomId(0x0101), Bytes(w => { w.AddRange(BitConverter.GetBytes(start + (uint)(step * period / 20))); w.Add((byte)depth); }));
                    await Task.Delay(period / 20);
                }

                _compressions.Add((depthInMm, ratePerMinute, incompleteRelease, incorrectHandPosition));
                _lifetimeCompressions++;
                Notify(Compression, CustomId(0x0102), Bytes(w =>
                {
                    w.AddRange(BitConverter.GetBytes(start));
                    w.AddRange(BitConverter.GetBytes((ushort)(period / 4)));
                    w.AddRange(BitConverter.GetBytes((ushort)(period / 2)));
                    w.AddRange(new[] { depthInMm, releaseDepth, ratePerMinute, (byte)(incorrectHandPosition ? 1 : 0), (byte)(incompleteRelease ? 1 : 0) });
                }));
                var depthLimits = Characteristic(Guidelines, CustomId(0x0504)).Value;
                // Too deep, too shallow (hands off), incomplete release (hands released), else a plain compression
                // (whose level marks inactivity).
                Notify(Feedback, CustomId(0x0301), depthInMm > depthLimits[1] ? new byte[] { 3, 1 } : depthInMm < depthLimits[0] ? new byte[] { 1, 1 }
                    : incompleteRelease ? new byte[] { 2, 1 } : new byte[] { 0, 0 });
                if (Characteristic(Session, CustomId(0x0405)).Value[0] == 1) UpdateScore();
                await Task.Delay(period / 2);
            }
            UpdateScore();
            ReportInactivity(_lastCompression = Clock);
        }

        /// <summary>Gives ventilations of the given volume (ml): a volume wave and a complete event each, then the score.</summary>
        public async Task VentilateAsync(ushort volumeInMl, int count = 1, byte ratePerMinute = 10, ushort inflationTimeInMs = 1000)
        {
            for (var i = 0; i < count; i++)
            {
                var start = Clock;
                AddToCycle(false);
                for (var step = 1; step <= 10; step++)
                {
                    var volume = (int)(step <= 5 ? volumeInMl * step / 5 : volumeInMl * (10 - step) / 5);
                    Notify(Ventilation, CustomId(0x0201), Bytes(w => { w.AddRange(BitConverter.GetBytes(start + (uint)(step * inflationTimeInMs / 5))); w.AddRange(BitConverter.GetBytes(volume)); }));
                    await Task.Delay(inflationTimeInMs / 5);
                }

                _ventilations.Add((volumeInMl, ratePerMinute, inflationTimeInMs));
                _lifetimeVentilations++;
                Notify(Ventilation, CustomId(0x0202), Bytes(w =>
                {
                    w.AddRange(BitConverter.GetBytes(start));
                    w.AddRange(BitConverter.GetBytes((int)inflationTimeInMs));
                    w.AddRange(BitConverter.GetBytes((int)volumeInMl));
                    w.Add(ratePerMinute);
                }));
            }
            UpdateScore();
        }

        internal override byte[] NextAdvertisement()
        {
            if (IsInDfuMode)
            {
                var name = Encoding.UTF8.GetBytes(Name);
                return new byte[] { 2, 0x01, 0x06, (byte)(name.Length + 1), 0x09 }.Concat(name).ToArray();
            }
            const byte deviceInfo = 3, serialNumber = 4, scoring = 1;
            var status = (byte)(BatteryLevel <= 15 ? 2 : 1);
            var timestamp = BitConverter.GetBytes(Clock);
            switch (_advertisementIndex++ % 3)
            {
                case 0:
                    return Advertisement(status, new[] { deviceInfo }.Concat(timestamp)
                        .Concat(new[] { (byte)FirmwareVersion.Major, (byte)FirmwareVersion.Minor, (byte)FirmwareVersion.Build, (byte)FirmwareVersion.Revision, (byte)(IsSessionRunning ? 1 : 0), BatteryLevel }).ToArray());
                case 1:
                    return Advertisement(status, new[] { serialNumber }.Concat(timestamp).Concat(Encoding.UTF8.GetBytes(SerialNumber)).ToArray());
                default:
                    var good = _compressions.Count(c => IsGoodDepth(c.Depth));
                    return Advertisement(status, new[] { scoring }.Concat(timestamp)
                        .Concat(BitConverter.GetBytes((ushort)_compressions.Count)).Concat(BitConverter.GetBytes((ushort)good)).Concat(new byte[2])
                        .Concat(new[] { (byte)(_compressions.Count == 0 ? 0 : _compressions.Average(c => c.Rate)), (byte)(_compressions.Count == 0 ? 0 : _compressions.Average(c => c.Depth)), (byte)0 })
                        .Concat(BitConverter.GetBytes((ushort)_ventilations.Count)).ToArray());
            }
        }

        private void SetFirmwareVersion(Version version)
        {
            FirmwareVersion = version;
            Characteristic(StandardId(0x180A), StandardId(0x2A26)).Value = Characteristic(StandardId(0x180A), StandardId(0x2A28)).Value = Encoding.UTF8.GetBytes(version.ToString(3));
            // Its application (Little packages) and main (Resusci packages) modules run the one image.
            var numbers = new[] { (byte)version.Major, (byte)version.Minor, (byte)version.Build, (byte)version.Revision };
            Characteristic(Control, CustomId(0x0904)).Value = new byte[] { 1 }.Concat(numbers).Concat(new byte[] { 7 }).Concat(numbers).ToArray();
        }

        private void EnterBootloader() => Restart(() =>
        {
            _application = Services;
            _applicationName = Name;
            Services = new Dictionary<Guid, Dictionary<Guid, SimulatedCharacteristic>>();
            Name = "DfuTarg";
            Serve(SecureDfu, DfuControlPoint, W | N, new byte[0], OnDfuControlPoint);
            Serve(SecureDfu, DfuPacket, GattProperty.WriteNoResponse, new byte[0], _image.AddRange);
        });

        /// <summary>Create (1) starts a new image, execute (4) restarts into it; each is answered with 0x60, the op code and success (1).</summary>
        private void OnDfuControlPoint(byte[] value)
        {
            const byte create = 1, execute = 4;
            var opCode = value.FirstOrDefault();
            if (opCode == create) _image.Clear();
            // Every op code is answered with success and nothing more; Nordic's bootloader returns
            // offset and CRC to Select (6) and Calculate Checksum (3), and checks the image before
            // Execute.
            Notify(SecureDfu, DfuControlPoint, new byte[] { 0x60, opCode, 1 });
            if (opCode != execute) return;

            Restart(() =>
            {
                Name = _applicationName;
                Services = _application;
                Characteristic(Control, CustomId(0x0902)).Value = new byte[1];
                SetFirmwareVersion(VersionOf(_image) ?? FirmwareVersion);
                _application = null;
            });
        }

        private void OnSessionControl(byte[] value)
        {
            const byte start = 1, stop = 2, abort = 3, autoStart = 4, forceStart = 5;
            switch (value.FirstOrDefault())
            {
                case start: case autoStart: case forceStart:
                    _compressions.Clear();
                    _ventilations.Clear();
                    _cycles.Clear();
                    _pauses = 0;
                    // An auto-started episode begins with its first compression.
                    _sessionStart = value.FirstOrDefault() == autoStart ? null : Clock;
                    IsSessionRunning = true;
                    UpdateScore();
                    break;
                case stop: case abort:
                    UpdateScore();
                    IsSessionRunning = false;
                    break;
            }
            Notify(Session, CustomId(0x0401), value);
        }

        private void AddToCycle(bool compression)
        {
            if (_cycles.Count == 0 || _cycles[^1].Compressions != compression) _cycles.Add((compression, 0));
            _cycles[^1] = (compression, _cycles[^1].Count + 1);
        }

        /// <summary>After 3 s without compressions: the inactivity start, then the seconds of inactivity each second.</summary>
        private void ReportInactivity(uint lastCompression) => Task.Run(async () =>
        {
            await Task.Delay(3000);
            if (_lastCompression == lastCompression && IsSessionRunning)
            {
                _pauses++;
                Notify(Compression, CustomId(0x0104), BitConverter.GetBytes(Clock));
            }
            while (_lastCompression == lastCompression && IsSessionRunning && IsConnected)
            {
                Notify(Compression, CustomId(0x0103), BitConverter.GetBytes((ushort)((Clock - lastCompression) / 1000)));
                await Task.Delay(1000);
            }
        });

        private bool IsGoodDepth(byte depth)
        {
            var limits = Characteristic(Guidelines, CustomId(0x0504)).Value;
            return depth >= limits[0] && depth <= limits[1];
        }

        /// <summary>Score and statistics of the compressions and ventilations so far, against the active guideline.</summary>
        private void UpdateScore()
        {
            var depthLimits = Characteristic(Guidelines, CustomId(0x0504)).Value;
            var rateLimits = Characteristic(Guidelines, CustomId(0x0506)).Value;
            var volumeLimits = Characteristic(Guidelines, CustomId(0x050B)).Value;
            double n = Math.Max(_compressions.Count, 1), v = Math.Max(_ventilations.Count, 1);
            byte Pct(int count, double of) => (byte)Math.Round(100 * count / of);

            var tooShallow = _compressions.Count(c => c.Depth < depthLimits[0]);
            var tooDeep = _compressions.Count(c => c.Depth > depthLimits[1]);
            var tooSlow = _compressions.Count(c => c.Rate < rateLimits[0]);
            var tooFast = _compressions.Count(c => c.Rate > rateLimits[1]);
            var incomplete = _compressions.Count(c => c.IncompleteRelease);
            var ventilationRateLimits = Characteristic(Guidelines, CustomId(0x0509)).Value;
            var shallowVentilations = _ventilations.Count(x => x.Volume < BitConverter.ToUInt16(volumeLimits, 0));
            var excessiveVentilations = _ventilations.Count(x => x.Volume > BitConverter.ToUInt16(volumeLimits, 2));
            var slowVentilations = _ventilations.Count(x => x.Rate < ventilationRateLimits[0]);
            var fastVentilations = _ventilations.Count(x => x.Rate > ventilationRateLimits[1]);
            var incorrectHandPositions = _compressions.Count(c => c.IncorrectHandPosition);

            var reductions = new[] { Pct(tooShallow, n) * 40 / 100, Pct(tooDeep, n) * 20 / 100, Pct(tooSlow, n) * 20 / 100, Pct(tooFast, n) * 20 / 100, Pct(incomplete, n) * 20 / 100, Pct(incorrectHandPositions, n) * 20 / 100 };
            var compressionScore = _compressions.Count == 0 ? 0 : Math.Max(0, 100 - reductions.Sum());
            var ventilationReductions = new[] { Pct(shallowVentilations, v) / 2, Pct(excessiveVentilations, v) / 2 };
            var ventilationScore = _ventilations.Count == 0 ? 0 : 100 - ventilationReductions.Sum();
            var totalScore = _ventilations.Count == 0 ? compressionScore : (compressionScore + ventilationScore) / 2;

            Notify(Session, CustomId(0x0403), new[] { (byte)totalScore, (byte)compressionScore, (byte)ventilationScore, (byte)0,
                (byte)reductions[0], (byte)reductions[1], (byte)0, (byte)reductions[2], (byte)reductions[3], (byte)reductions[4], (byte)reductions[5], (byte)0,
                (byte)ventilationReductions[0], (byte)ventilationReductions[1], (byte)0, (byte)0, (byte)0, (byte)0, (byte)0 });
            Notify(Session, CustomId(0x0404), new byte[4]);

            var averageDepth = (byte)(_compressions.Count == 0 ? 0 : _compressions.Average(c => c.Depth));
            var averageRate = (byte)(_compressions.Count == 0 ? 0 : _compressions.Average(c => c.Rate));
            Characteristic(Session, CustomId(0x0408)).Value = Bytes(w =>
            {
                w.Add(averageDepth); w.AddRange(BitConverter.GetBytes(0f));
                w.AddRange(new[] { Pct(_compressions.Count - tooShallow - tooDeep, n), Pct(tooDeep, n), Pct(tooShallow, n), Pct(_compressions.Count - incomplete, n) });
            });
            Characteristic(Session, CustomId(0x0409)).Value = Bytes(w =>
            {
                w.Add(averageRate); w.AddRange(BitConverter.GetBytes(0f));
                w.AddRange(new[] { Pct(_compressions.Count - tooSlow - tooFast, n), Pct(tooFast, n), Pct(tooSlow, n) });
            });
            // The episode: from the session's start (or first compression) to its end, or to now while it runs.
            if (IsSessionRunning) _sessionEnd = Clock;
            var start = _sessionStart ?? _sessionEnd;
            var episode = Math.Max(_sessionEnd - start, 1);
            var handsOn = _compressions.Sum(c => 60000 / Math.Max((int)c.Rate, 1));
            Characteristic(Session, CustomId(0x0406)).Value = Bytes(w => { w.AddRange(BitConverter.GetBytes((long)start)); w.AddRange(BitConverter.GetBytes((long)_sessionEnd)); w.AddRange(BitConverter.GetBytes((long)(_sessionEnd - start))); });
            ushort[] PerCycle(bool compressions)
            {
                var counts = _cycles.Where(c => c.Compressions == compressions).Select(c => c.Count).DefaultIfEmpty(0).ToList();
                return new[] { (ushort)counts.Count(c => c > 0), (ushort)counts.Average(), (ushort)counts.Max(), (ushort)counts.Min() };
            }
            Characteristic(Session, CustomId(0x0407)).Value = new[] { (ushort)_compressions.Count }.Concat(PerCycle(true))
                .Concat(new[] { (ushort)_compressions.Count(c => IsGoodDepth(c.Depth) && c.Rate >= rateLimits[0] && c.Rate <= rateLimits[1] && !c.IncompleteRelease && !c.IncorrectHandPosition),
                    (ushort)(handsOn / 1000), (ushort)Math.Min(100, Math.Round(100.0 * handsOn / episode)), _pauses })
                .SelectMany(BitConverter.GetBytes).ToArray();
            if (Services[Session].ContainsKey(CustomId(0x040A))) Characteristic(Session, CustomId(0x040A)).Value = new[] { Pct(_compressions.Count - incorrectHandPositions, n) };
            Characteristic(Session, CustomId(0x040B)).Value = new[] { (ushort)_ventilations.Count }.Concat(PerCycle(false))
                .Concat(new[] { (ushort)(_ventilations.Count == 0 ? 0 : _ventilations.Average(x => x.InflationTime)) }).SelectMany(BitConverter.GetBytes).ToArray();
            Characteristic(Session, CustomId(0x040C)).Value = Bytes(w =>
            {
                w.AddRange(BitConverter.GetBytes((ushort)(_ventilations.Count == 0 ? 0 : _ventilations.Average(x => x.Volume)))); w.AddRange(BitConverter.GetBytes(0f));
                w.AddRange(new[] { Pct(_ventilations.Count - shallowVentilations - excessiveVentilations, v), Pct(excessiveVentilations, v), Pct(shallowVentilations, v) });
            });
            Characteristic(Session, CustomId(0x040D)).Value = Bytes(w =>
            {
                w.Add((byte)(_ventilations.Count == 0 ? 0 : _ventilations.Average(x => x.Rate))); w.AddRange(BitConverter.GetBytes(0f));
                w.AddRange(new[] { Pct(_ventilations.Count - slowVentilations - fastVentilations, v), Pct(fastVentilations, v), Pct(slowVentilations, v) });
            });
            Characteristic(LifeTime, CustomId(0x0601)).Value = BitConverter.GetBytes(_lifetimeCompressions).Concat(BitConverter.GetBytes(_lifetimeVentilations)).ToArray();
        }

        private static byte[] Bytes(Action<List<byte>> write)
        {
            var bytes = new List<byte>();
            write(bytes);
            return bytes.ToArray();
        }
    }
}
