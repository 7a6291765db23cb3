/*
 * Defines what a device object exposes: identity and USB descriptors, state and last-seen time,
 * version data, wave subscriptions, naming, battery, audio, sending commands with optional typed
 * replies, and events for sensor messages, replies and alive pings. Because it extends
 * INotifyPropertyChanged, implementers can raise change notifications for its read-only
 * properties. Because it extends IDisposable, whoever owns an instance must dispose it. Operations
 * that read from or change the device are asynchronous Task methods, while the matching values are
 * exposed as plain getters.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using Zalrevel.Usb.Constants.Enums;
using Zalrevel.Helpers.Logging;
using Zalrevel.Usb.Messages;
using Zalrevel.Usb.Messages.CommunicationObjects;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;
using Zalrevel.Usb.Messages.Replies;

namespace Zalrevel.Usb.Abstraction
{
    public interface IDevice : ILoggableObject, INotifyPropertyChanged, IDisposable
    {
        #region stuff
        string Id { get; }
        bool IsBusy { get; }
        DateTime LastSeen { get; }
        DeviceState DeviceState { get; }
        /// <summary>
        /// WaveInfos is a read-only dictionary keyed by WaveType, and ReadWaveInfosAsync returns
        /// the same key and value shape as IReadOnlyDictionary, so callers can't add or remove
        /// entries through either one.
        /// </summary>
        ReadOnlyDictionary<WaveType, RplWaveInfo> WaveInfos { get; }
        WaveTypeFlags AvailableWaves { get; }
        #endregion

        #region Functions

        Task SubscribeToAllWavesAsync();
        Task<IReadOnlyDictionary<WaveType, RplWaveInfo>> ReadWaveInfosAsync();

        #endregion

        #region Version information

        Version ComProtocolVersion { get; }
        byte BoardAssemblyId { get; }
        byte BoardLayoutId { get; }
        Version MainFirmwareVersion { get; }
        ManikinVariant DeviceVariant { get; }
        Version RfidFirmwareVersion { get; }
        Version SkillGuideFirmwareVersion { get; }
        Version BootLoaderVersion { get; }
        AedType AedType { get; }
        Task ReadVersionInformationAsync();
        #endregion

        #region Device stuff
        uint VendorId { get; }
        uint ProductId { get; }
        string DeviceName { get; }
        string DeviceInformationName { get; }
        string Name { get; }
        string SerialNumber { get; }
        ZalrevelDeviceType DeviceType { get; }
        string UserFriendlyDeviceTypeName { get; }
        Task<string> ReadNameAsync();
        Task RenameAsync(string newName);
        Task<string> ReadSerialNumberAsync();

        double BatteryLevelPercent { get; }
        BatteryLevel BatteryLevelEnum { get; }
        BatteryStatus BatteryStatus { get; }

        double AudioVolume { get; }
        Task<double> ReadAudioVolumeAsync();
        Task SetAudioVolumeAsync(double audioVolume, bool silentUpdate = false);
        Task BeepAsync();
        Task PlaySoundAsync(Sound sound);
        /// <summary>
        /// This overload takes a raw int, so it can pass sound codes that have no named member in
        /// the Sound enum.
        /// </summary>
        Task PlaySoundAsync(int sound);

        #endregion

        #region Communication with/from device - WHICH MUST ALWAYS BE DONE VIA THIS INTERFACE - never deal with Message class per se

        Task WriteAsync(CommandMessage message);
        /// <summary>
        /// Unlike the non-generic overload, this one yields a reply typed as TReply, which must
        /// derive from ReplyMessage. timeout defaults to 5000 and isTimeoutIgnored defaults to
        /// false.
        /// </summary>
        Task<TReply> WriteAsync<TReply>(CommandMessage message, int timeout = 5000, bool isTimeoutIgnored = false) where TReply : ReplyMessage;

        #endregion

        #region Events Raised Outside Communications
        event EventHandler<SensorMessage> SensorMessageReceived;
        event EventHandler<ReplyMessage> ReplyReceived;
        event EventHandler<RplDeviceAlivePing> AlivePingReceived;
        #endregion

        #region Alive ping
        Task<RplDeviceAlivePing> ExchangeAlivePingAsync();
        /// <summary>
        /// The default wait is 3000 ms, while ExchangeAlivePingAsync takes no timeout argument at
        /// all.
        /// </summary>
        Task<RplDeviceAlivePing> WaitForNewAlivePingAsync(int timeoutInMs = 3000);
        #endregion

        #region testing
        Task<IEnumerable<RplLifetimeInfo.RplLifetimeInfoManikinError>> ReadLastErrorsAsync();
        #endregion
    }
}
