/*
 * Builds typed reply objects from raw reply bytes. FromByteArray takes the first byte, subtracts
 * 128 to get a MessageId, and picks the matching Rpl subclass, or UnknownReply when the id has no
 * case. It then hands the full byte array to that object through SetMessageContent. The subclasses
 * read their fields from the Parameters bytes when a property is accessed. MessageId recomputes
 * the id from the Header with the same offset of 128, so the two places must agree. ToString here
 * yields just the id name, which each subclass extends with its own fields.
 */
using System.Linq;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;
using Zalrevel.Usb.Messages.Replies;

namespace Zalrevel.Usb.Messages
{
    /// <summary>
    /// Base for all device replies; outside derived types, the concrete subclass is chosen only by
    /// FromByteArray.
    /// </summary>
    public abstract class ReplyMessage : Message
    {
        /// <summary>
        /// The three content properties are sealed so reply subclasses cannot change how content,
        /// header and parameters are stored; they only forward to Message. MessageContent can be
        /// set only from inside this assembly, while Header and Parameters can be set only by
        /// derived types.
        /// </summary>
        public sealed override byte[] MessageContent
        {
            get => base.MessageContent;
            internal set => base.MessageContent = value;
        }

        public sealed override byte[] Header
        {
            get => base.Header;
            protected set => base.Header = value;
        }

        public sealed override byte[] Parameters
        {
            get => base.Parameters;
            protected set => base.Parameters = value;
        }

        /// <summary>
        /// Reply ids are sent with 128 added, so a first header byte of 133 gives id 5. The
        /// subtraction happens in int and the byte cast wraps: an empty header gives FirstOrDefault
        /// 0, and 0 - 128 = -128 wraps to 128, while a first byte of 5 gives 133. The enum cast
        /// does not check that a member exists, so unlisted ids print as numbers.
        /// </summary>
        public MessageId MessageId => (MessageId) (byte) ((Header.FirstOrDefault() - 128));

        /// <summary>
        /// Subclasses begin their text with base.ToString(), so every reply line starts with this
        /// id name.
        /// </summary>
        public override string ToString()
        {
            return $"{MessageId}";
        }

        /// <summary>
        /// Virtual so a reply type can do more than store the bytes when content arrives; the
        /// factory calls it once on each object it builds, right after construction.
        /// </summary>
        protected virtual void SetMessageContent(byte[] messageContent)
        {
            MessageContent = messageContent;
        }

        /// <summary>
        /// First throws InvalidOperationException on an empty array, so messageContent must hold at
        /// least one byte.
        /// </summary>
        public static ReplyMessage FromByteArray(byte[] messageContent)
        {
            ReplyMessage replyMessage;
            // Same decoding as the MessageId property, but taken from the start of the whole
            // content rather than from Header; a content starting with 0x81 (129) yields id 1.
            var messageId = (MessageId) (byte) (messageContent.First() - 128);
            // Apart from the lifetime-info case, each case only constructs an empty object and
            // reads no payload, because the shared SetMessageContent call after the switch
            // supplies the bytes. A new reply type needs a MessageId member, a subclass and a case
            // here, or it falls through to UnknownReply.
            switch (messageId)
            {
                case MessageId.RPL_ADC:
                    replyMessage = new RplAdc();
                    break;
                case MessageId.RPL_AED_REMOTE_CTRL:
                    replyMessage = new RplAedRemoteCtrl();
                    break;
                case MessageId.RPL_AUDIO_VOLUME:
                    replyMessage = new RplAudioVolume();
                    break;
                case MessageId.RPL_BLS_CLIENT_OVERRIDE_SETTINGS:
                    replyMessage = new RplBlsClientOverrideSettings();
                    break;
                case MessageId.RPL_BLS_DEFAULT_SETTINGS:
                    replyMessage = new RplBlsDefaultSettings();
                    break;
                case MessageId.RPL_BOOLEAN_SENSOR_EV:
                    replyMessage = new RplBooleanSensorEv();
                    break;
                case MessageId.RPL_COMMAND_REJECTED:
                    replyMessage = new RplCommandRejected();
                    break;
                case MessageId.RPL_COMP_DETECT_EV:
                    replyMessage = new RplCompDetectEv();
                    break;
                case MessageId.RPL_COMP_INACTIVITY_TIME:
                    replyMessage = new RplCompInactivityTime();
                    break;
                case MessageId.RPL_COMP_PEAK_EV:
                    replyMessage = new RplCompPeakEv();
                    break;
                case MessageId.RPL_COMP_RATE_UPDATE:
                    replyMessage = new RplCompRateUpdate();
                    break;
                case MessageId.RPL_COMP_RELATIVE_DEEP_DEPTH_REACHED_EV:
                    replyMessage = new RplCompRelativeDeepDepthReachedEv();
                    break;
                case MessageId.RPL_COMP_RELATIVE_TARGET_DEPTH_REACHED_EV:
                    replyMessage = new RplCompRelativeTargetDepthReachedEv();
                    break;
                case MessageId.RPL_COMP_START_EV:
                    replyMessage = new RplCompStartEv();
                    break;
                case MessageId.RPL_CPR_FEEDBACK_LEVEL_2_EV:
                    replyMessage = new RplCprFeedbackLevel2Ev();
                    break;
                case MessageId.RPL_CPR_FEEDBACK_LEVEL_3_EV:
                    replyMessage = new RplCprFeedbackLevel3Ev();
                    break;
                case MessageId.RPL_CPR_PROTOCOL_CTRL:
                    replyMessage = new RplCprProtocolCtrl();
                    break;
                case MessageId.RPL_CPR_SCORES:
                    replyMessage = new RplCprScores();
                    break;
                case MessageId.RPL_CPRCARD_STATUS_EV:
                    replyMessage = new RplCprCardStatusEv();
                    break;
                case MessageId.RPL_DEBUG:
                    replyMessage = new RplDebug();
                    break;
                case MessageId.RPL_DEFIB_SHOCK_EVENT:
                    replyMessage = new RplDefibShockEvent();
                    break;
                case MessageId.RPL_DEVICE_ALIVE_PING:
                    replyMessage = new RplDeviceAlivePing();
                    break;
                case MessageId.RPL_DEVICE_NAME:
                    replyMessage = new RplDeviceName();
                    break;
                case MessageId.RPL_DEVICE_POWER_CTRL:
                    replyMessage = new RplDevicePowerCtrl();
                    break;
                case MessageId.RPL_ECG_STATUS:
                    replyMessage = new RplEcgStatus();
                    break;
                case MessageId.RPL_FEEDBACK_WINDOW_CTRL:
                    replyMessage = new RplFeedbackWindowCtrl();
                    break;
                case MessageId.RPL_GENERIC_EVENT:
                    replyMessage = new RplGenericEvent();
                    break;
                case MessageId.RPL_GL_DEPENDENT_STATS:
                    replyMessage = new RplGlDependentStats();
                    break;
                case MessageId.RPL_GL_INDEPENDENT_BIN_STATS:
                    replyMessage = new RplGlIndependentBinStats();
                    break;
                case MessageId.RPL_GL_INDEPENDENT_STATS:
                    replyMessage = new RplGlIndependentStats();
                    break;
                case MessageId.RPL_GUIDELINE_LIST:
                    replyMessage = new RplGuidelineList();
                    break;
                case MessageId.RPL_GUIDELINES:
                    replyMessage = new RplGuidelines();
                    break;
                case MessageId.RPL_INACTIVITY_OVERRIDE:
                    replyMessage = new RplInactivityOverride();
                    break;
                case MessageId.RPL_INSTRUCTOR_MODE:
                    replyMessage = new RplInstructorMode();
                    break;
                case MessageId.RPL_LIFETIMEINFO:
                    // The lifetime-info reply is built by its own static factory from the raw
                    // bytes rather than by a parameterless constructor. Its content is still
                    // assigned afterwards by the common SetMessageContent call, like every other
                    // case.
                    replyMessage = RplLifetimeInfo.RplLifetimeInfoFromByteArray(messageContent);
                    break;
                case MessageId.RPL_MANIKIN_STIFFNESS_EV:
                    replyMessage = new RplManikinStiffnessEv();
                    break;
                case MessageId.RPL_MV_AVG_SCORING_MODE:
                    replyMessage = new RplMvAvgScoringMode();
                    break;
                case MessageId.RPL_POST_RESULT:
                    replyMessage = new RplPostResult();
                    break;
                case MessageId.RPL_SERNUM:
                    replyMessage = new RplSerialNumber();
                    break;
                case MessageId.RPL_SESSION_CONTROL:
                    replyMessage = new RplSessionControl();
                    break;
                case MessageId.RPL_SHUTDOWN:
                    replyMessage = new RplShutdown();
                    break;
                case MessageId.RPL_STATE_CHANGED:
                    replyMessage = new RplStateChanged();
                    break;
                case MessageId.RPL_SUBSCRIPTION:
                    replyMessage = new RplSubscription();
                    break;
                case MessageId.RPL_TAP_CONSCIOUSNESS_EV:
                    replyMessage = new RplTapConsciousnessEv();
                    break;
                case MessageId.RPL_TRAINING_MODE:
                    replyMessage = new RplTrainingMode();
                    break;
                case MessageId.RPL_USER_EVENT:
                    replyMessage = new RplUserEvent();
                    break;
                case MessageId.RPL_VENT_AIRWAY_RESTRICTION:
                    replyMessage = new RplVentAirwayRestriction();
                    break;
                case MessageId.RPL_VENT_DETECT_EV:
                    replyMessage = new RplVentDetectEv();
                    break;
                case MessageId.RPL_VENT_HEADTILT_EV:
                    replyMessage = new RplVentHeadTiltEv();
                    break;
                case MessageId.RPL_VENT_JAWTHRUST_EV:
                    replyMessage = new RplVentJawThrustEv();
                    break;
                case MessageId.RPL_VENT_OBSTRUCTED_EV:
                    replyMessage = new RplVentObstructedEv();
                    break;
                case MessageId.RPL_VENT_RATE_UPDATE:
                    replyMessage = new RplVentRateUpdate();
                    break;
                case MessageId.RPL_VENT_START_EV:
                    replyMessage = new RplVentStartEv();
                    break;
                case MessageId.RPL_VERSIONINFO:
                    replyMessage = new RplVersionInfo();
                    break;
                case MessageId.RPL_VIRTUAL_CPR_CONFIG:
                    replyMessage = new RplVirtualCprConfig();
                    break;
                case MessageId.RPL_VIRTUAL_CPR_CTRL:
                    replyMessage = new RplVirtualCprCtrl();
                    break;
                case MessageId.RPL_WAVEINFO:
                    replyMessage = new RplWaveInfo();
                    break;
                case MessageId.RPL_WIFI_CONFIGURATION:
                    replyMessage = new RplWifiConfiguration();
                    break;
                case MessageId.RPL_WIFI_RESERVED_STATUS:
                    replyMessage = new RplWifiReservedStatus();
                    break;
                case MessageId.RPL_WIFI_RESET:
                    replyMessage = new RplWifiReset();
                    break;
                case MessageId.RPL_MFG_TEST:
                    replyMessage = new RplMfgTest();
                    break;
                case MessageId.RPL_SCORING_HAS_HANDPOS:
                    replyMessage = new RplScoringHasHandPosition();
                    break;
                // Ids with no case, including values with no named enum member, still produce a
                // reply object instead of an exception.
                default:
                    replyMessage = new UnknownReply();
                    break;
            }

            // Runs for every branch, including UnknownReply, so the typed properties of the
            // returned object read from these bytes.
            replyMessage.SetMessageContent(messageContent);
            return replyMessage;
        }
    }
}
