/*
 * Wraps one serial port as a device connection: commands are framed and written to the port, and
 * incoming bytes are split at zero bytes into messages that update this object's properties and
 * raise events. Request/reply calls subscribe to ReplyReceived before writing, then finish on the
 * first reply of the expected type, or on a rejection that refers back to the same command object.
 * _readWriteSemaphore makes port writes and reads take turns, and _messagesHistory holds recent
 * sent and received messages so a rejection can be tied to its command. The SerialPort constructor
 * starts listening, StartZalrevelInteraction reads the device's details and sets IsReady, and
 * Dispose detaches and closes the port.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zalrevel.Helpers;
using Zalrevel.Helpers.Logging;
using Zalrevel.Usb.Constants;
using Zalrevel.Usb.Constants.Enums;
using Zalrevel.Usb.Exceptions;
using Zalrevel.Usb.Messages;
using Zalrevel.Usb.Messages.Commands;
using Zalrevel.Usb.Messages.CommunicationObjects;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;
using Zalrevel.Usb.Messages.Replies;

namespace Zalrevel.Usb
{
    public partial class Device : BindableObject, Abstraction.IDevice
    {
        #region ALIVE PING

        /// <summary>
        /// Shared by every WaitForNewAlivePingAsync call: while it is pending, callers all get the
        /// same task, and a new one is made only after it has completed.
        /// </summary>
        private TaskCompletionSource<RplDeviceAlivePing> _alivePingTcs;
        
        /// <summary>
        /// Raised after the battery and state properties have been updated from the ping, so
        /// handlers read the new values.
        /// </summary>
        public event EventHandler<RplDeviceAlivePing> AlivePingReceived;

        /// <summary>
        /// Sends a client ping and waits up to 5000 ms for the device's ping reply;
        /// TestIsZalrevelAsync uses this as its probe.
        /// </summary>
        public Task<RplDeviceAlivePing> ExchangeAlivePingAsync() => WriteAsync<RplDeviceAlivePing>(new CmdClientAlivePing(), 5000);

        private void OnAlivePingReceived(RplDeviceAlivePing rpl)
        {
            // BatteryCapacity is divided into the 0 to 1 range, e.g. 80 becomes 0.8, which the
            // BatteryLevelPercent setter classes as Full because 0.8 is at least 0.75.
            BatteryLevelPercent = rpl.BatteryCapacity / 100d;
            BatteryStatus       = rpl.BatteryStatus;
            DeviceState         = rpl.DeviceState;

            // Invoked last, after the properties above are set, so subscribers, including the
            // one-shot handler of WaitForNewAlivePingAsync, see consistent state.
            AlivePingReceived?.Invoke(this, rpl);
        }

        /// <summary>
        /// Sends nothing; it only waits for the next ping the device sends on its own. A timeout
        /// ends this caller's wait but leaves the shared source pending with its handler still
        /// attached, so a later call gets the same pending task back.
        /// </summary>
        public Task<RplDeviceAlivePing> WaitForNewAlivePingAsync(int timeoutInMs = 3 * 1000)
        {
            //This is only for local sub. So do NOT call this method from outside the class
            void localOnAlivePingReceived(object sender, RplDeviceAlivePing e)
            {
                //We need this check because we may miss a trigger if we set the result twice before the await takes effect
                _alivePingTcs.TrySetResult(e);
                // The handler removes itself after the first ping, so each source is completed by
                // one ping only; it reads _alivePingTcs when it runs, not when it was created.
                AlivePingReceived -= localOnAlivePingReceived;
            }
            
            //If the task is already completed we want to create a new one.
            if (_alivePingTcs == null || _alivePingTcs.Task.IsDone())
            {
                //First time
                _alivePingTcs = new TaskCompletionSource<RplDeviceAlivePing>();
                // Subscribing only when a new source is made keeps repeated calls during one wait
                // from stacking duplicate handlers.
                AlivePingReceived += localOnAlivePingReceived; 
            }

            // A negative timeout returns the bare task, which waits with no limit; otherwise the
            // wait is wrapped with the given limit.
            return timeoutInMs >= 0 ? _alivePingTcs.Task.WithTimeoutInMs(timeoutInMs) : _alivePingTcs.Task;
        }

        #endregion
        
        #region Device Reading/Writing

        /// <summary>
        /// Keys of operations in progress; IsBusy is true while any key is present, and each key is
        /// held at most once.
        /// </summary>
        private readonly List<string> _runningTasks = new List<string>();

        /// <summary>
        /// Upper size handed to Enqueue for the message history below.
        /// </summary>
        private const int MessageHistoryMaxSize = 256;
        /// <summary>
        /// Both sent commands and received messages go in here; OnReplyReceived searches it
        /// newest-first to find the command a rejection refers to.
        /// </summary>
        private readonly ConcurrentQueue<Message> _messagesHistory = new ConcurrentQueue<Message>();

        #region Volume

        /// <summary>
        /// Stored in the 0 to 1 range like the battery level; -1 means no volume has been read yet.
        /// </summary>
        public double AudioVolume
        {
            get => GetValue(-1d);
            private set
            {
                if (SetValue(value))
                    this.Trace($"AudioVolume : {value}", "DeviceInformation");
            }
        }
        
        public async Task<double> ReadAudioVolumeAsync()
        {
            // The reply's level is scaled down by 100, e.g. 40 becomes 0.4, and returned through
            // the property so caller and property agree.
            var rpl = await WriteAsync<RplAudioVolume>(new CmdAudioVolume(), 5000);
            AudioVolume = rpl.AudioVolumeLevel / 100d;

            return AudioVolume;
        }

        public async Task SetAudioVolumeAsync(double audioVolume, bool silentUpdate = false)
        {
            // The 0 to 1 input is scaled and truncated to a byte, e.g. 0.555 becomes 55; an input
            // whose scaled value falls outside 0 to 255 does not fit a byte and the cast result is
            // then unspecified. The property takes the level the device reports back, not the
            // requested one.
            var rpl = await WriteAsync<RplAudioVolume>(new CmdAudioVolume((byte) (audioVolume * 100d), silentUpdate), 5000);
            AudioVolume = rpl.AudioVolumeLevel / 100d;
        }

        /// <summary>
        /// Devices always beep at 100% volume after setting the volume
        /// </summary>
        /// <returns></returns>
        public Task BeepAsync() => WriteAsync(new CmdAudioVolume(100, false));

        /// <summary>
        /// Narrows the Sound value to a byte before widening it to int, so only its low 8 bits
        /// reach the int overload.
        /// </summary>
        public Task PlaySoundAsync(Sound sound) => PlaySoundAsync((int) (byte) sound);

        #endregion

        #region Battery
        /// <summary>
        /// Static and settable, so one change applies to every Device; the BatteryLevelPercent
        /// setter checks them from highest to lowest, and levels are only reclassified on the next
        /// change of the percentage.
        /// </summary>
        public static double BatteryLevelFullGoodThreshold  = 0.75;
        public static double BatteryLevelGoodBadThreshold   = 0.50;
        public static double BatteryLevelBadEmptyThreshold  = 0.20;
        
        /// <summary>
        /// Kept in the 0 to 1 range; set only from alive pings here.
        /// </summary>
        public double BatteryLevelPercent //Value should be 0 to 1
        {
            get => GetValue(0d);
            private set
            {
                if (SetValue(value))
                {
                    this.Trace($"BatteryLevelPercent : {value:P}", "DeviceInformation");

                    // Checked top-down with the default thresholds: 0 or below gives Unknown, 0.6
                    // gives Good, 0.3 gives Bad, 0.1 gives Empty. The enum is recomputed only when
                    // SetValue reports a change of the percentage.
                    if (value <= 0) 
                        BatteryLevelEnum = BatteryLevel.Unknown;
                    else if (value >= BatteryLevelFullGoodThreshold)
                        BatteryLevelEnum = BatteryLevel.Full;
                    else if (value >= BatteryLevelGoodBadThreshold)
                        BatteryLevelEnum = BatteryLevel.Good;
                    else if (value >= BatteryLevelBadEmptyThreshold)
                        BatteryLevelEnum = BatteryLevel.Bad;
                    else 
                        BatteryLevelEnum = BatteryLevel.Empty;
                }
            }
        }
        
        /// <summary>
        /// Derived from BatteryLevelPercent and stays Unknown until a positive percentage arrives.
        /// </summary>
        public BatteryLevel BatteryLevelEnum
        {
            get => GetValue(BatteryLevel.Unknown);
            private set
            {
                if (SetValue(value))
                    this.Trace($"BatteryLevelEnum : {value}", "DeviceInformation");
            }
        }
        
        /// <summary>
        /// Copied straight from each alive ping.
        /// </summary>
        public BatteryStatus BatteryStatus
        {
            get => GetValue(BatteryStatus.None);
            private set
            {
                if (SetValue(value))
                    this.Trace($"BatteryStatus : {value}", "DeviceInformation");
            }
        }
        #endregion
        
        /// <summary>
        /// Sends a command without waiting for any reply. A device state outside the command's
        /// allowed list only produces a warning; the command is still sent, and the device is
        /// expected to answer with a rejection.
        /// </summary>
        public async Task WriteAsync(CommandMessage message)
        {
            // ManikinStatesFilter lists the device states in which this command is accepted;
            // DeviceState is the last state reported by the device.
            if (!message.ManikinStatesFilter.Contains(DeviceState))
            {
                var builder = new System.Text.StringBuilder();
                builder.AppendLine($"DeviceState condition not met to send {message.MessageId}.");
                builder.AppendLine($"Current state is {DeviceState}.");
                builder.AppendLine($"Authorized states are [" + string.Join(", ", message.ManikinStatesFilter) + "].");
                builder.AppendLine($"Expect receiving a {MessageId.RPL_COMMAND_REJECTED}.");
                this.Warn(builder.ToString(), "DeviceIO");
            }

            this.Info($"SENDING | {message}", "DeviceIO");
            // The framed bytes go through the semaphore-guarded byte writer, so this waits for any
            // read or write in progress.
            await WriteAsync(message.Framed);
            this.Trace($"Sent : {message.Framed.ToDebugString()}", "DeviceIO");
            // Recorded after the write, as the same object the caller holds, which lets a later
            // rejection be matched by reference in the generic WriteAsync.
            _messagesHistory.Enqueue(message, MessageHistoryMaxSize);
        }

        /// <summary>
        /// Completes on the first incoming reply of type TReply, whichever command it answers, or
        /// fails with CommandRejectedException when a rejection's RejectedMessage is this very
        /// command object. A timeout of 0 or less waits with no limit. On timeout, isTimeoutIgnored
        /// makes it return null instead of throwing.
        /// </summary>
        public async Task<TReply> WriteAsync<TReply>(CommandMessage message, int timeout = 5000, bool isTimeoutIgnored = false) where TReply : ReplyMessage
        {
            var tcs = new TaskCompletionSource<TReply>();

            void OnReplyReceived(object sender, Message inputMessage)
            {
                // Type match only: two concurrent calls waiting for the same reply type both
                // complete with whichever such reply comes first.
                if (inputMessage is TReply reply)
                {
                    // Detached before completing, so later replies no longer reach a finished
                    // source.
                    ReplyReceived -= OnReplyReceived;
                    tcs.TrySetResult(reply);
                }
                else if (inputMessage is RplCommandRejected rejectionMessage &&
                         ReferenceEquals(rejectionMessage.RejectedMessage, message))
                {
                    ReplyReceived -= OnReplyReceived;
                    tcs.TrySetException(new CommandRejectedException(rejectionMessage, message));
                }
            }


            // Subscribed before the write so a reply that arrives before the await begins is not
            // missed.
            ReplyReceived += OnReplyReceived;
            try
            {
                await WriteAsync(message);
                this.Trace($"Waiting for Message of type : {typeof(TReply)}, timeout = {timeout}", "DeviceIO");
                // The rejection path surfaces here as CommandRejectedException; only
                // TimeoutException is handled below.
                return await (timeout > 0 ? tcs.Task.WithTimeoutInMs(timeout) : tcs.Task);
            }
            catch (TimeoutException ex)
            {
                // Callers that pass true, such as ReadLastSessionResultsAsync, must accept a null
                // reply.
                if (isTimeoutIgnored)
                {
                    this.Warn($"No answer of type {typeof(TReply)} received");
                    ReplyReceived -= OnReplyReceived;
                    // TReply is a ReplyMessage class, so this returns null.
                    return default(TReply);
                }

                this.Error(ex);
                ReplyReceived -= OnReplyReceived;
                throw;
            }
        }

        /// <summary>
        /// Every parsed message is recorded in the history, but only replies and sensor messages
        /// are dispatched; any other kind is just stored.
        /// </summary>
        private void OnDataReceived(byte[] byteArray)
        {
            this.Trace("Receiving : " + byteArray.ToDebugString(), "DeviceIO");

            var messages = ExtractMessagesFromByteArray(byteArray);

            foreach (var message in messages)
            {
                if (message is ReplyMessage replyMessage)
                    OnReplyReceived(replyMessage);
                else if (message is SensorMessage sensorMessage)
                    OnSensorMessageReceived(sensorMessage);

                _messagesHistory.Enqueue(message, MessageHistoryMaxSize);
            }
        }

        /// <summary>
        /// Each zero byte ends the current frame (and is kept in it) and starts a new one; bytes
        /// before the first zero are dropped. Example: 05 00 A B C D E F 00 G 00 yields [A B C D E
        /// F 00] and [G 00]; only the first is long enough to be parsed. Nothing is carried between
        /// calls, so a frame split across two reads is parsed as two separate pieces.
        /// </summary>
        internal static List<Message> ExtractMessagesFromByteArray(byte[] byteArray)
        {
            // Null or empty input yields an empty list rather than an exception.
            if (byteArray == null || byteArray.Any() == false)
                return new List<Message>();

            var rawByteLists = new List<List<byte>>();

            //We remove all data until preamble is found
            while (byteArray.Length > 0 && byteArray[0] != 0x00)
                byteArray = byteArray.Skip(1).ToArray();

            foreach (var rawByte in byteArray)
            {
                // Every zero starts a new list
                if (rawByte == 0)
                {
                    // The very first zero finds no list yet, so it is dropped instead of being
                    // added anywhere.
                    rawByteLists.LastOrDefault()?.Add(rawByte);
                    rawByteLists.Add(new List<byte>());
                }
                else
                {
                    rawByteLists.LastOrDefault()?.Add(rawByte);
                }
            }

            // More than 6 bytes, closing zero included, is the minimum kept; shorter pieces and
            // the empty list opened by a final zero are dropped before FromRawArray sees them.
            return rawByteLists
                .Where(m => m.Count > 6)  //Filter out malformed messages
                .Select(m => Message.FromRawArray(m.ToArray())) //Make the conversion
                .ToList(); //Gives messages in the right format
        }

        #region Received Messages Handling

        /// <summary>
        /// Raised for every sensor message, before DeviceState takes that message's state, so
        /// handlers still read the previous state.
        /// </summary>
        public event EventHandler<SensorMessage> SensorMessageReceived;

        private void OnSensorMessageReceived(SensorMessage sensorMessage)
        {
            this.Trace($"RECEIVED | {sensorMessage}", "SensorMessage");

            SensorMessageReceived?.Invoke(this, sensorMessage);
            DeviceState = sensorMessage.DeviceState;
        }

        public event EventHandler<ReplyMessage> ReplyReceived;

        /// <summary>
        /// Applies side effects by reply type first, then raises ReplyReceived for every reply, so
        /// waiting WriteAsync calls see rejections with RejectedMessage already filled in.
        /// </summary>
        private void OnReplyReceived(ReplyMessage replyMessage)
        {

            if (replyMessage is RplStateChanged rplStateChanged)
            {
                var oldState = DeviceState;
                DeviceState = rplStateChanged.NewState;
                this.Info($"STATE | {oldState} => {DeviceState}", "DeviceIO");
            }
            else if (replyMessage is RplShutdown)
            {
                this.Warn($"SHUTDOWN", "DeviceIO");
                // The device passes itself to the Scanner singleton's Clean on a shutdown reply;
                // ReplyReceived is still raised afterwards.
                Scanner.Instance.Clean(this);
            }
            else if (replyMessage is RplCommandRejected rejectedMessage)
            {
                //We look for the last message we sent corresponding to the rejected one
                rejectedMessage.RejectedMessage = _messagesHistory.LastOrDefault(m => rejectedMessage.MatchesMessage(m));
                this.Error($"REJECTED | {replyMessage}", "DeviceIO");
            }
            else if (replyMessage is RplDeviceAlivePing alivePingMessage)
            {
                this.Trace($"ALIVE | {alivePingMessage}", "DeviceIO");
                // Updates battery and state and raises AlivePingReceived before the general
                // ReplyReceived below.
                OnAlivePingReceived(alivePingMessage);
            }
            else 
                this.Info($"RECEIVED | {replyMessage}", "DeviceIO");

            ReplyReceived?.Invoke(this, replyMessage);
            // Stored in UTC and refreshed on every reply, but not on sensor messages.
            LastSeen = DateTime.UtcNow;
        }


        #endregion

        #endregion

        #region Properties And Life Cycle Management

        /// <summary>
        /// Only sets Id; the public constructor passes the port name as Id.
        /// </summary>
        private Device(string id)
        {
            Id = id;
        }

        /// <summary>
        /// Returns true if the ping reply arrives within 5000 ms; a timeout or any other failure,
        /// including a rejection, is logged and gives false.
        /// </summary>
        public async Task<bool> TestIsZalrevelAsync()
        {
            //Trying to see if it's a Zalrevel device
            try
            {
                await ExchangeAlivePingAsync();
                return true;
            }
            catch (TimeoutException ex)
            {
                this.Warn(ex.Message, "Scanning");
                return false;
            }
            catch (Exception ex)
            {
                this.Warn(ex.Message, "Scanning");
                return false;
            }
        }

        /// <summary>
        /// Adding a key that is already held does nothing to the list, but PropertyChanged for
        /// IsBusy is raised either way.
        /// </summary>
        internal void AddIsBusy(string key)
        {
            if (!_runningTasks.Contains(key))
                _runningTasks.Add(key);
            RaisePropertyChanged(nameof(IsBusy));
        }

        /// <summary>
        /// Removing an absent key is harmless; IsBusy change notification is raised every time.
        /// </summary>
        internal void RemoveIsBusy(string key)
        {
            if (_runningTasks.Contains(key))
                _runningTasks.Remove(key);
            RaisePropertyChanged(nameof(IsBusy));
        }

        public bool IsBusy => _runningTasks.Any();

        public string Id { get; }
        
        /// <summary>
        /// Written in UTC by OnReplyReceived.
        /// </summary>
        public DateTime LastSeen
        {
            get => GetValue<DateTime>();
            internal set => SetValue(value);
        }
        
        /// <summary>
        /// Name falls back to DefaultEmptyNamePlaceholder, so the Id form is used only if that
        /// placeholder is set blank; with defaults and nothing read this gives "Unknown No name".
        /// </summary>
        public override string ToString()
        {
            if (string.IsNullOrWhiteSpace(Name))
                return UserFriendlyDeviceTypeName + " (" + Id + ")";

            return UserFriendlyDeviceTypeName + " " + Name;
        }


        /// <summary>
        /// Defaults to Off and follows RplStateChanged replies, alive pings and sensor messages.
        /// </summary>
        public DeviceState DeviceState
        {
            get => GetValue(DeviceState.Off);
            private set => SetValue(value);
        }

        /// <summary>
        /// As an async void method, it cannot be awaited by the caller; failures are only logged.
        /// IsReady becomes true only if every read succeeds.
        /// </summary>
        public async void StartZalrevelInteraction()
        {
            // The busy key brackets the whole sequence and is removed in finally, on success and
            // on failure alike.
            AddIsBusy(nameof(StartZalrevelInteraction));
            try
            {
                // The idle command is not awaited: the reads below are issued straight after, and
                // the semaphore only orders the byte writes, not the device's handling.
                if (DeviceState != DeviceState.IDLE)
                    WriteAsync(new CmdEnterIdleState());

                // Each read waits up to 5000 ms, and the first exception skips the rest.
                // ReadVersionInformationAsync sets ManikinType, which GetCustomGuidelineId needs.
                await ReadNameAsync();
                await ReadSerialNumberAsync();
                await ReadVersionInformationAsync();
                await ReadAudioVolumeAsync();
                await ReadWaveInfosAsync();

                // The beep is part of the success path, so its failure also leaves IsReady false.
                if (Configuration.Instance.BeepWhenDeviceIsReady)
                    await BeepAsync();
                IsReady = true;
            }
            catch (Exception ex)
            {
                this.Warn(ex.Message, "Scanning", ex);
                return;
            }
            finally { RemoveIsBusy(nameof(StartZalrevelInteraction)); }
        }

        /// <summary>
        /// Set to true by StartZalrevelInteraction after its reads; the setter logs only real
        /// changes.
        /// </summary>
        public bool IsReady
        {
            get => GetValue(false);
            internal set
            {
                if (SetValue(value))
                    this.Info($"IsReady = {value}");
            }
        }
        
        /// <summary>
        /// Wait until the Initialization is finished
        /// </summary>
        public async Task WaitForIsReadyAsync(int timeout = 10 * 1000)
        {
            // Returns at once when already ready; otherwise waits for the IsReady change with the
            // given timeout in milliseconds.
            if (!IsReady)
                await WaitForPropertyToBeOfValue(nameof(IsReady), true, timeout, "DeviceIO");
        }

        /// <summary>
        /// Sends ten requests one after another, error slots 1 to 10 in order; any timeout or
        /// rejection throws and discards the entries already read.
        /// </summary>
        public async Task<IEnumerable<RplLifetimeInfo.RplLifetimeInfoManikinError>> ReadLastErrorsAsync()
        {
            return new List<RplLifetimeInfo.RplLifetimeInfoManikinError>()
            {
                await WriteAsync<RplLifetimeInfo.RplLifetimeInfoManikinError>(new CmdLifetimeInfo(LifetimeItemType.ManikinError1), 5000),
                await WriteAsync<RplLifetimeInfo.RplLifetimeInfoManikinError>(new CmdLifetimeInfo(LifetimeItemType.ManikinError2), 5000),
                await WriteAsync<RplLifetimeInfo.RplLifetimeInfoManikinError>(new CmdLifetimeInfo(LifetimeItemType.ManikinError3), 5000),
                await WriteAsync<RplLifetimeInfo.RplLifetimeInfoManikinError>(new CmdLifetimeInfo(LifetimeItemType.ManikinError4), 5000),
                await WriteAsync<RplLifetimeInfo.RplLifetimeInfoManikinError>(new CmdLifetimeInfo(LifetimeItemType.ManikinError5), 5000),
                await WriteAsync<RplLifetimeInfo.RplLifetimeInfoManikinError>(new CmdLifetimeInfo(LifetimeItemType.ManikinError6), 5000),
                await WriteAsync<RplLifetimeInfo.RplLifetimeInfoManikinError>(new CmdLifetimeInfo(LifetimeItemType.ManikinError7), 5000),
                await WriteAsync<RplLifetimeInfo.RplLifetimeInfoManikinError>(new CmdLifetimeInfo(LifetimeItemType.ManikinError8), 5000),
                await WriteAsync<RplLifetimeInfo.RplLifetimeInfoManikinError>(new CmdLifetimeInfo(LifetimeItemType.ManikinError9), 5000),
                await WriteAsync<RplLifetimeInfo.RplLifetimeInfoManikinError>(new CmdLifetimeInfo(LifetimeItemType.ManikinError10), 5000),
            };
        }
        #endregion

        #region GuideLines

        /// <summary>
        /// Export current guideline PARAMETERS (not the ID)
        /// </summary>
        /// <returns></returns>
        public async Task<GuidelineInformation> ReadCurrentGuidelineAsync()
        {
            // A CmdGuidelines with no arguments asks for the active guideline.
            var rpl = await WriteAsync<RplGuidelines>(new CmdGuidelines(), 5000);
            return new GuidelineInformation(rpl);
        }

        public async Task<GuidelineInformation> ReadDefaultGuidelineAsync()
        {
            // Same request with the flag set, answered in the same RplGuidelines shape.
            var rpl = await WriteAsync<RplGuidelines>(new CmdGuidelines(true), 5000);
            return new GuidelineInformation(rpl);
        }

        /// <summary>
        /// Retrieve a list of GUIDELINEID form device (not the parameters)
        /// </summary>
        /// <returns></returns>
        public async Task<List<GuidelineInformation>> ReadAvailableGuidelinesAsync()
        {
            // Gets the list of ids first, then one request per id in list order; each entry uses
            // the id from its reply, not from the list.
            var rplList = await WriteAsync<RplGuidelineList>(new CmdReqGuidelineList(), 5000);

            var output = new List<GuidelineInformation>();
            foreach (var guidelineId in rplList.GuildeLineIDs)
            {
                var rpl = await WriteAsync<RplGuidelines>(new CmdGuidelines(guidelineId), 5000);
                output.Add(new GuidelineInformation(rpl.GuidelineId, rpl.GuidelineDetails));
            }

            return output;
        }

        /// <summary>
        /// Sends both the details and the id; the reply is awaited for confirmation or rejection,
        /// but nothing is stored from it.
        /// </summary>
        public async Task SetExistingGuidelineAsync(GuidelineInformation guidelineInformation)
        {
            await WriteAsync<RplGuidelines>(new CmdGuidelines(guidelineInformation.GuidelineDetails,guidelineInformation.GuidelineId), 5000);
        }


        public async Task SetCustomGuidelineAsync(GuidelineDetails guidelineDetails)
        {
            // The id depends on ManikinType, so this call needs ReadVersionInformationAsync to
            // have run.
            await WriteAsync<RplGuidelines>(new CmdGuidelines(guidelineDetails, GetCustomGuidelineId()), 5000);
        }

        /// <summary>
        /// Three sensor and meter types share "Custom", while adult and infant manikins get their
        /// own ids; any other ManikinType throws ArgumentOutOfRangeException.
        /// </summary>
        private string GetCustomGuidelineId()
        {
            switch (ManikinType)
            {
                case ManikinType.MRxCprSensor:
                    return "Custom";
                case ManikinType.CprMeter:
                    return "Custom";
                case ManikinType.TrainingVersionOfCprMeter:
                    return "Custom";
                case ManikinType.AdultManikin:
                    return "Custom.A";
                case ManikinType.InfantManikin:
                    return "Custom.I";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        #endregion

        #region Device Informations

        #region Information

        public uint VendorId
        {
            get => GetValue(0U);
            private set
            {
                if (SetValue(value))
                    this.Trace($"VendorId = 0x{value:X4}", "DeviceInformation");
            }
        }

        public uint ProductId
        {
            get => GetValue(0U);
            private set
            {
                if (SetValue(value))
                {
                    this.Trace($"ProductId = 0x{value:X4}", "DeviceInformation");

                    // The map is looked up by the low byte only, e.g. 0x0123 looks up 0x23;
                    // ReadVersionInformationAsync later overwrites DeviceType with the device's
                    // own report.
                    if (ProductId != ZalrevelConstants.STMicroElectronicsProductId)
                        if (ZalrevelConstants.ZalrevelUsbProductIdMap.ContainsKey((byte) value))
                            DeviceType = ZalrevelConstants.ZalrevelUsbProductIdMap[(byte) value];
                }
            }
        }
        #endregion

        #region Name

        /// <summary>
        /// Filled by ReadNameAsync and RenameAsync from the device's reply.
        /// </summary>
        public string DeviceName
        {
            get => GetValue("");
            internal set
            {
                if (SetValue(value))
                    this.Trace("DeviceName : " + value, "DeviceInformation");
            }
        }

        public string DeviceInformationName
        {
            get => GetValue<string>(null);
            private set
            {
                if (SetValue(value))
                    this.Trace("DeviceInformationName : " + value, "DeviceInformation");
            }
        }

        /// <summary>
        /// Precedence is DeviceName, then DeviceInformationName, then the shared placeholder, so
        /// this never returns a blank value unless the placeholder is blank.
        /// </summary>
        public string Name
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(DeviceName))
                    return DeviceName;

                if (!string.IsNullOrWhiteSpace(DeviceInformationName))
                    return DeviceInformationName;

                return DefaultEmptyNamePlaceholder;
            }
        }

        /// <summary>
        /// Static, so changing it affects the Name of every Device.
        /// </summary>
        public static string DefaultEmptyNamePlaceholder { get; set; } = "No name";
        public async Task<string> ReadNameAsync()
        {
            var rpl = await WriteAsync<RplDeviceName>(new CmdDeviceName(), 5000);
            DeviceName = rpl.DeviceName;
            return rpl.DeviceName;
        }


        //Connect before rename, and DO NOT disconnect
        public async Task RenameAsync(string newName)
        {
            // The new name is sent with a trailing '\0'; DeviceName is then taken from the reply
            // rather than from newName.
            var rpl = await WriteAsync<RplDeviceName>(new CmdDeviceName(newName + '\0'), 5000);
            DeviceName = rpl.DeviceName;
        }

        #endregion

        #region Serial Number

        public string SerialNumber
        {
            get => GetValue("");
            private set
            {
                if (SetValue(value))
                    this.Trace("SerialNumber : " + value, "DeviceInformation");
            }
        }

        /// <summary>
        /// Stores and returns the serial number from the reply.
        /// </summary>
        public async Task<string> ReadSerialNumberAsync()
        {
            var rpl = await WriteAsync<RplSerialNumber>(new CmdReqSerialNumber(), 5000);
            SerialNumber = rpl.SerialNumber;
            return rpl.SerialNumber;
        }

        #endregion 

        #region Device Type 

        public ZalrevelDeviceType DeviceType
        {
            get => GetValue(ZalrevelDeviceType.Unknown);
            private set
            {
                // UserFriendlyDeviceTypeName follows only on a change, so a first value equal to
                // Unknown leaves the "Unknown" default in place.
                if (SetValue(value))
                    UserFriendlyDeviceTypeName = value.GetDescription();
            }
        }

        public string UserFriendlyDeviceTypeName
        {
            get => GetValue<string>("Unknown");
            private set => SetValue(value);
        }

        #endregion

        #region Session Results
        public CprStatsDetails LastSessionResults
        {
            get => GetValue<CprStatsDetails>(null);
            private set => SetValue(value);
        }
        /// <summary>
        /// Three requests in sequence with timeouts ignored, so any part the device does not answer
        /// stays null instead of throwing; a rejection still throws. The property is only replaced
        /// once all three finish.
        /// </summary>
        public async Task ReadLastSessionResultsAsync()
        {
            var lastSessionResults = new CprStatsDetails
            {
                GuidelineDependentScores  = await WriteAsync<RplCprScores> (new CmdReqCprStats(SessionStatsType.GuidelineDependentScores), timeout: 5000, isTimeoutIgnored: true),
                GuidelineIndependentBasic = await WriteAsync<RplGlIndependentStats> (new CmdReqCprStats(SessionStatsType.GuidelineIndependentBasic), timeout: 5000, isTimeoutIgnored: true),
                GuidelineDependentBasic   = await WriteAsync<RplGlDependentStats> (new CmdReqCprStats(SessionStatsType.GuidelineDependentBasic), timeout: 5000, isTimeoutIgnored: true)
            };
            LastSessionResults = lastSessionResults;
        }
        /// <summary>
        /// When instructor mode, "Guidelines Dependent Scores" can be accessed. Otherwise, "GL Independent Stats" only..
        /// </summary>
        /// <param name="isSkillGuideFeedbackEnabled"></param>
        /// <param name="isLastInactivityTimeIgnored"></param>
        [Obsolete("Use ConfigureSessionAsync() instead", true)]
        public Task ConfigureSession(bool isSkillGuideFeedbackEnabled = true, bool isLastInactivityTimeIgnored = false) { throw new Exception("Obsolete, Use ConfigureSessionAsync() instead"); }
        /// <summary>
        /// When instructor mode, "Guidelines Dependent Scores" can be accessed. Otherwise, "GL Independent Stats" only..
        /// </summary>
        /// <param name="isSkillGuideFeedbackEnabled"></param>
        /// <param name="isLastInactivityTimeIgnored"></param>
        public async Task ConfigureSessionAsync(bool isSkillGuideFeedbackEnabled = true, bool isLastInactivityTimeIgnored = false)
        {
            // isLastInactivityTimeIgnored picks both the mode and the time limit, and
            // isSkillGuideFeedbackEnabled picks normal or blind: the defaults (true, false) send
            // InstructorMode and NormalModeFixedTime, while (false, true) sends LearnerMode and
            // BlindModeInfiniteTime. Both commands are sent without waiting for replies.
            var instructorMode = isLastInactivityTimeIgnored ? InstructorMode.LearnerMode : InstructorMode.InstructorMode;
            await WriteAsync(new CmdInstructorModeCtrl(instructorMode));

            var trainingMode = 
            isLastInactivityTimeIgnored ?  
                isSkillGuideFeedbackEnabled ? TrainingMode.NormalModeInfiniteTime : TrainingMode.BlindModeInfiniteTime :
            isSkillGuideFeedbackEnabled     ? TrainingMode.NormalModeFixedTime     : TrainingMode.BlindModeFixedTime                 ;

            await WriteAsync(new CmdTrainingModeCtrl(trainingMode));
        }

        #endregion

        #region Bluetooth Specification

        /// <summary>
        /// This property and the ones below are filled together by ReadVersionInformationAsync;
        /// each setter logs only when the value changes.
        /// </summary>
        public Version ComProtocolVersion
        {
            get => GetValue<Version>();
            protected set
            {
                if (SetValue(value))
                    this.Trace($"ComProtocolVersion : {value}", "DeviceInformation");
            }
        }

        public byte BoardAssemblyId
        {
            get => GetValue<byte>();
            protected set
            {
                if (SetValue(value))
                    this.Trace($"BoardAssemblyId : {value}", "DeviceInformation");
            }
        }

        public byte BoardLayoutId
        {
            get => GetValue<byte>();
            protected set
            {
                if (SetValue(value))
                    this.Trace($"BoardLayoutId : {value}", "DeviceInformation");
            }
        }

        public Version MainFirmwareVersion
        {
            get => GetValue<Version>();
            protected set
            {
                if (SetValue(value))
                    this.Trace($"MainFirmwareVersion : {value}", "DeviceInformation");
            }
        }

        public ManikinVariant DeviceVariant
        {
            get => GetValue<ManikinVariant>();
            protected set
            {
                if (SetValue(value))
                    this.Trace($"DeviceVariant : {value})", "DeviceInformation");
            }
        }

        public Version RfidFirmwareVersion
        {
            get => GetValue<Version>();
            protected set
            {
                if (SetValue(value))
                    this.Trace($"RfidFirmwareVersion : {value}", "DeviceInformation");
            }
        }

        public Version SkillGuideFirmwareVersion
        {
            get => GetValue<Version>();
            protected set
            {
                if (SetValue(value))
                    this.Trace($"SkillGuideFirmwareVersion : {value}", "DeviceInformation");
            }
        }

        public Version BootLoaderVersion
        {
            get => GetValue<Version>();
            protected set
            {
                if (SetValue(value))
                    this.Trace($"BootLoaderVersion : {value}", "DeviceInformation");
            }
        }

        public AedType AedType
        {
            get => GetValue<AedType>();
            protected set
            {
                if (SetValue(value))
                    this.Trace($"AedType : {value}", "DeviceInformation");
            }
        }

        public ManikinType ManikinType
        {
            get => GetValue<ManikinType>();
            protected set
            {
                if (SetValue(value))
                    this.Trace($"ManikinType : {value}", "DeviceInformation");
            }
        }

        public async Task ReadVersionInformationAsync()
        {
            // One reply fills every version property; DeviceType here replaces any value set from
            // ProductId.
            var rpl = await WriteAsync<RplVersionInfo>(new CmdReqVersionInfo(), 5000);
            
            //Setup walues
            ManikinType             = rpl.ManikinType;
            ComProtocolVersion      = rpl.ComProtocolVersion;
            BoardAssemblyId         = rpl.BoardAssemblyId;
            BoardLayoutId           = rpl.BoardLayoutId;
            MainFirmwareVersion     = rpl.MainFirmwareVersion;
            BootLoaderVersion       = rpl.BootLoaderVersion;
            DeviceVariant           = rpl.DeviceVariant;
            DeviceType              = rpl.DeviceType;
            RfidFirmwareVersion     = rpl.RfidFirmwareVersion;
            SkillGuideFirmwareVersion = rpl.SkillGuideFirmwareVersion;
            AedType                 = rpl.AedType;
        }

        #endregion

        #region Waves
        
        /// <summary>
        /// Null until ReadWaveInfosAsync has completed.
        /// </summary>
        public ReadOnlyDictionary<WaveType, RplWaveInfo> WaveInfos { get; private set; }

        /// <summary>
        /// Zero until ReadWaveInfosAsync runs, so SubscribeToAllWavesAsync subscribes with no flags
        /// before that.
        /// </summary>
        public WaveTypeFlags AvailableWaves
        {get;private set;}

        public Task SubscribeToAllWavesAsync() => SubscribeToWavesAsync(AvailableWaves);
        public Task SubscribeToWavesAsync(WaveTypeFlags waves) => WriteAsync<RplSubscription>(new CmdSubscribeToChannels(waves), 5000);
        public async Task<IReadOnlyDictionary<WaveType, RplWaveInfo>> ReadWaveInfosAsync()
        {
            //Get Available waves
            var availableWaves = await WriteAsync<RplSubscription>(new CmdSubscribeToChannels(), 5000);
            // The mask clears bit 10 (0x0400) and anything above bit 15 from the stored flags; the
            // checks below test the unmasked reply flags, so that wave's info is still requested.
            AvailableWaves = availableWaves.WaveTypeFlags & (WaveTypeFlags)0b1111_1011_1111_1111;
            
            var output = new Dictionary<WaveType, RplWaveInfo>();
            // Each available wave is queried in turn with its own 5000 ms limit; a timeout or
            // rejection throws out of the method and leaves WaiveInfos at its earlier value.
            if (availableWaves.WaveTypeFlags.HasFlag(WaveTypeFlags.VentWave))
            {
                var ventWave = await WriteAsync<RplWaveInfo>(new CmdWaveInfo(WaveType.VentWave), 5000);
                if (ventWave != null) 
                    output.Add(WaveType.VentWave, ventWave);
            }

            if (availableWaves.WaveTypeFlags.HasFlag(WaveTypeFlags.ShearForceTopWave))
            {
                var shearForceTopWave = await WriteAsync<RplWaveInfo>(new CmdWaveInfo(WaveType.ShearForceTopWave), 5000);
                if (shearForceTopWave != null) 
                    output.Add(WaveType.ShearForceTopWave, shearForceTopWave);
            }

            if (availableWaves.WaveTypeFlags.HasFlag(WaveTypeFlags.ShearForceRightWave))
            {
                var shearForceRightWave = await WriteAsync<RplWaveInfo>(new CmdWaveInfo(WaveType.ShearForceRightWave), 5000);
                if (shearForceRightWave != null) 
                    output.Add(WaveType.ShearForceRightWave, shearForceRightWave);
            }

            if (availableWaves.WaveTypeFlags.HasFlag(WaveTypeFlags.ShearForceLeftWave))
            {
                var shearForceLeftWave = await WriteAsync<RplWaveInfo>(new CmdWaveInfo(WaveType.ShearForceLeftWave), 5000);
                if (shearForceLeftWave != null) 
                    output.Add(WaveType.ShearForceLeftWave, shearForceLeftWave);
            }

            if (availableWaves.WaveTypeFlags.HasFlag(WaveTypeFlags.AirwayObstructWave))
            {
                var airwayObstructWave = await WriteAsync<RplWaveInfo>(new CmdWaveInfo(WaveType.AirwayObstructWave), 5000);
                if (airwayObstructWave != null) 
                    output.Add(WaveType.AirwayObstructWave, airwayObstructWave);
            }

            if (availableWaves.WaveTypeFlags.HasFlag(WaveTypeFlags.UtilWave))
            {
                var utilityWave = await WriteAsync<RplWaveInfo>(new CmdWaveInfo(WaveType.UtilWave), 5000);
                if (utilityWave != null) 
                    output.Add(WaveType.UtilWave, utilityWave);
            }

            if (availableWaves.WaveTypeFlags.HasFlag(WaveTypeFlags.RelativeDepthWave))
            {
                var relativeDepthWave = await WriteAsync<RplWaveInfo>(new CmdWaveInfo(WaveType.RelativeDepthWave), 5000);
                if (relativeDepthWave != null) 
                    output.Add(WaveType.RelativeDepthWave, relativeDepthWave);
            }

            if (availableWaves.WaveTypeFlags.HasFlag(WaveTypeFlags.AbsoluteDepthWave))
            {
                var absoluteDepthWave = await WriteAsync<RplWaveInfo>(new CmdWaveInfo(WaveType.AbsoluteDepthWave), 5000);
                if (absoluteDepthWave != null) 
                    output.Add(WaveType.AbsoluteDepthWave, absoluteDepthWave);
            }

            // Wrapped read-only so callers cannot change the stored wave info.
            WaveInfos = new ReadOnlyDictionary<WaveType, RplWaveInfo>(output);
            return WaveInfos;
        }
        #endregion
        #endregion

        #region Port IO

        /// <summary>
        /// Settable from outside; Dispose sets it to null.
        /// </summary>
        public SerialPort SerialPort { get; set; }
        /// <summary>
        /// One slot, so port writes and reads never overlap on BaseStream.
        /// </summary>
        private readonly SemaphoreSlim _readWriteSemaphore = new SemaphoreSlim(1);
        
        /// <summary>
        /// Uses the port name as Id and attaches the port handlers at once.
        /// </summary>
        public Device(SerialPort port) : this(port.PortName)
        {
            SerialPort = port;
            StartReading();
        }

        /// <summary>
        /// Handlers are detached before the port is closed and released.
        /// </summary>
        public void Dispose()
        {
            StopReading();
            SerialPort?.Close();
            SerialPort?.Dispose();
            SerialPort = null;
        }

        /// <summary>
        /// Writes and flushes the whole frame while holding the semaphore; exceptions are printed
        /// and rethrown to the caller.
        /// </summary>
        private async Task WriteAsync(byte[] byteArray)
        {
            await _readWriteSemaphore.WaitAsync();

            try
            {
                await SerialPort.BaseStream.WriteAsync(byteArray, 0, byteArray.Length);
                await SerialPort.BaseStream.FlushAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
            finally
            {
                _readWriteSemaphore.Release();
            }
        }

        /// <summary>
        /// Pin changes are only logged.
        /// </summary>
        private void OnPinChanged(object sender, SerialPinChangedEventArgs e)
        {
            this.Warn($"OnPinChanged | {e.EventType}", "DeviceIO");
        }

        /// <summary>
        /// Port errors are only logged; no pending request is failed because of them.
        /// </summary>
        private void OnErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            this.Error($"OnErrorReceived | {e.EventType}", "DeviceIO");
        }

        private async void OnDataReceived(object sender, SerialDataReceivedEventArgs args)
        {
            // Events whose sender is not a SerialPort are ignored.
            if (!(sender is SerialPort port))
                return;
            // Any event type other than Chars is logged and dropped.
            if (args.EventType != SerialData.Chars) // SerialData.Eof for the rest
            {
                this.Warn("RECEIVED | EOF", "DeviceIO");
                return;
            }

            await _readWriteSemaphore.WaitAsync();

            // The buffer is sized from the bytes available once the semaphore is held: an event
            // whose bytes an earlier one has read then reads none instead of waiting, semaphore
            // held, for bytes that only come after a write. Bytes that arrive later are left for
            // the next event.
            var bytesAvailable = port.BytesToRead;
            var buffer = new byte[bytesAvailable];
            var bytesRead = 0;

            try
            {
                // A read may return fewer bytes than requested, so reads go on until every
                // available byte is in; only the bytes actually read are parsed.
                while (bytesRead < bytesAvailable)
                {
                    var count = await port.BaseStream.ReadAsync(buffer, bytesRead, bytesAvailable - bytesRead);
                    if (count == 0)
                        break;
                    bytesRead += count;
                }
                // The stream is flushed while the semaphore is still held.
                await port.BaseStream.FlushAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // Rethrown from an async void handler, so no caller can catch it.
                throw;
            }
            finally
            {
                _readWriteSemaphore.Release();
            }

            // Parsing and dispatch run after the semaphore is released, so a reply handler that
            // writes does not have to wait for this read.
            OnDataReceived(buffer.Take(bytesRead).ToArray());
        }

        /// <summary>
        /// Attaches the data, error and pin handlers; StopReading detaches the same three.
        /// </summary>
        private void StartReading()
        {
            this.Trace("Start reading", "DeviceIO");

            SerialPort.DataReceived += OnDataReceived;
            SerialPort.ErrorReceived += OnErrorReceived;
            SerialPort.PinChanged += OnPinChanged;
        }

        private void StopReading()
        {
            SerialPort.DataReceived -= OnDataReceived;
            SerialPort.ErrorReceived -= OnErrorReceived;
            SerialPort.PinChanged -= OnPinChanged;
            this.Trace("Stopped reading", "DeviceIO");
        }

        #endregion

    }
}
