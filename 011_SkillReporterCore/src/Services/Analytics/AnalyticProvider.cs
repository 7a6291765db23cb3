/*
 * Sends analytics events to an Azure Event Hub, and Configure must run before any Track method.
 * Configure keeps a persistent application id in settings, builds per-run properties with a fresh
 * session id, and creates the producer client. Each Track method builds a typed payload and wraps
 * it in CreateEvent with the shared application and device identity. It then passes the result to
 * SendEvent, which serializes it to UTF-8 JSON and sends it as a one-event batch on a thread-pool
 * task. Service dependencies are resolved lazily from the MvvmCross container and cached in static
 * fields.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

using Azure.Messaging.EventHubs;
using Azure.Messaging.EventHubs.Producer;

using Zalrevel.Events.Models.Common;
using Zalrevel.Events.Models.Enums;
using Zalrevel.Events.Models.Helpers;

using MvvmCross;

using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Models;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Services.ApplicationServices.PhoneAction;
using SkillReporter.Core.Services.EnvironmentConfiguration;
using SkillReporter.Core.Services.Manikins;
using SkillReporter.Core.Services.Runtime;
using SkillReporter.Core.Services.Settings;

using Xamarin.Essentials;
using DeviceInfo = Xamarin.Essentials.DeviceInfo;
using Xamarin.Forms;

using Device = Zalrevel.Events.Models.Common.Device;
using Manikin = Zalrevel.Events.Models.Common.Manikin;

namespace SkillReporter.Core.Services.Analytics
{
    public static class AnalyticProvider
    {
        public const string TestConnectionString = "Endpoint=sb://telemetry-dev.example/;SharedAccessKeyName=send;SharedAccessKey=YOUR_SHARED_ACCESS_KEY";
        public const string TestEntityPath = "analyticsiot-dev-mobileapps-allevents";

        public const string ProdConnectionString = "Endpoint=sb://telemetry-prod.example/;SharedAccessKeyName=send;SharedAccessKey=YOUR_SHARED_ACCESS_KEY";
        public const string ProdEntityPath = "analyticsiot-prod-mobileapps-allevents";

        /// <summary>
        /// SendEvent treats null as "not configured" and completes without sending anything.
        /// </summary>
        private static EventHubProducerClient producerClient;
        /// <summary>
        /// Per-run values copied into every event envelope by CreateEvent; a new session id is made
        /// on each Configure call.
        /// </summary>
        private static AnalyticProperties properties;
        private static IPhoneActionService phoneActionService;
        private static IManikinsService manikinsService;
        private static ISettingService settingService;
        private static IRuntimeValuesService runtimeValues;
        private static IEnvironmentConfigurationService configurationService;

        public static string UserId { get; set; }

        /// <summary>
        /// These properties resolve their service on first use and reuse it afterwards, so the
        /// container only has to be populated before the first member that needs the service runs.
        /// </summary>
        private static IPhoneActionService PhoneActionService => phoneActionService ?? (phoneActionService = Mvx.IoCProvider.Resolve<IPhoneActionService>());

        private static IManikinsService ManikinsService => manikinsService ?? (manikinsService = Mvx.IoCProvider.Resolve<IManikinsService>());

        private static ISettingService SettingService => settingService ?? (settingService = Mvx.IoCProvider.Resolve<ISettingService>());

        private static IRuntimeValuesService RuntimeValues => runtimeValues ?? (runtimeValues = Mvx.IoCProvider.Resolve<IRuntimeValuesService>());

        private static IEnvironmentConfigurationService ConfigurationService => configurationService ?? (configurationService = Mvx.IoCProvider.Resolve<IEnvironmentConfigurationService>());

        public static void Configure()
        {
            // A missing or empty stored id counts as a first run. A new GUID is generated and
            // saved, so the same id is read back by CreateEvent on this and later launches, while
            // the session id changes per call.
            var applicationUid = SettingService.AppAnalyticSerialNumber;
            if (string.IsNullOrEmpty(applicationUid))
            {
                applicationUid = Guid.NewGuid().ToString();
                SettingService.AppAnalyticSerialNumber = applicationUid;
            }

            properties = new AnalyticProperties
            {
                EventDataSchema = Assembly.GetAssembly(typeof(Zalrevel.Events.Models.Common.Application)).GetName().Version.ToString(3),
                ApplicationName = AppInfo.Name,
                ApplicationNamespace = "SkillReporter",
                ApplicationOnline = true,
                ApplicationSessionId = Guid.NewGuid().ToString(),
                ApplicationVersion = AppInfo.Version.ToString()
            };

            // The production hub unless the settings name another; the test connection constants
            // are not referenced in this file.
            producerClient = new EventHubProducerClient(ConfigurationService.Configuration?.AnalyticsConnectionString ?? ProdConnectionString, ProdEntityPath);
        }

        /// <summary>
        /// Describes the device for the session-start event, and the send is not awaited. Screen
        /// size comes from the main display, and Convert.ToInt32 rounds half to even, so 1080.5
        /// becomes 1080.
        /// </summary>
        public static void TrackApplicationOpenEvent()
        {
            // The two-letter ISO language name feeds both locales; a culture of en-GB gives en.
            // Country comes from the current region and stays null if none is available.
            CultureInfo culture = CultureInfo.CurrentCulture;
            SendEvent(CreateEvent(new Zalrevel.Events.Models.ApplicationSessionStart
            {
                Application = new Zalrevel.Events.Models.Common.Application
                {
                    Locale = culture.TwoLetterISOLanguageName
                },
                Device = new Device
                {
                    Model = DeviceInfo.Model,
                    Locale = culture.TwoLetterISOLanguageName,
                    Manufacturer = DeviceInfo.Manufacturer,
                    Os = DeviceInfo.Platform.ToString(),
                    OsVersion = DeviceInfo.Version.ToString(),
                    ScreenSize = new ScreenSize
                    {
                        Height = Convert.ToInt32(DeviceDisplay.MainDisplayInfo.Height),
                        Width = Convert.ToInt32(DeviceDisplay.MainDisplayInfo.Width)
                    },
                    Type = Xamarin.Forms.Device.Idiom.ToAnalyticDeviceType(),
                    Country = RegionInfo.CurrentRegion?.Name
                },
            }, EventType.ApplicationOpen)).Forget();
        }

        /// <summary>
        /// Sends the context ids and the full manikin description. GetDevice reads extraData.Device
        /// and extraData.FirmwareInfo without null checks, so both must be set.
        /// </summary>
        public static void TrackManikinConnectedEvent(DeviceModel extraData)
        {
            SendEvent(CreateEvent(new Zalrevel.Events.Models.ManikinConnected
            {
                Context = GetContext(extraData),
                Manikin = GetDevice(extraData),
            }, EventType.ManikinConnected)).Forget();
        }

        public static void TrackManikinConnectionError(string errorCategory, string errorMessage, string stacktrace)
        {
        }

        /// <summary>
        /// Only the context and the user flag are sent here, without the manikin description, so
        /// this path reads just the optional device fields that GetContext handles.
        /// </summary>
        public static void TrackManikinDisconnectedEvent(DeviceModel extraData, bool isDisconnectedByUser)
        {
            SendEvent(CreateEvent(new Zalrevel.Events.Models.ManikinDisconnect
            {
                Context = GetContext(extraData),
                IsDisconnectedFromUser = isDisconnectedByUser
            }, EventType.ManikinDisconnect)).Forget();
        }

        /// <summary>
        /// Unlike the other trackers, this returns the send task so a caller can await it. That
        /// task completes even when sending fails, because SendEvent catches errors.
        /// </summary>
        public static Task TrackStartSession(DeviceModel extraData, double? sessionTimeType, ResuscitationProtocolType sessionProtocol, ChestCompressionTargetType chestCompressionTargetType)
        {
            var item = new Zalrevel.Events.Models.TrainingSessionStart()
            {
                Context = GetContext(extraData),
                Manikin = GetDevice(extraData)
            };

            // Expected duration is rounded with Math.Round's midpoint-to-even rule, so 90.5 gives
            // 90 and 91.5 gives 92, and null stays null. The participant count is 1 only for the
            // single-rescuer target and 2 for any other target.
            item.TrainingSession = new Zalrevel.Events.Models.Common.TrainingSession
            {
                CprProtocol = sessionProtocol.ToAnalyticCprProtocol(),
                ExpectedDurationS = sessionTimeType == null ? (int?)null : Convert.ToInt32(Math.Round(sessionTimeType.Value)),
                SessionTimestampMs = null,
                NumberOfParticipants = chestCompressionTargetType == ChestCompressionTargetType.SingleRescuer ? 1 : 2,
                Type = "QCPR"
            };

            return SendEvent(CreateEvent(item, EventType.TrainingSessionStart));
        }

        /// <summary>
        /// Unlike the start event, the participant count comes straight from the caller. The
        /// duration goes unchanged into the millisecond field, and the settings, score and
        /// statistics objects are attached as given.
        /// </summary>
        public static void TrackEndSession(DeviceModel extraData, int? duration, ResuscitationProtocolType sessionProtocol, int numberOfParticipants, CprScore cprScore, CprTrainingStatistics cprTrainingStatistics, CprSettings cprSettings)
        {
            SendEvent(CreateEvent(new Zalrevel.Events.Models.TrainingSessionEnd
            {
                Context = GetContext(extraData),
                Manikin = GetDevice(extraData),
                TrainingSession = new Zalrevel.Events.Models.Common.TrainingSession
                {
                    CprProtocol = sessionProtocol.ToAnalyticCprProtocol(),
                    DurationMs = duration,
                    NumberOfParticipants = numberOfParticipants,
                    Type = "QCPR"
                },
                CprSettings = cprSettings,
                CprScore = cprScore,
                CprTrainingStatistics = cprTrainingStatistics
            }, EventType.TrainingSessionEnd)).Forget();
        }

        /// <summary>
        /// The context is built without a device, so only the user and organisation ids can be
        /// filled and the manikin and session ids are null. The value travels in the transition
        /// data next to the interaction type.
        /// </summary>
        public static void TrackEvent(string pageName, InteractionType interactionType, string elementName = null, EventType eventType = EventType.UserInteraction, string value = null)
        {
            SendEvent(CreateEvent(new Zalrevel.Events.Models.UserInteraction
            {
                PageContext = pageName,
                PageElementName = elementName,
                Context = GetContext(null),
                TransitionData = new UserInteractionTransitionData
                {
                    InteractionType = interactionType,
                    Value = value
                },
            }, eventType)).Forget();
        }

        /// <summary>
        /// The named form of TrackEvent; logic names the element when eventName is not given.
        /// </summary>
        public static void TrackEvent(string eventCategory, string eventName = null, string logic = null, InteractionType interaction = InteractionType.Click, EventType eventType = EventType.UserInteraction, string optionalText = null)
            => TrackEvent(eventCategory, interaction, eventName ?? logic, eventType, optionalText);

        /// <summary>
        /// A disposal failure is passed to AsyncErrorHandler first and then rethrown, so the caller
        /// still sees it.
        /// </summary>
        public static async Task CloseClientAsync()
        {
            try
            {
                await producerClient.DisposeAsync();
            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);

                throw;
            }
        }

        /// <summary>
        /// Sends the lifetime metrics with both the context and the manikin description. As with
        /// TrackManikinConnectedEvent, extraData needs Device and FirmwareInfo set.
        /// </summary>
        public static void TrackManikinLifetimeInfo(DeviceModel extraData, ManikinLifetimeMetrics manikinLifetimeMetrics)
        {
            SendEvent(CreateEvent(new Zalrevel.Events.Models.ManikinLifetime
            {
                Context = GetContext(extraData),
                Manikin = GetDevice(extraData),
                ManikinLifetimeMetrics = manikinLifetimeMetrics
            }, EventType.ManikinLifetime)).Forget();
        }

        /// <summary>
        /// Builds the envelope shared by every event: a new event GUID, the current time in Unix
        /// milliseconds, the per-run properties, the persisted application id and the platform
        /// device id. The timestamp records when the event was built, not when the background send
        /// happens.
        /// </summary>
        private static Zalrevel.Events.Models.Base.Event<T> CreateEvent<T>(T data, EventType eventType) where T : class
        {
            return new Zalrevel.Events.Models.Base.Event<T>
            {
                EventUid = Guid.NewGuid().ToString(),
                EventTimestampMs = DateTimeOffset.Now.ToUnixTimeMilliseconds(),
                ApplicationName = properties.ApplicationName,
                ApplicationNamespace = properties.ApplicationNamespace,
                ApplicationOnline = properties.ApplicationOnline,
                ApplicationSessionId = properties.ApplicationSessionId,
                ApplicationVersion = properties.ApplicationVersion,
                Data = data,
                ApplicationUid = SettingService.AppAnalyticSerialNumber,
                DeviceUid = PhoneActionService.GetDeviceId()
            };
        }

        /// <summary>
        /// Serializing and sending happen on the thread pool, and every exception inside is caught
        /// and discarded. The returned task therefore completes successfully whether or not the
        /// event reached the hub.
        /// </summary>
        private static Task SendEvent<T>(Zalrevel.Events.Models.Base.Event<T> model) where T : class
        {
            if (producerClient == null)
            {
                return Task.CompletedTask;
            }

            return Task.Run(async () =>
                     {
                         try
                         {
                             // Each event gets its own batch holding one item, and the using
                             // declaration disposes the batch after the send.
                             using var eventBatch = await producerClient.CreateBatchAsync();
                             string json = Serialize<T>.ToJson(model);

                             eventBatch.TryAdd(new EventData(Encoding.UTF8.GetBytes(json)));
                             await producerClient.SendAsync(eventBatch);
                         }
                         catch (Exception)
                         {
                         }
                     });
        }

        /// <summary>
        /// The connection type is Ble when the device holds a BLE handle and Usb otherwise. The
        /// main application version is taken from the firmware's BLE application version.
        /// </summary>
        private static Manikin GetDevice(DeviceModel device)
        {
            var connectionType = device.Device.BleDevice != null ? ConnectionDeviceType.Ble : ConnectionDeviceType.Usb;

            return new Manikin
            {
                Name = device.Device.Name,
                Type = device.Device.ZalrevelDeviceType,
                SerialNumber = device.Device.SerialNumber,
                Uid = device.GeneratedDeviceId,
                MainApplicationVersion = device.FirmwareInfo.BLEAppVersion,
                ConnectionType = connectionType.ToString(),
                TimeToConnectMs = (int)device.TimeToConnectionInMs,
                HostAddress = null
            };
        }

        /// <summary>
        /// The organisation id comes from the first service of the current user whose id matches
        /// the fixed identifier, compared case-insensitively. It is null when there is no user, no
        /// service list or no match. The manikin and session ids are null when no device is given.
        /// </summary>
        private static Context GetContext(DeviceModel manikinDevice)
        {
            return new Context
            {
                ZalrevelConnectOrganisationId = RuntimeValues.User?.Services?.FirstOrDefault(s => s.ServiceId.Equals("298E8E3E-469C-40C3-808A-8995BB682C72", StringComparison.InvariantCultureIgnoreCase))?.OrganizationId,
                ZalrevelConnectUserId = RuntimeValues.User?.Id,
                TrainingScenarioId = string.Empty,
                ManikinConnectId = manikinDevice?.Device?.Id,
                TrainingSessionId = manikinDevice?.SessionId
            };
        }
    }
}
