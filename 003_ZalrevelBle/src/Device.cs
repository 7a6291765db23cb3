using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Java.Util;
using Zalrevel.Ble.Abstraction;
using Zalrevel.Ble.AdvertisementInfos;
using Zalrevel.Ble.CharacteristicAccess;
using Zalrevel.Ble.Constants.Enums;
using Zalrevel.Ble.Devices.Cpr;
using Zalrevel.Ble.Exceptions;
using Zalrevel.Ble.Firmware;
using Zalrevel.Ble.Guidelines;
using Zalrevel.Ble.ServiceDefinitions;
using Zalrevel.Ble.ServiceDefinitions.Guideline;
using Zalrevel.Helpers;
using Zalrevel.Helpers.Logging;

namespace Zalrevel.Ble
{
    /// <summary>
    /// A peripheral seen by the Scanner: what it advertises, and its GATT connection over which
    /// characteristics are read, written and subscribed (one operation at a time, as Android
    /// requires).
    /// </summary>
    public class Device : BindableObject, IDevice, ILoggableObject
    {
        /// <summary>
        /// The lock is held for each GATT operation from its start until its callback or timeout,
        /// because Android accepts only one pending operation at a time.
        /// </summary>
        private readonly SemaphoreSlim _gattLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Each (service, characteristic) key holds the caller's handler, kept to match
        /// unsubscribes, and the dispatch that decodes the value and calls that handler. Access is
        /// locked because notifications arrive on the Bluetooth callback thread.
        /// </summary>
        private readonly Dictionary<(Guid, Guid), List<(Delegate Handler, Action<byte[]> Dispatch)>> _subscriptions = new Dictionary<(Guid, Guid), List<(Delegate, Action<byte[]>)>>();
        private readonly GattCallback _callback;
        private BluetoothGatt _gatt;
        /// <summary>
        /// Set before any disconnect this class starts, so GattCallback does not treat it as a lost
        /// link.
        /// </summary>
        private bool _isDisconnectExpected;

        internal Device(AdvertisementInfo advertisementInfo)
        {
            Id = advertisementInfo.BluetoothAddress;
            BluetoothDevice = BluetoothAdapter.DefaultAdapter.GetRemoteDevice(Id);
            AdvertisedAedInfo = new AdvertisedAedInfo(this);
            AdvertisedLittleInfo = new AdvertisedLittleInfo(this);
            CprMeterInterface = new CprMeterInterface(this);
            _callback = new GattCallback(this);
            // Runs last because UpdateValuesFrom needs the advertised-info objects created above.
            Update(advertisementInfo);
        }

        #region advertised

        public string Id { get; }

        public BluetoothDevice BluetoothDevice { get; }

        public event EventHandler<AdvertisementInfo> AdvertisementInfoReceived;

        public AdvertisementInfo AdvertisementInfo { get => GetValue<AdvertisementInfo>(); private set => SetValue(value); }

        public AdvertisedAedInfo AdvertisedAedInfo { get; }

        public AdvertisedLittleInfo AdvertisedLittleInfo { get; }

        public string AdvertisedName { get => GetValue<string>(); private set => SetValue(value); }

        /// <summary>The last name known for the device (advertised or given by RenameAsync).</summary>
        public string CachedName { get => GetValue<string>(); private set => SetValue(value); }

        public string Name => AdvertisedName ?? CachedName;

        public ZalrevelDeviceType DeviceType { get => GetValue(ZalrevelDeviceType.Unknown); private set => SetValue(value); }

        public Manufacturers Manufacturer { get => GetValue(Manufacturers.Unknown); private set => SetValue(value); }

        public int SignalStrengthDbm { get => GetValue(0); private set => SetValue(value); }

        /// <summary>
        /// 0 dBm counts as no reading. -60 and above is High, -61 to -75 is Medium, and -76 and
        /// below is Low.
        /// </summary>
        public SignalStrength SignalStrengthEnum => SignalStrengthDbm == 0 ? SignalStrength.Unknown : SignalStrengthDbm >= -60 ? SignalStrength.High : SignalStrengthDbm >= -75 ? SignalStrength.Medium : SignalStrength.Low;

        internal DateTime LastSeen { get; private set; }

        internal void Update(AdvertisementInfo info)
        {
            LastSeen = info.ReceivedAt;
            AdvertisementInfo = info;
            SignalStrengthDbm = info.Rssi;
            // SignalStrengthEnum is computed, so its change has to be raised by hand.
            RaisePropertyChanged(nameof(SignalStrengthEnum));
            // A packet without a name keeps the last known name instead of clearing it.
            if (!string.IsNullOrEmpty(info.DeviceName))
                AdvertisedName = CachedName = info.DeviceName;

            // Manufacturer and DeviceType change only on Zalrevel packets; other packets leave the
            // earlier values.
            if (info.Manufacturer == Manufacturers.Zalrevel)
            {
                Manufacturer = info.Manufacturer;
                DeviceType = info.DeviceType;
                if (ZalrevelDeviceTypes.LittleFamily.Contains(DeviceType))
                    AdvertisedLittleInfo.UpdateValuesFrom(info);
                else if (ZalrevelDeviceTypes.AedFamily.Contains(DeviceType))
                    AdvertisedAedInfo.UpdateValuesFrom(info);
            }

            // Raised after every property is updated, so handlers see the new state.
            AdvertisementInfoReceived?.Invoke(this, info);
        }

        #endregion

        #region connection

        public ConnectionState ConnectionState { get => GetValue(ConnectionState.Undefined); private set => SetValue(value); }

        public bool IsConnected => ConnectionState == ConnectionState.Connected;

        /// <summary>The next link loss (e.g. a reboot into DFU) is not reported as unexpected.</summary>
        public bool IgnoreNextUnexpectedDisconnection { get; set; }

        public ICprMeterInterface CprMeterInterface { get; }

        public async Task<bool> ConnectAsync()
        {
            // Only the Connected state returns early; Connecting does not.
            if (IsConnected)
                return true;
            if (!BluetoothAdapter.DefaultAdapter.IsEnabled)
                throw new BluetoothAdapterIsOffException();

            ConnectionState = ConnectionState.Connecting;
            // Each attempt gets fresh completion sources, so results left over from an earlier
            // link cannot complete this one.
            _callback.Connected = new TaskCompletionSource<bool>();
            _callback.ServicesDiscovered = new TaskCompletionSource<bool>();
            _isDisconnectExpected = false;
            // autoConnect false asks for a direct connection now rather than a background
            // connection.
            _gatt = BluetoothDevice.ConnectGatt(Android.App.Application.Context, false, _callback);
            try
            {
                // A disconnect during the wait completes Connected with false, and
                // DiscoverServices returning false also ends the attempt. WaitAsync throws
                // TimeoutException when the time runs out.
                if (await _callback.Connected.Task.WaitAsync(TimeSpan.FromMilliseconds(Configuration.Instance.IdleTimeoutInMilliseconds))
                    && _gatt.DiscoverServices()
                    && await _callback.ServicesDiscovered.Task.WaitAsync(TimeSpan.FromMilliseconds(Configuration.Instance.PreConnectionPingTimeout)))
                {
                    ConnectionState = ConnectionState.Connected;
                    this.Info("Connected", "Connection");
                    return true;
                }
            }
            catch (TimeoutException)
            {
                this.Warn("Connection timed out", "Connection");
            }

            // Marked as expected before Close, so no disconnect callback reports this as a lost
            // link. Clearing _gatt also fails GattCallback's check against the current link.
            _isDisconnectExpected = true;
            _gatt?.Close();
            _gatt = null;
            ConnectionState = ConnectionState.Undefined;
            Scanner.Instance.OnBluetoothError(this, BluetoothStatus.ConnectionFailed);
            return false;
        }

        public async Task DisconnectAsync()
        {
            // Kept in a local because OnDisconnected clears _gatt.
            var gatt = _gatt;
            if (gatt == null)
                return;

            ConnectionState = ConnectionState.Disconnecting;
            _isDisconnectExpected = true;
            // Created before Disconnect so that a quick callback is not missed.
            var disconnected = _callback.Disconnected = new TaskCompletionSource<bool>();
            gatt.Disconnect();
            // Waits at most the idle timeout, then closes either way.
            await Task.WhenAny(disconnected.Task, Task.Delay(Configuration.Instance.IdleTimeoutInMilliseconds));
            gatt.Close();
            // Called here because GattCallback skips OnDisconnected for an expected disconnect.
            OnDisconnected();
        }

        private void OnDisconnected()
        {
            var wasExpected = _isDisconnectExpected;
            _gatt = null;
            // Counts as seen now, so the scanner gives it time to advertise again before it is gone.
            LastSeen = DateTime.UtcNow;
            // An empty table makes the next SubscribeAsync write the descriptor again on the new
            // link.
            lock (_subscriptions) _subscriptions.Clear();
            IsAuthenticated = false;
            ConnectionState = ConnectionState.Undefined;
            // Fails the pending operation now instead of leaving it to time out.
            _callback.Fail();
            this.Info(wasExpected ? "Disconnected" : "Connection lost", "Connection");

            // Only an unexpected loss consumes IgnoreNextUnexpectedDisconnection; an expected
            // disconnect leaves the flag set. OnDeviceDisconnected is reported in every case.
            if (!wasExpected && IgnoreNextUnexpectedDisconnection)
                IgnoreNextUnexpectedDisconnection = false;
            else if (!wasExpected)
                Scanner.Instance.OnUnexpectedDisconnection(this);
            Scanner.Instance.OnDeviceDisconnected(this);
        }

        public bool IsAuthenticated { get => GetValue(false); private set => SetValue(value); }

        /// <summary>Unlocks the device's characteristics for this phone, where the device asks for it.</summary>
        public async Task AuthenticateIfNeededAsync()
        {
            if (IsAuthenticated)
                return;
            // A device without the authentication characteristic counts as authenticated whenever
            // it is connected.
            if (!await ControlServiceDefinition.Authentication.HasCharacteristicAsync(this))
            {
                IsAuthenticated = IsConnected;
                return;
            }

            // A reading of 0 leads to writing 1 and reading back. Only a read-back of 1 counts as
            // authenticated.
            if (await ControlServiceDefinition.Authentication.ReadAsync(this) == 0)
                await ControlServiceDefinition.Authentication.WriteAsync(this, 1);
            IsAuthenticated = await ControlServiceDefinition.Authentication.ReadAsync(this) == 1;
        }

        public async Task<bool> PairAsync()
        {
            if (BluetoothDevice.BondState != Bond.Bonded && !BluetoothDevice.CreateBond())
                return false;
            // Polls every 100 ms for up to the idle timeout; for example, a 5000 ms timeout allows
            // at most 50 polls.
            for (var waited = 0; BluetoothDevice.BondState != Bond.Bonded && waited < Configuration.Instance.IdleTimeoutInMilliseconds; waited += 100)
                await Task.Delay(100);
            return BluetoothDevice.BondState == Bond.Bonded;
        }

        public Task UnpairAsync()
        {
            if (BluetoothDevice.BondState != Bond.None && !BluetoothDevice.RemoveBond())
                throw new BluetoothUnpairingFailedException(Id, null);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Answers false when not connected.
        /// </summary>
        public Task<bool> HasServiceAsync(Guid serviceId)
            => Task.FromResult(_gatt?.GetService(UUID.FromString(serviceId.ToString())) != null);

        #endregion

        #region device information

        public Version SoftwareRevision { get => GetValue<Version>(); private set => SetValue(value); }

        public Version FirmwareVersion { get => GetValue<Version>(); private set => SetValue(value); }

        public List<FirmwareModule> FirmwareModules { get => GetValue<List<FirmwareModule>>(); private set => SetValue(value); }

        public FirmwareUpdateState FirmwareUpdateState { get => GetValue(FirmwareUpdateState.None); private set => SetValue(value); }

        public bool IsInDfuMode { get => GetValue(false); private set => SetValue(value); }

        public async Task ReadSoftwareRevisionAsync()
        {
            var text = await DeviceInformationServiceDefinition.SoftwareRevision.TryReadAsync(this);
            // A failed read, or text that is not two to four numeric parts, gives null. For
            // example, "1.2.3" parses but "1" does not.
            SoftwareRevision = Version.TryParse(text, out var version) ? version : null;
        }

        /// <summary>Reads the software revision and firmware modules, and whether registered packages would update any module.</summary>
        public async Task ReadFirmwareInformationAsync()
        {
            await ReadSoftwareRevisionAsync();
            var raw = await ControlServiceDefinition.FirmwareModules.TryReadAsync(this) ?? new byte[0];
            // Each module takes five bytes: the type, then four version parts. A partial tail is
            // ignored, so 12 bytes give two modules.
            FirmwareModules = Enumerable.Range(0, raw.Length / 5)
                .Select(i => new FirmwareModule(Id, DeviceType, (FirmwareModuleType)raw[i * 5], new Version(raw[i * 5 + 1], raw[i * 5 + 2], raw[i * 5 + 3], raw[i * 5 + 4])))
                .ToList();
            // The Application module's version wins; without one, the software revision is used.
            FirmwareVersion = FirmwareModules.FirstOrDefault(m => m.FirmwareModuleType == FirmwareModuleType.Application)?.Version ?? SoftwareRevision;
            // Overwrites any earlier state, including PostDfu, on every read.
            FirmwareUpdateState = GetNextModuleToUpdate() != null ? FirmwareUpdateState.PreparingForDfu : FirmwareUpdateState.None;
        }

        public FirmwareModule GetNextModuleToUpdate() => FirmwareModules?.FirstOrDefault(m => m.UpdatePackage != null);

        public async Task<bool> ReadIsInDfuModeAsync()
        {
            // A failed read yields null, and the lifted comparison then gives false.
            IsInDfuMode = Name?.Contains("DfuTarg") == true
                          || (await ControlServiceDefinition.DfuMode.TryReadAsync(this))?.FirstOrDefault() > 0;
            return IsInDfuMode;
        }

        /// <summary>Tells a CAN node to restart into its bootloader; the device drops the link when it does.</summary>
        public async Task EnterDfuModeAsync(CanModuleNodeId canModuleNodeId, FirmwareLevel firmwareLevel)
        {
            // Set before the write, since the device may drop the link as it restarts.
            IgnoreNextUnexpectedDisconnection = true;
            await ControlServiceDefinition.DfuMode.WriteAsync(this, new[] { (byte)canModuleNodeId, (byte)firmwareLevel });
            await DisconnectAsync();
        }

        public async Task RunFirmwareInstallationAsync(FirmwareInstallation firmwareInstallation)
        {
            // A failed installation leaves the device preparing for DFU: its modules still await the package.
            FirmwareUpdateState = FirmwareUpdateState.PreparingForDfu;
            await firmwareInstallation.RunAsync();
            FirmwareUpdateState = FirmwareUpdateState.PostDfu;
        }

        /// <summary>The battery level (0..1) last read.</summary>
        public double BatteryLevelPercent { get => GetValue(0.0); private set => SetValue(value); }

        /// <summary>Battery level 0..1, or -1 when it cannot be read.</summary>
        public async Task<double> ReadBatteryLevelAsync()
        {
            try
            {
                // The characteristic holds a percentage, so 85 becomes 0.85. A failed read keeps
                // the previous BatteryLevelPercent.
                return BatteryLevelPercent = await BatteryServiceDefinition.BatteryLevel.ReadAsync(this) / 100.0;
            }
            catch (Exception ex)
            {
                this.Warn($"Battery level : {ex.Message}");
                return -1;
            }
        }

        /// <summary>
        /// Advertised serial numbers win. The GATT read runs only when neither advertised info has
        /// one.
        /// </summary>
        public async Task<string> ReadSerialNumberAsync()
            => AdvertisedLittleInfo.SerialNumber ?? AdvertisedAedInfo.SerialNumber
               ?? (await DeviceInformationServiceDefinition.SerialNumber.TryReadAsync(this))?.SanitizeSerialNumber();

        public async Task RenameAsync(string name)
        {
            await ControlServiceDefinition.DeviceName.WriteAsync(this, name);
            // The names change only after the write succeeds.
            AdvertisedName = CachedName = name;
        }

        #endregion

        #region guidelines

        public Guideline ActiveGuideline { get => GetValue<Guideline>(); private set => SetValue(value); }

        public CompressionDetectionGuideline CompressionDetection { get => GetValue<CompressionDetectionGuideline>(); private set => SetValue(value); }

        /// <summary>Smallest volume (ml) the device counts as a ventilation.</summary>
        public ushort VentilationDetection { get => GetValue<ushort>(); private set => SetValue(value); }

        /// <summary>
        /// Reads the device's guidelines: the official ones it keeps, each with its own limits, then the
        /// active one from the guideline characteristics, which becomes ActiveGuideline.
        /// </summary>
        public async Task<IList<Guideline>> ReadGuidelinesAsync()
        {
            // Assigned only after all eight reads succeed. Any failed read throws and leaves
            // ActiveGuideline unchanged.
            ActiveGuideline = ToGuideline(new StoredGuideline
            {
                Description = await GuidelinesServiceDefinition.Description.ReadAsync(this),
                CompressionCount = await GuidelinesServiceDefinition.CompressionCount.ReadAsync(this),
                CompressionDepth = await GuidelinesServiceDefinition.CompressionDepth.ReadAsync(this),
                CompressionRate = await GuidelinesServiceDefinition.CompressionRate.ReadAsync(this),
                CompressionInactivity = await GuidelinesServiceDefinition.CompressionInactivity.ReadAsync(this),
                VentilationRate = await GuidelinesServiceDefinition.VentilationRate.ReadAsync(this),
                VentilationVolume = await GuidelinesServiceDefinition.VentilationVolume.ReadAsync(this),
                VentilationCount = await GuidelinesServiceDefinition.VentilationCount.ReadAsync(this),
            });
            // A failed list read gives an empty list. The active guideline is appended last, so it
            // is always the final item.
            var guidelines = (await GuidelinesServiceDefinition.OfficialGuidelines.TryReadAsync(this) ?? new List<StoredGuideline>()).Select(ToGuideline).ToList();
            guidelines.Add(ActiveGuideline);
            return guidelines;
        }

        private static Guideline ToGuideline(StoredGuideline stored)
        {
            var (depth, rate, count, inactivity) = (stored.CompressionDepth, stored.CompressionRate, stored.CompressionCount, stored.CompressionInactivity);
            var (ventilationRate, volume, ventilationCount) = (stored.VentilationRate, stored.VentilationVolume, stored.VentilationCount);
            return new Guideline
            {
                Description = stored.Description,
                Details = new GuidelineDetails
                {
                    CompressionDepthGuideline_LowerLimit = depth.LowerLimit,
                    CompressionDepthGuideline_UpperLimit = depth.UpperLimit,
                    CompressionDepthGuideline_DisableScorePenaltyOnToDeep = depth.DisableScorePenaltyOnToDeep,
                    CompressionRateGuideline_LowerLimit = rate.LowerLimit,
                    CompressionRateGuideline_UpperLimit = rate.UpperLimit,
                    CompressionCountGuideline_NumberOfCompressionsPerCycleForSingleRescuerCpr = count.NumberOfCompressionsPerCycleForSingleRescuerCpr,
                    CompressionCountGuideline_NumberOfCompressionsPerCycleForTwoRescuerCpr = count.NumberOfCompressionsPerCycleForTwoRescuerCpr,
                    CompressionCountGuideline_MinimumNumberOfCompressionsPerCycleForCompressionsOnly = count.MinimumNumberOfCompressionsPerCycleForCompressionsOnly,
                    CompressionInactivityGuideline_WarningFeedbackTimeoutInSeconds = inactivity.WarningFeedbackTimeoutInSeconds,
                    CompressionInactivityGuideline_MinorAlertFeedbackTimeoutInSeconds = inactivity.MinorAlertFeedbackTimeoutInSeconds,
                    CompressionInactivityGuideline_ModerateAlertFeedbackTimeoutInSeconds = inactivity.ModerateAlertFeedbackTimeoutInSeconds,
                    CompressionInactivityGuideline_HighAlertFeedbackTimeoutInSeconds = inactivity.HighAlertFeedbackTimeoutInSeconds,
                    CompressionInactivityGuideline_MinimumAcceptedFlowTimePercentageForSingleRescuerCpr = inactivity.MinimumAcceptedFlowTimePercentageForSingleRescuerCpr,
                    CompressionInactivityGuideline_MinimumAcceptedFlowTimePercentageForTwoRescuerCpr = inactivity.MinimumAcceptedFlowTimePercentageForTwoRescuerCpr,
                    CompressionInactivityGuideline_MinimumAcceptedFlowTimePercentageForCompressionsOnly = inactivity.MinimumAcceptedFlowTimePercentageForCompressionsOnly,
                    VentilationRateGuideline_LowerLimit = ventilationRate.LowerLimit,
                    VentilationRateGuideline_UpperLimit = ventilationRate.UpperLimit,
                    VentilationVolumeGuideline_MinVentilationVolumeInMl = volume.MinVentilationVolumeInMl,
                    VentilationVolumeGuideline_MaxVentilationVolumeInMl = volume.MaxVentilationVolumeInMl,
                    VentilationCountGuideline_NumberOfVentilationsPerCycleForSingleRescuerCpr = ventilationCount.NumberOfVentilationsPerCycleForSingleRescuerCpr,
                    VentilationCountGuideline_NumberOfVentilationsPerCycleForTwoRescuerCpr = ventilationCount.NumberOfVentilationsPerCycleForTwoRescuerCpr,
                    VentilationCountGuideline_MinimumNumberOfVentilationsForVentilationsOnly = ventilationCount.MinimumNumberOfVentilationsForVentilationsOnly,
                },
            };
        }

        public async Task ActivateOfficialGuidelineAsync(GuidelinesOrganisation organisation)
        {
            // The description is written first, then activation, then everything is read back so
            // ActiveGuideline comes from the device.
            await WriteDescriptionAsync(organisation, isUserDefined: false);
            await GuidelinesServiceDefinition.Activation.WriteAsync(this, 1);
            await ReadGuidelinesAsync();
        }

        /// <summary>Writes the custom limits to the guideline characteristics and activates them under the organisation.</summary>
        public async Task ActivateCustomGuidelineAsync(CustomGuidelineDetails details, GuidelinesOrganisation organisation)
        {
            // The limits are written before the description and the activation that applies them.
            await GuidelinesServiceDefinition.CompressionDepth.WriteAsync(this, new CompressionDepthGuideline
            {
                LowerLimit = details.CompressionDepthGuideline_LowerLimit,
                UpperLimit = details.CompressionDepthGuideline_UpperLimit,
                DisableScorePenaltyOnToDeep = details.CompressionDepthGuideline_DisableScorePenaltyOnToDeep,
            });
            await GuidelinesServiceDefinition.CompressionRate.WriteAsync(this, new CompressionRateGuideline { LowerLimit = details.CompressionRateGuideline_LowerLimit, UpperLimit = details.CompressionRateGuideline_UpperLimit });
            // The byte cast keeps only the low eight bits, so 300 becomes 44.
            await GuidelinesServiceDefinition.CompressionCount.WriteAsync(this, new CompressionCountGuideline
            {
                NumberOfCompressionsPerCycleForSingleRescuerCpr = details.CompressionCountGuideline_NumberOfCompressionsPerCycleForSingleRescuerCpr,
                NumberOfCompressionsPerCycleForTwoRescuerCpr = details.CompressionCountGuideline_NumberOfCompressionsPerCycleForTwoRescuerCpr,
                MinimumNumberOfCompressionsPerCycleForCompressionsOnly = (byte)details.CompressionCountGuideline_MinimumNumberOfCompressionsPerCycleForCompressionsOnly,
            });
            await GuidelinesServiceDefinition.VentilationVolume.WriteAsync(this, new VentilationVolumeGuideline
            {
                MinVentilationVolumeInMl = details.VentilationVolumeGuideline_MinVentilationVolumeInMl,
                MaxVentilationVolumeInMl = details.VentilationVolumeGuideline_MaxVentilationVolumeInMl,
            });
            await GuidelinesServiceDefinition.VentilationCount.WriteAsync(this, new VentilationCountGuideline
            {
                NumberOfVentilationsPerCycleForSingleRescuerCpr = details.VentilationCountGuideline_NumberOfVentilationsPerCycleForSingleRescuerCpr,
                NumberOfVentilationsPerCycleForTwoRescuerCpr = details.VentilationCountGuideline_NumberOfVentilationsPerCycleForTwoRescuerCpr,
                MinimumNumberOfVentilationsForVentilationsOnly = (byte)details.VentilationCountGuideline_MinimumNumberOfVentilationsForVentilationsOnly,
            });
            // Hand-position scoring is sent only when the override settings can be read. Their
            // other fields are written back as they were read.
            var overrides = await GuidelinesServiceDefinition.BlsClientOverrideSettings.TryReadAsync(this);
            if (overrides != null)
            {
                overrides.IsHandPositionScoringEnabled = details.CompressionHandPosition;
                await GuidelinesServiceDefinition.BlsClientOverrideSettings.WriteAsync(this, overrides);
            }

            await WriteDescriptionAsync(organisation, isUserDefined: true);
            await GuidelinesServiceDefinition.Activation.WriteAsync(this, 1);
            await ReadGuidelinesAsync();
        }

        private Task WriteDescriptionAsync(GuidelinesOrganisation organisation, bool isUserDefined)
        {
            // Uses the local date, and both Year and ModifiedYear get the current year.
            var today = DateTime.Today;
            return GuidelinesServiceDefinition.Description.WriteAsync(this, new GuidelinesDescription
            {
                Organization = organisation,
                Year = (ushort)today.Year,
                IsUserDefined = isUserDefined,
                ModifiedYear = (ushort)today.Year,
                ModifiedMonth = (byte)today.Month,
                ModifiedDay = (byte)today.Day,
            });
        }

        public async Task ReadCompressionAndVentilationDetectionAsync()
        {
            // Failed reads leave null for CompressionDetection and 0 for VentilationDetection.
            CompressionDetection = await GuidelinesServiceDefinition.CompressionDetection.TryReadAsync(this);
            VentilationDetection = await GuidelinesServiceDefinition.VentilationDetection.TryReadAsync(this);
        }

        #endregion

        #region characteristics

        /// <summary>The characteristic on the connected device, or null when the device (or its link) lacks it.</summary>
        internal Task<Characteristic> FindCharacteristicAsync(CharacteristicAccessService access)
        {
            var native = _gatt?.GetService(UUID.FromString(access.ServiceId.ToString()))?.GetCharacteristic(UUID.FromString(access.CharacteristicId.ToString()));
            return Task.FromResult(native == null ? null : new Characteristic(this, access, native));
        }

        /// <summary>
        /// Throws instead of returning null. Not being connected, a missing service and a missing
        /// characteristic each raise their own exception.
        /// </summary>
        private Characteristic GetCharacteristic(CharacteristicAccessService access)
        {
            var gatt = _gatt ?? throw new ZalrevelBleException($"{this} is not connected");
            var service = gatt.GetService(UUID.FromString(access.ServiceId.ToString())) ?? throw new ServiceNotFoundInDeviceException(access, this);
            var native = service.GetCharacteristic(UUID.FromString(access.CharacteristicId.ToString())) ?? throw new CharacteristicNotFoundInServiceException(access, this);
            return new Characteristic(this, access, native);
        }

        internal async Task<byte[]> ReadAsync(CharacteristicAccessService access)
        {
            var characteristic = GetCharacteristic(access);
            var status = await RunGattOperationAsync(gatt => gatt.ReadCharacteristic(characteristic.Native), ex => new BluetoothCharacteristicReadException(characteristic, ex));
            if (status != GattStatus.Success)
                throw new BluetoothCharacteristicReadException(characteristic, status.ToString());
            // The read callback leaves the value read on the native characteristic.
            return characteristic.Native.GetValue();
        }

        internal async Task WriteAsync(CharacteristicAccessService access, byte[] value, bool withResponse)
        {
            var characteristic = GetCharacteristic(access);
            var status = await RunGattOperationAsync(gatt =>
            {
                // The write type and value are set inside the locked operation, so a concurrent
                // write to the same characteristic cannot replace them before this one starts.
                characteristic.Native.WriteType = withResponse ? GattWriteType.Default : GattWriteType.NoResponse;
                characteristic.Native.SetValue(value);
                return gatt.WriteCharacteristic(characteristic.Native);
            }, ex => new BluetoothCharacteristicWriteException(characteristic, value, ex));
            if (status != GattStatus.Success)
                throw new BluetoothCharacteristicWriteException(characteristic, value, status.ToString());
        }

        internal async Task SubscribeAsync(CharacteristicAccessService access, Delegate handler, Action<byte[]> dispatch)
        {
            var characteristic = GetCharacteristic(access);
            var key = (access.ServiceId, access.CharacteristicId);
            bool isFirst;
            lock (_subscriptions)
            {
                // Only the first handler for a key enables notifications; later ones just join the
                // list.
                isFirst = !_subscriptions.ContainsKey(key);
                if (isFirst) _subscriptions[key] = new List<(Delegate, Action<byte[]>)>();
                _subscriptions[key].Add((handler, dispatch));
            }
            if (isFirst)
                await SetNotificationAsync(characteristic, true, ex => new BluetoothCharacteristicSubscribeException(characteristic, ex));
        }

        /// <summary>Removes the handler (every handler when null); the last one turns notifications off.</summary>
        internal async Task UnsubscribeAsync(CharacteristicAccessService access, Delegate handler)
        {
            var key = (access.ServiceId, access.CharacteristicId);
            lock (_subscriptions)
            {
                if (!_subscriptions.TryGetValue(key, out var handlers))
                    return;
                // Delegates compare by target and method, so a newly created lambda never matches
                // an earlier one. A null handler removes them all.
                handlers.RemoveAll(h => handler == null || Equals(h.Handler, handler));
                if (handlers.Count > 0)
                    return;
                _subscriptions.Remove(key);
            }
            // Throws when the link is gone, by which point the entry has already been removed.
            var characteristic = GetCharacteristic(access);
            await SetNotificationAsync(characteristic, false, ex => new BluetoothCharacteristicUnsubscribeException(characteristic, ex));
        }

        private async Task SetNotificationAsync(Characteristic characteristic, bool enable, Func<Exception, Exception> toException)
        {
            // This is the standard Client Characteristic Configuration descriptor; writing it
            // tells the peripheral whether to send notifications.
            var descriptor = characteristic.Native.GetDescriptor(UUID.FromString("00002902-0000-1000-8000-00805f9b34fb"));
            var status = await RunGattOperationAsync(gatt =>
            {
                // SetCharacteristicNotification affects only the local stack. The descriptor write
                // reaches the device, and its status is the result.
                if (!gatt.SetCharacteristicNotification(characteristic.Native, enable))
                    return false;
                descriptor.SetValue(enable ? BluetoothGattDescriptor.EnableNotificationValue : BluetoothGattDescriptor.DisableNotificationValue);
                return gatt.WriteDescriptor(descriptor);
            }, toException);
            if (status != GattStatus.Success)
                throw toException(new Exception(status.ToString()));
        }

        /// <summary>Starts one GATT operation and waits for its callback; Android runs one at a time.</summary>
        private async Task<GattStatus> RunGattOperationAsync(Func<BluetoothGatt, bool> start, Func<Exception, Exception> toException)
        {
            await _gattLock.WaitAsync();
            try
            {
                var gatt = _gatt ?? throw new ZalrevelBleException($"{this} is not connected");
                // Installed before start so that a fast callback finds it.
                var operation = _callback.Operation = new TaskCompletionSource<GattStatus>();
                if (!start(gatt))
                    throw toException(new Exception("The operation could not be started"));
                return await operation.Task.WaitAsync(TimeSpan.FromMilliseconds(Configuration.Instance.IdleTimeoutInMilliseconds));
            }
            catch (TimeoutException ex)
            {
                // A timeout surfaces as the caller's own exception type.
                throw toException(ex);
            }
            finally
            {
                _gattLock.Release();
            }
        }

        private void OnNotification(BluetoothGattCharacteristic characteristic)
        {
            var value = characteristic.GetValue();
            List<Action<byte[]>> dispatches;
            // The dispatches are copied under the lock and run outside it, so a handler may change
            // subscriptions while the list is being walked. Android UUID text is parsed into Guids
            // to match the subscription key.
            lock (_subscriptions)
                dispatches = _subscriptions.TryGetValue((Guid.Parse(characteristic.Service.Uuid.ToString()), Guid.Parse(characteristic.Uuid.ToString())), out var handlers)
                    ? handlers.Select(h => h.Dispatch).ToList()
                    : new List<Action<byte[]>>();
            foreach (var dispatch in dispatches)
            {
                // A failing handler is logged and does not stop the others.
                try
                {
                    dispatch(value);
                }
                catch (Exception ex)
                {
                    this.Error($"Notification handler of {characteristic.Uuid} failed", ex);
                }
            }
        }

        #endregion

        public override string ToString() => $"{Name ?? "?"} [{Id}]";

        private sealed class GattCallback : BluetoothGattCallback
        {
            private readonly Device _device;

            public GattCallback(Device device) => _device = device;

            public TaskCompletionSource<bool> Connected { get; set; } = new TaskCompletionSource<bool>();
            public TaskCompletionSource<bool> ServicesDiscovered { get; set; } = new TaskCompletionSource<bool>();
            public TaskCompletionSource<bool> Disconnected { get; set; } = new TaskCompletionSource<bool>();
            public TaskCompletionSource<GattStatus> Operation { get; set; }

            /// <summary>
            /// Called on disconnect so that a waiting operation fails at once.
            /// </summary>
            public void Fail() => Operation?.TrySetException(new ZalrevelBleException($"{_device} disconnected"));

            public override void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
            {
                if (newState == ProfileState.Connected)
                {
                    Connected.TrySetResult(true);
                    return;
                }
                if (newState != ProfileState.Disconnected)
                    return;

                // Completes a pending connect with false so ConnectAsync stops waiting.
                Connected.TrySetResult(false);
                Disconnected.TrySetResult(true);
                // A loss counts only for the current link, when not expected and fully connected.
                // A failure while connecting is left to ConnectAsync.
                if (gatt == _device._gatt && !_device._isDisconnectExpected && _device.IsConnected)
                    _device.OnDisconnected();
            }

            public override void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status) => ServicesDiscovered.TrySetResult(status == GattStatus.Success);

            /// <summary>
            /// Reads, writes and descriptor writes all complete the one pending Operation, since
            /// only one runs at a time.
            /// </summary>
            public override void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status) => Operation?.TrySetResult(status);

            public override void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status) => Operation?.TrySetResult(status);

            public override void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status) => Operation?.TrySetResult(status);

            public override void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic) => _device.OnNotification(characteristic);
        }
    }
}
