/*
 * Controls a training manikin's session over either a Bluetooth LE link or a USB link, and turns
 * the manikin's end-of-session results into the app's score and statistic models. The control
 * methods pick the transport by whether BleDevice is set and send a fixed command sequence. Every
 * Bluetooth session-control write goes through one helper that skips unconnected devices and can
 * wait 500 ms after each write. The result methods dispatch on connection type. Bluetooth reads
 * one statistics characteristic at a time and stops when the manikin is no longer connected; USB
 * reads one result block and maps it into the same Bluetooth-shaped objects. Both result paths end
 * by storing statistics, raw CPR data and IsUpdatedResult on the session model, and the async
 * methods report any exception to AsyncErrorHandler before rethrowing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zalrevel.Ble;
using Zalrevel.Ble.ServiceDefinitions;
using Zalrevel.Ble.ServiceDefinitions.Session;
using Zalrevel.TeamReporter.SummaryVideoLabelCreator;
using Zalrevel.TeamReporter.SummaryVideoLabelCreator.DataProcessing;
using Zalrevel.TeamReporter.SummaryVideoLabelCreator.Enums.Event;
using Zalrevel.TeamReporter.SummaryVideoLabelCreator.Enums.Transition;
using Zalrevel.TeamReporter.SummaryVideoLabelCreator.Events.Abstraction;
using Zalrevel.TeamReporter.SummaryVideoLabelCreator.Transitions;
using Zalrevel.TeamReporter.SummaryVideoLabelCreator.Transitions.Abstractions;
using Zalrevel.Usb.Messages;
using Zalrevel.Usb.Messages.Commands;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;
using MvvmCross;
using SkillReporter.Core.Constants;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Models.Devices;
using DeviceState = SkillReporter.Core.Models.Devices.DeviceState;
using SkillReporter.Core.Models.Devices.Manikins;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Training;
using SkillReporter.Core.Services.Settings;

namespace SkillReporter.Core.Infrastructure.Helpers
{
    /// <summary>
    /// Holds no state of its own: settings are resolved from the MvvmCross container on each call,
    /// and data ingestion and pause calculations come from
    /// SingletonWithInterface&lt;...&gt;.Default.
    /// </summary>
    public static class SessionHelper
    {
        /// <summary>
        /// Starts a session. Over Bluetooth, Little-firmware manikins get per-series compression
        /// and ventilation counts, and other firmware gets a bare Start. Over USB, CmdStart is
        /// written before the session-control Start, in that order.
        /// </summary>
        public static async Task StartSessionAsync(this ManikinDevice manikin, bool addDelay, bool compressionOnly = false)
        {
            try
            {
                if (manikin.BleDevice != null)
                {
                    // Only Little firmware carries per-series counts. compressionOnly sends 0 for
                    // both; otherwise the settings values go through Convert.ToByte, which throws
                    // OverflowException for anything outside 0–255 before any write happens.
                    if (manikin.DeviceFirmwareType == DeviceFirmwareType.Little)
                    {
                        // The counts are looked up even when compressionOnly is set, so the
                        // settings service must be resolvable in both cases.
                        var (comp, vent) = GetActionsCountPerCycleForLittlesFamily(manikin);

                        await SendSessionCommand(manikin.BleDevice, new SessionControl
                        {
                            Control = SessionControlCommand.Start,
                            NumberOfCompressionsInASeries = compressionOnly ? (byte)0 : Convert.ToByte(comp),
                            NumberOfVentilationsInASeries = compressionOnly ? (byte)0 : Convert.ToByte(vent)
                        }, addDelay);
                    }
                    else
                    {
                        await SendSessionCommand(manikin.BleDevice, new SessionControl { Control = SessionControlCommand.Start }, addDelay);
                    }
                }
                else
                {
                    // This branch is taken whenever BleDevice is null, so UsbDevice must be set in
                    // that case.
                    await manikin.UsbDevice.WriteAsync(new CmdStart());
                    await manikin.UsbDevice.WriteAsync(new CmdSessionControl(SessionCommand.Start, false, false));
                }
            }
            catch (Exception ex)
            {
                // A failure inside SendSessionCommand is reported there and again here before it
                // is rethrown, so one exception can reach AsyncErrorHandler once per level.
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Stops the session. Bluetooth sends a single Stop. USB writes abort-and-discard and then
        /// switches the instructor mode to CompressionTrainer, in that order.
        /// </summary>
        public static async Task StopSessionAsync(this ManikinDevice manikin, bool addDelay)
        {
            try
            {
                if (manikin.BleDevice != null)
                {
                    await SendSessionCommand(manikin.BleDevice, new SessionControl { Control = SessionControlCommand.Stop }, addDelay);
                }
                else
                {
                    await manikin.UsbDevice.WriteAsync(new CmdSessionControl(SessionCommand.AbortAndDiscardSession, true, true));
                    await manikin.UsbDevice.WriteAsync(new CmdInstructorModeCtrl(InstructorMode.CompressionTrainer));
                }
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Aborts the session and returns the manikin to idle. Over Bluetooth, Abort is followed by
        /// Idle. With addDelay, the Idle write starts 500 ms after the Abort write completes. If
        /// the device is not connected, both writes are skipped without error. Over USB the order
        /// is instructor mode CompressionTrainer, then abort-and-discard, then enter idle.
        /// </summary>
        public static async Task AbortSessionAsync(this ManikinDevice manikin, bool addDelay)
        {
            try
            {
                if (manikin.BleDevice != null)
                {
                    await SendSessionCommand(manikin.BleDevice, new SessionControl { Control = SessionControlCommand.Abort }, addDelay);

                    await SendSessionCommand(manikin.BleDevice, new SessionControl { Control = SessionControlCommand.Idle }, addDelay);
                }
                else
                {
                    await manikin.UsbDevice.WriteAsync(new CmdInstructorModeCtrl(InstructorMode.CompressionTrainer));

                    await manikin.UsbDevice.WriteAsync(new CmdSessionControl(SessionCommand.AbortAndDiscardSession, false, false));

                    await manikin.UsbDevice.WriteAsync(new CmdEnterIdleState());
                }
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Same as StartSessionAsync but sends AutoStart over Bluetooth. Over USB it writes
        /// CmdStart and then sets instructor mode Auto instead of sending a session-control
        /// command.
        /// </summary>
        public static async Task AutoStartSessionAsync(this ManikinDevice manikin, bool addDelay, bool compressionOnly = false)
        {
            try
            {
                if (manikin.BleDevice != null)
                {
                    if (manikin.DeviceFirmwareType == DeviceFirmwareType.Little)
                    {
                        var (comp, vent) = GetActionsCountPerCycleForLittlesFamily(manikin);

                        await SendSessionCommand(manikin.BleDevice, new SessionControl
                        {
                            Control = SessionControlCommand.AutoStart,
                            NumberOfCompressionsInASeries = compressionOnly ? (byte)0 : Convert.ToByte(comp),
                            NumberOfVentilationsInASeries = compressionOnly ? (byte)0 : Convert.ToByte(vent)
                        }, addDelay);
                    }
                    else
                    {
                        await SendSessionCommand(manikin.BleDevice, new SessionControl
                        {
                            Control = SessionControlCommand.AutoStart
                        }, addDelay);
                    }
                }
                else
                {
                    await manikin.UsbDevice.WriteAsync(new CmdStart());
                    await manikin.UsbDevice.WriteAsync(new CmdInstructorModeCtrl(InstructorMode.Auto));
                }
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Writes the CPR protocol. It is not an extension method, so it is called as
        /// SessionHelper.SetProtocolAsync(manikin, protocol). Little firmware first checks that the
        /// protocol characteristic exists and returns quietly if it does not. Other Bluetooth
        /// firmware writes without that check, and USB converts the value with ToCprProtocol.
        /// </summary>
        public static async Task SetProtocolAsync(ManikinDevice manikin, CprProtocolEnum protocol)
        {
            try
            {
                if (manikin.BleDevice != null)
                {
                    if (manikin.DeviceFirmwareType == DeviceFirmwareType.Little)
                    {
                        var hasProtocolCharacteristic = await SessionServiceDefinition.CprProtocol.HasCharacteristicAsync(manikin.BleDevice);

                        if (!hasProtocolCharacteristic)
                        {
                            return;
                        }

                        // Junior manikins only take two values. AhaNoRapidShocksForAeds passes
                        // through unchanged, and every other requested protocol becomes
                        // Aha2015ForAeds. Other Little families receive the protocol as given.
                        if (manikin.FamilyType == ManikinFamilyType.Junior)
                            await SessionServiceDefinition.CprProtocol.ReTryWriteAsync(manikin.BleDevice, protocol == CprProtocolEnum.AhaNoRapidShocksForAeds ? CprProtocolEnum.AhaNoRapidShocksForAeds : CprProtocolEnum.Aha2015ForAeds);
                        else
                            await SessionServiceDefinition.CprProtocol.ReTryWriteAsync(manikin.BleDevice, protocol);
                    }
                    else
                    {
                        await SessionServiceDefinition.CprProtocol.ReTryWriteAsync(manikin.BleDevice, protocol);
                    }
                }
                else
                {
                    await manikin.UsbDevice.WriteAsync(new CmdCprProtocolCtrl(protocol.ToCprProtocol()));
                }
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Reads session control over Bluetooth and returns true only for AutoStart, Start or
        /// ForceStart. A null read result gives false, and so does any other command value such as
        /// Stop, Abort or Idle. It always reads through BleDevice and has no USB branch.
        /// </summary>
        public static async Task<bool> IsSessionRunningAsync(this ManikinDevice manikin)
        {
            try
            {
                var sessionControl = await SessionServiceDefinition.SessionControl.TryReadAsync(manikin.BleDevice);

                return sessionControl != null &&
                       (sessionControl.Control == SessionControlCommand.AutoStart
                        || sessionControl.Control == SessionControlCommand.Start
                        || sessionControl.Control == SessionControlCommand.ForceStart);
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Refreshes both statistics and score. Any connection type other than Usb takes the
        /// Bluetooth route; Usb takes the combined USB routine. A null sessionData throws at call
        /// time rather than inside the returned task, because this method is not async.
        /// hasPreVentilation only matters on the Bluetooth route.
        /// </summary>
        public static Task UpdatedScoreStatisticDataAsync(TraningSessionDataModel sessionData, TimeSpan duration, DateTime createdAt, ConnectionDeviceType connectionDeviceType, bool hasPreVentilation)
        {
            if (sessionData == null)
                throw new ArgumentNullException(nameof(sessionData));

            return connectionDeviceType != ConnectionDeviceType.Usb ?
                UpdatedBleScoreStatisticData(sessionData, duration, createdAt, hasPreVentilation) :
                UpdatedUsbScoreStatisticData(sessionData, duration, createdAt);
        }

        /// <summary>
        /// Over Bluetooth only the score is read. For Usb this calls the same combined routine as
        /// the other two public methods, so statistics are filled as well.
        /// </summary>
        public static Task UpdatedScoreDataAsync(TraningSessionDataModel sessionData, TimeSpan duration, DateTime createdAt, ConnectionDeviceType connectionDeviceType)
        {
            if (sessionData == null)
                throw new ArgumentNullException(nameof(sessionData));

            return connectionDeviceType != ConnectionDeviceType.Usb ?
                UpdatedBleScoreData(sessionData, duration, createdAt) :
                UpdatedUsbScoreStatisticData(sessionData, duration, createdAt);
        }

        /// <summary>
        /// Over Bluetooth only statistics are read. For Usb it again runs the combined routine,
        /// which also sets Score.
        /// </summary>
        public static Task UpdatedStatisticDataAsync(TraningSessionDataModel sessionData, TimeSpan duration, DateTime createdAt, ConnectionDeviceType connectionDeviceType, bool hasPreVentilation)
        {
            if (sessionData == null)
                throw new ArgumentNullException(nameof(sessionData));

            return connectionDeviceType != ConnectionDeviceType.Usb ?
                UpdatedBleStatisticData(sessionData, duration, createdAt, hasPreVentilation) :
                UpdatedUsbScoreStatisticData(sessionData, duration, createdAt);
        }

        /// <summary>
        /// Carries every Bluetooth session-control write. A null or unconnected device makes it
        /// return without writing and without throwing.
        /// </summary>
        private static async Task SendSessionCommand(Device device, SessionControl control, bool addDelay)
        {
            try
            {
                if (device is not { IsConnected: true })
                {
                    return;
                }

                await SessionServiceDefinition.SessionControl.ReTryWriteAsync(device, control);

                // The wait comes after the write returns, so a failed write throws before any
                // delay.
                if (addDelay)
                {
                    await Task.Delay(500);
                }
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Statistics are read before the score. If statistics returns early because the manikin
        /// dropped, the score step's own connection check skips its read. If statistics throws, the
        /// score is not read at all.
        /// </summary>
        private static async Task UpdatedBleScoreStatisticData(TraningSessionDataModel sessionData, TimeSpan duration, DateTime createdAt, bool hasPreVentilation)
        {
            try
            {
                await UpdatedBleStatisticData(sessionData, duration, createdAt, hasPreVentilation);
                await UpdatedBleScoreData(sessionData, duration, createdAt);
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Score is replaced only when the manikin is connected and exposes the Scoring
        /// characteristic; otherwise Score keeps its previous value.
        /// </summary>
        private static async Task UpdatedBleScoreData(TraningSessionDataModel sessionData, TimeSpan duration, DateTime createdAt)
        {
            try
            {
                if (sessionData.Manikin.State == DeviceState.Connected && await SessionServiceDefinition.Scoring.HasCharacteristicAsync(sessionData.Manikin.BleDevice))
                {
                    sessionData.Score = await SessionServiceDefinition.Scoring.ReadAsync(sessionData.Manikin.BleDevice);
                }
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Builds fresh statistic and CPR-data models by reading characteristics in a fixed order,
        /// checking the connection before each read. A disconnect returns early before the final
        /// assignments, so SessionStatistic, CprData and IsUpdatedResult keep their old values and
        /// the partial results are dropped. Unlike the USB path, it recomputes even when
        /// IsUpdatedResult is already true.
        /// </summary>
        private static async Task UpdatedBleStatisticData(TraningSessionDataModel sessionData, TimeSpan duration, DateTime createdAt, bool hasPreVentilation)
        {
            try
            {
                var sessionStats = new SessionStatisticModel();
                var cprData = new CurrentCprDataModel();
                // The merged event list from the four recorded data lists is built before any
                // connection check. It is materialised once and reused below for the pause list
                // and the ventilation-pause cycles.
                var events = SingletonWithInterface<DataIngestion, IDataIngestion>.Default.GetListOfEventsFromCprEvents(sessionData.CompressionData, sessionData.VentilationData, sessionData.InactivityData, sessionData.ShockData)
                    .ToList();

                // The compression reads run only when the protocol includes compressions;
                // otherwise the compression statistics keep the new model's defaults.
                if (sessionData.Protocol.HasCompressionProtocol())
                {
                    // The check repeats before every read because the manikin can drop while an
                    // earlier read is awaited.
                    if (sessionData.Manikin.State != DeviceState.Connected)
                    {
                        return;
                    }

                    if (await SessionServiceDefinition.CompressionDepthStatistics.HasCharacteristicAsync(sessionData.Manikin.BleDevice))
                    {
                        var data = await SessionServiceDefinition.CompressionDepthStatistics.ReadAsync(sessionData.Manikin.BleDevice);

                        // Good depth and good release go through ToValidatedPercentageUnitValue.
                        // Shallow, deep and complete-release percentages are stored as read, so
                        // CompressionGoodReleasePercent and CompressionWithCompleteReleasePercent
                        // come from the same field in two forms.
                        sessionStats.SummaryStatisticCompression.CompressionGoodDepthPercent = data.PctAdequateDepth.ToValidatedPercentageUnitValue();
                        sessionStats.SummaryStatisticCompression.CompressionGoodReleasePercent = data.PctCompWithCompleteRelease.ToValidatedPercentageUnitValue();
                        sessionStats.SummaryStatisticCompression.CompressionMeanDepth = data.AverageCompressionDepth;
                        sessionStats.SummaryStatisticCompression.CompressionToShallowPercent = data.PctTooShallowDepth;
                        sessionStats.SummaryStatisticCompression.CompressionToDeepPercent = data.PctTooDeepDepth;
                        sessionStats.SummaryStatisticCompression.CompressionWithCompleteReleasePercent = data.PctCompWithCompleteRelease;
                        sessionStats.SummaryStatisticCompression.CompressionLimits = sessionData.Limits.CompressionLimits;
                        cprData.CompressionDepthStatistics = data;
                    }

                    if (sessionData.Manikin.State != DeviceState.Connected)
                    {
                        return;
                    }

                    if (await SessionServiceDefinition.CompressionRateStatistics.HasCharacteristicAsync(sessionData.Manikin.BleDevice))
                    {
                        var data = await SessionServiceDefinition.CompressionRateStatistics.ReadAsync(sessionData.Manikin.BleDevice);

                        sessionStats.SummaryStatisticCompression.CompressionRate = data.AverageCompressionRate;
                        sessionStats.SummaryStatisticCompression.CompressionRateToFastPercent = data.PctCompressionsTooFast;
                        sessionStats.SummaryStatisticCompression.CompressionRateToSlowPercent = data.PctCompressionsTooSlow;
                        sessionStats.SummaryStatisticCompression.CompressionRateLimits = sessionData.Limits.CompressionRateLimits;
                        sessionStats.SummaryStatisticCompression.AdequateCompressionRatePercentage = data.PctAdequateRate.ToValidatedPercentageUnitValue();

                        // The ratio comes from the app's recorded compressions, not from the
                        // characteristic. Example: TimeToPeak sum 300 and TimeToStop sum 1000 give
                        // 0.3 and 0.7, so the ratio is 0.3 / 0.7 ≈ 0.43.
                        var compressionTimeSum = sessionData.CompressionData.Sum(c => c.TimeToPeak);
                        var releaseTimeSum = sessionData.CompressionData.Sum(c => c.TimeToStop);

                        var compressionPercent = compressionTimeSum / (double)releaseTimeSum;
                        var releasePercent = 1.0 - compressionPercent;
                        sessionStats.SummaryStatisticCompression.CompressionDecompressionRatio = compressionPercent / releasePercent;

                        cprData.CompressionRateStatistics = data;
                    }

                    if (sessionData.Manikin.State != DeviceState.Connected)
                    {
                        return;
                    }

                    if (await SessionServiceDefinition.GeneralCompressionStatistics.HasCharacteristicAsync(sessionData.Manikin.BleDevice))
                    {
                        var data = await SessionServiceDefinition.GeneralCompressionStatistics.ReadAsync(sessionData.Manikin.BleDevice);

                        // PercentHandsOnTime sets both the compression fraction and
                        // CompressionPercent. CompressionDuration is later derived from this
                        // fraction, so if this characteristic is absent, that duration is computed
                        // from the default fraction.
                        sessionStats.SummaryStatisticChestCompressionFraction.CompressionFractionPercent = data.PercentHandsOnTime;
                        sessionStats.SummaryStatisticCompression.CompressionPercent = data.PercentHandsOnTime;
                        sessionStats.SummaryStatisticCompression.AverageNumberOfCompressionsPerCycle = data.AverageNumberOfCompressionsPerCycle;
                        cprData.GeneralCompressionStatistics = data;
                    }

                    if (sessionData.Manikin.State != DeviceState.Connected)
                    {
                        return;
                    }

                    // The && short-circuits, so the characteristic lookup is skipped unless the
                    // session reports hand position as available.
                    if (sessionData.IsHandPositionAvailable &&
                        await SessionServiceDefinition.HandPositionStatistics.HasCharacteristicAsync(sessionData.Manikin.BleDevice))
                    {
                        var data = await SessionServiceDefinition.HandPositionStatistics.ReadAsync(sessionData.Manikin.BleDevice);

                        sessionStats.SummaryStatisticCompression.HandPositionGoodPercent = data.ToValidatedPercentageUnitValue();
                    }
                }

                // The ventilation reads run only when the protocol includes ventilations.
                if (sessionData.Protocol.HasVentilationProtocol())
                {
                    if (sessionData.Manikin.State != DeviceState.Connected)
                    {
                        return;
                    }

                    if (await SessionServiceDefinition.VentilationVolumeStatistics.HasCharacteristicAsync(sessionData.Manikin.BleDevice))
                    {
                        // The counts in the GeneralVentilationStatistics block are derived from
                        // these percentages, so this read must stay ahead of that block.
                        var data = await SessionServiceDefinition.VentilationVolumeStatistics.ReadAsync(sessionData.Manikin.BleDevice);
                        sessionStats.SummaryStatisticVentilation.VentilationGoodPercent = data.PctVentilationAdequateVolume.ToValidatedPercentageUnitValue();
                        sessionStats.SummaryStatisticVentilation.VentilationHighPercent = data.PctVentilationExcessiveVolume.ToValidatedPercentageUnitValue();
                        sessionStats.SummaryStatisticVentilation.VentilationLowPercent = data.PctVentilationShallowVolume.ToValidatedPercentageUnitValue();
                        sessionStats.SummaryStatisticVentilation.AverageVentilationVolume = data.AvgVentilationVolume;
                        cprData.VentilationVolumeStatistics = data;
                    }

                    if (sessionData.Manikin.State != DeviceState.Connected)
                    {
                        return;
                    }

                    // The pre-ventilation count is read only when hasPreVentilation is set;
                    // otherwise it keeps the new model's default. A negative reading is stored as
                    // 0. The high count below subtracts this value, so this read must come first.
                    if (hasPreVentilation
                        && await SessionServiceDefinition.PreVentilationStatistics.HasCharacteristicAsync(sessionData.Manikin.BleDevice))
                    {
                        var data = await SessionServiceDefinition.PreVentilationStatistics.ReadAsync(sessionData.Manikin.BleDevice);

                        sessionStats.SummaryStatisticVentilation.PreVentilationCount = data < 0 ? (byte)0 : data;
                    }

                    if (sessionData.Manikin.State != DeviceState.Connected)
                    {
                        return;
                    }

                    if (await SessionServiceDefinition.GeneralVentilationStatistics.HasCharacteristicAsync(sessionData.Manikin.BleDevice))
                    {
                        var data = await SessionServiceDefinition.GeneralVentilationStatistics.ReadAsync(sessionData.Manikin.BleDevice);

                        sessionStats.SummaryStatisticVentilation.AverageNumberOfVentilationsPerCycle = data.AverageNumberOfVentilationsPerCycle;
                        // Counts are derived from the total times the percentage. Example: 20
                        // ventilations at 75% give 15. Convert.ToInt32(double) rounds to nearest
                        // with ties to even, so 12.5 becomes 12.
                        sessionStats.SummaryStatisticVentilation.VentilationGoodCount = Convert.ToInt32(data.NumberOfVentilations * (Convert.ToDouble(sessionStats.SummaryStatisticVentilation.VentilationGoodPercent) / 100.0));

                        // For Little firmware other than Baby, the high count is not reduced by
                        // pre-ventilations. For all other manikins, PreVentilationCount is
                        // subtracted and the result is floored at 0. Example: 20 ventilations at
                        // 25% give 5; with 2 pre-ventilations this becomes 3.
                        if (sessionData.Manikin.DeviceFirmwareType == DeviceFirmwareType.Little &&
                            sessionData.Manikin.FamilyType != ManikinFamilyType.Baby)
                        {
                            sessionStats.SummaryStatisticVentilation.VentilationHighCount =
                                Math.Max(0,
                                    Convert.ToInt32(data.NumberOfVentilations *
                                                    (Convert.ToDouble(sessionStats.SummaryStatisticVentilation.VentilationHighPercent) / 100.0)));
                        }
                        else
                        {
                            sessionStats.SummaryStatisticVentilation.VentilationHighCount =
                                Math.Max(0,
                                    Convert.ToInt32(data.NumberOfVentilations *
                                                    (Convert.ToDouble(sessionStats.SummaryStatisticVentilation.VentilationHighPercent) / 100.0) -
                                                    sessionStats.SummaryStatisticVentilation.PreVentilationCount));
                        }

                        sessionStats.SummaryStatisticVentilation.VentilationLowCount = Convert.ToInt32(data.NumberOfVentilations * (Convert.ToDouble(sessionStats.SummaryStatisticVentilation.VentilationLowPercent) / 100.0));
                        sessionStats.SummaryStatisticVentilation.VentilationLimits = sessionData.Limits.VentilationLimits;
                        // AvgInflationTime is taken as milliseconds and stored in seconds, so 1200
                        // becomes 1.2.
                        sessionStats.SummaryStatisticVentilation.AverageInspiratoryTime = TimeSpan.FromMilliseconds(data.AvgInflationTime).TotalSeconds;
                        sessionStats.SummaryStatisticVentilation.VentilationsTotalCount = data.NumberOfVentilations;

                        // This runs after the counts are set because it adds to them. For Little
                        // firmware ArrangePreVentilations returns without changes.
                        if (sessionStats.SummaryStatisticVentilation.PreVentilationCount > 0)
                        {
                            ArrangePreVentilations(sessionData, sessionStats);
                        }

                        cprData.GeneralVentilationStatistics = data;
                    }

                    if (sessionData.Manikin.State != DeviceState.Connected)
                    {
                        return;
                    }

                    if (await SessionServiceDefinition.VentilationRateStatistics.HasCharacteristicAsync(sessionData.Manikin.BleDevice))
                    {
                        var ventilationRateStatistics = await SessionServiceDefinition.VentilationRateStatistics.ReadAsync(sessionData.Manikin.BleDevice);

                        sessionStats.SummaryStatisticVentilation.VentilationRate = ventilationRateStatistics.AvgVentilationRate;
                        sessionStats.SummaryStatisticVentilation.VentilationRateLimits = sessionData.Limits.VentilationRateLimits;
                        cprData.VentilationRateStatistics = ventilationRateStatistics;
                    }
                }

                // The episode block runs whatever the protocol, but only while the manikin is
                // still connected.
                if (sessionData.Manikin.State != DeviceState.Connected)
                {
                    return;
                }

                if (await SessionServiceDefinition.EpisodeDuration.HasCharacteristicAsync(sessionData.Manikin.BleDevice))
                {
                    var episodeDurationData = await SessionServiceDefinition.EpisodeDuration.ReadAsync(sessionData.Manikin.BleDevice);
                    var pauses = SingletonWithInterface<SessionCalculations, Zalrevel.TeamReporter.SummaryVideoLabelCreator.Abstractions.ICalculations>
                        .Default.GetAllPauses(events, true);
                    // StartTime of the first recorded compression, in milliseconds. With no
                    // compressions, the session duration is used for the threshold test instead.
                    var firstCompressionTimeOffset = sessionData.CompressionData?.FirstOrDefault()?.StartTime;
                    var firstCompressionTime = firstCompressionTimeOffset != null
                        ? TimeSpan.FromMilliseconds(firstCompressionTimeOffset.Value)
                        : TimeSpan.FromMilliseconds(sessionData.Duration.TotalMilliseconds);
                    // When the first compression starts at or after 500 ms, that lead-in is
                    // inserted at index 0 as a pause starting at 0. It then counts toward
                    // NumberOfPauses and LongestPauseDuration. Example: a start at 2300 ms adds a
                    // 2300 ms pause, while 499 ms adds none.
                    if (firstCompressionTime >= TimeSpan.FromMilliseconds(500))
                    {
                        pauses.Insert(0, new Zalrevel.TeamReporter.SummaryVideoLabelCreator.Transitions.Transition
                        {
                            StartTransitionTimeStamp = 0,
                            TransitionDuration = System.Convert.ToInt64(firstCompressionTimeOffset)
                        });
                    }

                    // These two values are written straight onto sessionData, so an exception
                    // later in this block leaves them set while SessionStatistic is not.
                    sessionData.CreatedAt = createdAt;
                    sessionData.EpisodeDuration = episodeDurationData;
                    sessionStats.SummaryStatisticChestCompressionFraction.SessionDuration = duration;
                    sessionStats.SummaryStatisticChestCompressionFraction.ManikinSessionDuration = TimeSpan.FromMilliseconds(episodeDurationData.LengthOfEpisode);
                    // Manikin episode length times the compression fraction, rounded to whole
                    // seconds away from zero. Example: 120 s at 65% gives 78 s, and 100.5 s rounds
                    // to 101 s.
                    sessionStats.SummaryStatisticChestCompressionFraction.CompressionDuration =
                        TimeSpan.FromSeconds(Math.Round(sessionStats.SummaryStatisticChestCompressionFraction.ManikinSessionDuration.TotalSeconds *
                        (sessionStats.SummaryStatisticChestCompressionFraction.CompressionFractionPercent / 100.0), MidpointRounding.AwayFromZero));
                    sessionStats.SummaryStatisticChestCompressionFraction.LongestPauseDuration = GetLongestPauseDuration(sessionData, pauses);
                    // The caller-supplied duration minus a compression time based on the manikin's
                    // episode length. Example: 125 s minus 78 s gives 47 s.
                    sessionStats.SummaryStatisticChestCompressionFraction.PauseDuration = sessionStats.SummaryStatisticChestCompressionFraction.SessionDuration - sessionStats.SummaryStatisticChestCompressionFraction.CompressionDuration;
                    sessionStats.SummaryStatisticChestCompressionFraction.NumberOfPauses = pauses.Count;
                    // Sum of every shock's PreShock value, taken as milliseconds.
                    sessionStats.SummaryStatisticChestCompressionFraction.PeriShockPauseDuration =
                       TimeSpan.FromMilliseconds(sessionData.ShockData.Sum(i => i.PreShock));

                    // The ventilation-pause duration is computed only when there are events;
                    // otherwise it keeps its default.
                    if (events.Any())
                    {
                        var cycles = SingletonWithInterface<DataIngestion, IDataIngestion>
                            .Default
                            .GetCycles(events, EventType.Ventilation);
                        // Start and Ventilation cycles are dropped before transitions are derived.
                        // The null-conditionals carry a null cycles result through to filtered,
                        // which the check below then skips.
                        var setToSetCycles =
                            cycles?
                                .Where(c => c.EventType != EventType.Start && c.EventType != EventType.Ventilation)?
                                .ToList();
                        var ventilationPauses = SingletonWithInterface<DataIngestion, IDataIngestion>
                            .Default
                            .FindTransitionsFromCycles(setToSetCycles);
                        // Only VAS, active-set and inactivity transitions longer than 1000 ms are
                        // kept and summed. Example: 800, 1500 and 4000 ms give 5500 ms. The
                        // ordering does not affect the sum.
                        var filtered =
                            ventilationPauses?
                                .Where(tr =>
                                    tr.TransitionType is TransitionType.VasTransition or TransitionType.ActiveSetTransition or TransitionType.InactivityTransition &&
                                    tr.TransitionDuration > 1000)?
                                .OrderBy(tr => tr.TransitionDuration)
                                .ToList();

                        if (filtered != null && filtered.Any())
                        {
                            sessionStats.SummaryStatisticChestCompressionFraction.VentilationPauseDuration = TimeSpan.FromMilliseconds(filtered.Sum(x => x.TransitionDuration));
                        }
                    }
                }

                // These assignments happen only when no early return was taken. IsUpdatedResult is
                // set last, after the data it marks.
                sessionData.SessionStatistic = sessionStats;
                sessionData.CprData = cprData;
                sessionData.IsUpdatedResult = true;
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Runs only while IsUpdatedResult is false, so once any path has set it, later calls
        /// return without touching the device. It reads the manikin's last session results once and
        /// maps them into Score, the statistics model, and CprData objects of the Bluetooth types,
        /// so downstream readers see the same shapes on both transports.
        /// </summary>
        private static async Task UpdatedUsbScoreStatisticData(TraningSessionDataModel sessionData, TimeSpan duration, DateTime createdAt)
        {
            try
            {
                if (!sessionData.IsUpdatedResult)
                {
                    var sessionStats = new SessionStatisticModel();
                    var cprData = new CurrentCprDataModel();
                    var events = SingletonWithInterface<DataIngestion, IDataIngestion>.Default
                        .GetListOfEventsFromCprEvents(sessionData.CompressionData, sessionData.VentilationData,
                       sessionData.InactivityData, sessionData.ShockData);

                    // The results are taken from LastSessionResults only after this read
                    // completes, so the order must stay.
                    await sessionData.Manikin.UsbDevice.ReadLastSessionResultsAsync();

                    var result = sessionData.Manikin.UsbDevice.LastSessionResults;

                    // The field names differ between the two shapes. For example,
                    // VentsPerSetScoreReduction feeds VentCyclesScoreReduction,
                    // CompShallowDepthScoreReduction feeds CompDepthScoreReduction, and
                    // FlowTimeScoreReduction feeds FlowFractionScoreReduction.
                    sessionData.Score = new Zalrevel.Ble.ServiceDefinitions.Session.Scoring
                    {
                        CompRateLowScoreReduction = result.CompRateLowScoreReduction,
                        VentCyclesScoreReduction = result.VentsPerSetScoreReduction,
                        VentRateHighScoreReduction = result.VentRateHighScoreReduction,
                        VentRateLowScoreReduction = result.VentRateLowScoreReduction,
                        VentExcessiveScoreReduction = result.VentExcessiveScoreReduction,
                        VentShallowScoreReduction = result.VentShallowScoreReduction,
                        VentilationScore = result.VentOverallScore,
                        CompCyclesScoreReduction = result.CompSetScoreReduction,
                        CompHandPosScoreReduction = result.CompHandPositionScoreReduction,
                        CompRateHighScoreReduction = result.CompRateHighScoreReduction,
                        PreVentsTooManyScoreReduction = result.PreVentsTooManyScoreReduction,
                        CompDepthStrokeLengthScoreReduction = result.CompDepthStrokeLengthScoreReduction,
                        CompDeepDepthScoreReduction = result.CompDeepDepthScoreReduction,
                        CompDepthScoreReduction = result.CompShallowDepthScoreReduction,
                        CompReleaseReductionScore = result.CompReleaseScoreReduction,
                        FlowFractionScoreReduction = result.FlowTimeScoreReduction,
                        CompressionScore = result.CompOverallScore,
                        TotalScore = result.CprScore,
                        PreVentsTooFewScoreReduction = result.PreVentsTooFewScoreReduction
                    };

                    sessionStats.SummaryStatisticCompression.CompressionGoodDepthPercent = result.GuidelineDependentBasic.DepthAdequatePerformance;
                    sessionStats.SummaryStatisticCompression.CompressionGoodReleasePercent = result.GuidelineDependentBasic.CorrectReleasePerformance;
                    sessionStats.SummaryStatisticCompression.CompressionMeanDepth = result.GuidelineIndependentBasic.MeanCompressionDepth / 100;
                    sessionStats.SummaryStatisticCompression.CompressionToShallowPercent = (byte)result.GuidelineDependentBasic.DepthShallowPercentage;
                    sessionStats.SummaryStatisticCompression.CompressionToDeepPercent = (byte)result.GuidelineDependentBasic.DepthDeepPercentage;
                    sessionStats.SummaryStatisticCompression.CompressionWithCompleteReleasePercent = (byte)result.GuidelineDependentBasic.CorrectReleasePerformance;
                    sessionStats.SummaryStatisticCompression.CompressionLimits = sessionData.Limits.CompressionLimits;

                    // Built from the values just stored. The byte cast of the mean depth drops any
                    // fractional part.
                    cprData.CompressionDepthStatistics = new Zalrevel.Ble.ServiceDefinitions.Session.CompressionDepthStatistics
                    {
                        AverageCompressionDepth = (byte)sessionStats.SummaryStatisticCompression.CompressionMeanDepth,
                        StdDevCompressionDepth = (float)result.GuidelineIndependentBasic.StdDevCompressionDepth,
                        PctAdequateDepth = (byte)sessionStats.SummaryStatisticCompression.CompressionGoodDepthPercent,
                        PctTooShallowDepth = sessionStats.SummaryStatisticCompression.CompressionToShallowPercent,
                        PctTooDeepDepth = sessionStats.SummaryStatisticCompression.CompressionToDeepPercent,
                        PctCompWithCompleteRelease = sessionStats.SummaryStatisticCompression.CompressionWithCompleteReleasePercent
                    };

                    sessionStats.SummaryStatisticCompression.CompressionRate = result.GuidelineIndependentBasic.MeanCompressionRate;
                    // Too-fast is 100 minus ok minus low, floored at 0 before the byte cast.
                    // Example: ok 80 and low 15 give 5, while ok 90 and low 15 give 0.
                    sessionStats.SummaryStatisticCompression.CompressionRateToFastPercent = (byte)Math.Max(0, 100 - result.GuidelineDependentBasic.CompRateOkPerformance - result.GuidelineDependentBasic.CompRateLowPerformance);
                    sessionStats.SummaryStatisticCompression.CompressionRateToSlowPercent = (byte)result.GuidelineDependentBasic.CompRateLowPerformance;
                    sessionStats.SummaryStatisticCompression.CompressionRateLimits = sessionData.Limits.CompressionRateLimits;
                    sessionStats.SummaryStatisticCompression.AdequateCompressionRatePercentage = (byte)result.GuidelineDependentBasic.CompRateOkPerformance;

                    // Same ratio as the Bluetooth path, taken from the app's recorded
                    // compressions. Example: sums 300 and 1000 give ≈ 0.43.
                    var compressionTimeSum = sessionData.CompressionData.Sum(c => c.TimeToPeak);
                    var releaseTimeSum = sessionData.CompressionData.Sum(c => c.TimeToStop);

                    var compressionPercent = compressionTimeSum / (double)releaseTimeSum;
                    var releasePercent = 1.0 - compressionPercent;
                    sessionStats.SummaryStatisticCompression.CompressionDecompressionRatio = compressionPercent / releasePercent;

                    cprData.CompressionRateStatistics = new Zalrevel.Ble.ServiceDefinitions.Session.CompressionRateStatistics
                    {
                        AverageCompressionRate = (byte)sessionStats.SummaryStatisticCompression.CompressionRate,
                        StdDevCompressionRate = (float)result.GuidelineIndependentBasic.StdDevCompressionRate,
                        PctAdequateRate = sessionStats.SummaryStatisticCompression.AdequateCompressionRatePercentage,
                        PctCompressionsTooSlow = sessionStats.SummaryStatisticCompression.CompressionRateToSlowPercent,
                        PctCompressionsTooFast = sessionStats.SummaryStatisticCompression.CompressionRateToFastPercent
                    };

                    // FlowTimePerformanceRplCprScores becomes the compression fraction. The
                    // PercentHandsOnTime stored in CprData below is instead 100 minus
                    // FlowTimeScoreReduction, so the two come from different fields.
                    sessionStats.SummaryStatisticChestCompressionFraction.CompressionFractionPercent = result.FlowTimePerformanceRplCprScores;
                    sessionStats.SummaryStatisticCompression.CompressionPercent = result.FlowTimePerformanceRplCprScores;
                    sessionStats.SummaryStatisticCompression.AverageNumberOfCompressionsPerCycle = result.AverageNumberOfCompressionsPerCycle;

                    cprData.GeneralCompressionStatistics = new Zalrevel.Ble.ServiceDefinitions.Session.GeneralCompressionStatistics
                    {
                        TotalNumberOfCompressions = result.NumCompsTotal,
                        TotalNumberOfCompressionCycles = result.NumCompCycles,
                        AverageNumberOfCompressionsPerCycle = sessionStats.SummaryStatisticCompression.AverageNumberOfCompressionsPerCycle,
                        MinNumberOfCompressionsPerCycle = result.MinNumberOfCompressionsPerCycle,
                        MaxNumberOfCompressionsPerCycle = result.MaxNumberOfCompressionsPerCycle,
                        NumberOfCompressionInactivityPeriods = result.SessionCompInactivityNumPeriods,
                        NumberOfCompressionsWithNoErrors = (ushort)result.PercentXiphoidHandPositionError,
                        HandsOnTime = (ushort)result.FlowTimePerformanceRplCprScores,
                        PercentHandsOnTime = (ushort)(100 - result.FlowTimeScoreReduction)
                    };

                    sessionStats.SummaryStatisticVentilation.VentilationGoodPercent = (byte)result.VolumeAdequatePerformance;
                    sessionStats.SummaryStatisticVentilation.VentilationLowPercent = (byte)result.VolumeInsufficientPerformance;
                    // Excessive is whatever remains of 100 after adequate and insufficient.
                    // Example: 70 and 20 give 10.
                    var ventilationHighPercent = (byte)(100 - result.VolumeAdequatePerformance - result.VolumeInsufficientPerformance);
                    sessionStats.SummaryStatisticVentilation.VentilationHighPercent = ventilationHighPercent >= 0 ? ventilationHighPercent : (byte)0;
                    sessionStats.SummaryStatisticVentilation.AverageVentilationVolume = (ushort)result.GuidelineIndependentBasic.MeanVentilationVolume;
                    sessionStats.SummaryStatisticVentilation.AverageNumberOfVentilationsPerCycle = result.AverageNumberOfVentilationsPerCycle;
                    sessionStats.SummaryStatisticVentilation.VentilationGoodCount = Convert.ToInt32(result.NumVentsTotal * (Convert.ToDouble(result.VolumeAdequatePerformance) / 100.0));
                    // Pre-ventilations are taken off the high count here, floored at 0, and are
                    // counted back in by their own volume below.
                    sessionStats.SummaryStatisticVentilation.PreVentilationCount = result.NumPreVents;
                    // Example: 30 ventilations at 10% high give 3; with 2 pre-ventilations this
                    // becomes 1, and with 5 it is floored at 0.
                    sessionStats.SummaryStatisticVentilation.VentilationHighCount = Math.Max(0, Convert.ToInt32(result.NumVentsTotal * (Convert.ToDouble(sessionStats.SummaryStatisticVentilation.VentilationHighPercent) / 100.0) - sessionStats.SummaryStatisticVentilation.PreVentilationCount));
                    sessionStats.SummaryStatisticVentilation.VentilationLowCount = Convert.ToInt32(result.NumVentsTotal * (Convert.ToDouble(sessionStats.SummaryStatisticVentilation.VentilationLowPercent) / 100.0));
                    sessionStats.SummaryStatisticVentilation.VentilationLimits = sessionData.Limits.VentilationLimits;
                    // MeanVentilationInflationTime is taken as milliseconds and stored in seconds.
                    sessionStats.SummaryStatisticVentilation.AverageInspiratoryTime = TimeSpan.FromMilliseconds(result.MeanVentilationInflationTime).TotalSeconds;
                    sessionStats.SummaryStatisticVentilation.VentilationsTotalCount = result.NumVentsTotal;

                    if (sessionStats.SummaryStatisticVentilation.PreVentilationCount > 0)
                    {
                        ArrangePreVentilations(sessionData, sessionStats);
                    }

                    cprData.GeneralVentilationStatistics = new Zalrevel.Ble.ServiceDefinitions.Session.GeneralVentilationStatistics
                    {
                        NumberOfVentilations = result.NumVentsTotal,
                        TotalNumberOfVentilationCycles = result.NumVentCycles,
                        AverageNumberOfVentilationsPerCycle = sessionStats.SummaryStatisticVentilation.AverageNumberOfVentilationsPerCycle,
                        MinNumberOfVentilationsPerCycle = result.MinNumberOfVentilationsPerCycle,
                        MaxNumberOfVentilationsPerCycle = result.MaxNumberOfVentilationsPerCycle,
                        AvgInflationTime = (ushort)result.MeanVentilationInflationTime,
                    };

                    cprData.VentilationVolumeStatistics = new Zalrevel.Ble.ServiceDefinitions.Session.VentilationVolumeStatistics
                    {
                        AvgVentilationVolume = (ushort)result.MeanVentilationVolume,
                        StdDevVentilationVolume = (float)result.StdDevVentilationVolume,
                        PctVentilationAdequateVolume = sessionStats.SummaryStatisticVentilation.VentilationGoodPercent,
                        PctVentilationShallowVolume = sessionStats.SummaryStatisticVentilation.VentilationLowPercent,
                        PctVentilationExcessiveVolume = sessionStats.SummaryStatisticVentilation.VentilationHighPercent
                    };

                    sessionStats.SummaryStatisticVentilation.VentilationRate = result.MeanVentilationRate;
                    sessionStats.SummaryStatisticVentilation.VentilationRateLimits = sessionData.Limits.VentilationRateLimits;

                    // Too-slow is 100 minus ok minus high. Example: 85 and 10 give 5.
                    cprData.VentilationRateStatistics = new Zalrevel.Ble.ServiceDefinitions.Session.VentilationRateStatistics
                    {
                        AvgVentilationRate = (byte)sessionStats.SummaryStatisticVentilation.VentilationRate,
                        StdDevVentilationRate = (float)result.StdDevVentilationRate,
                        PctVentilationAdequateRate = (byte)result.GuidelineDependentBasic.VentRateOkOngoingCompsPerformance,
                        PctVentilationTooSlow = (byte)(100 - result.GuidelineDependentBasic.VentRateOkOngoingCompsPerformance - result.GuidelineDependentBasic.VentRateHighOngoingCompsPerformance),
                        PctVentilationTooFast = (byte)result.GuidelineDependentBasic.VentRateHighOngoingCompsPerformance
                    };

                    sessionStats.SummaryStatisticCompression.HandPositionGoodPercent = result.PercentOkHandPosition;

                    // The pause list is built as on the Bluetooth path. This path sets no
                    // peri-shock or ventilation-pause duration, so those keep the new model's
                    // defaults.
                    List<ITransition> pauses = SingletonWithInterface<SessionCalculations, Zalrevel.TeamReporter.SummaryVideoLabelCreator.Abstractions.ICalculations>
                        .Default.GetAllPauses(events, true);
                    var firstCompressionTimeOffset = sessionData.CompressionData?.FirstOrDefault()?.StartTime;
                    var firstCompressionTime = firstCompressionTimeOffset != null
                        ? TimeSpan.FromMilliseconds(firstCompressionTimeOffset.Value)
                        : TimeSpan.FromMilliseconds(sessionData.Duration.TotalMilliseconds);
                    if (firstCompressionTime >= TimeSpan.FromMilliseconds(500))
                    {
                        pauses.Insert(0, new Transition
                        {
                            StartTransitionTimeStamp = 0,
                            TransitionDuration = System.Convert.ToInt64(firstCompressionTimeOffset)
                        });
                    }

                    sessionData.CreatedAt = createdAt;
                    // The USB SessionDuration is taken as seconds and converted to milliseconds,
                    // so 95 becomes 95000 for both the stop stamp and the length.
                    sessionData.EpisodeDuration = new Zalrevel.Ble.ServiceDefinitions.Session.EpisodeDuration
                    {
                        StartTimeStamp = 0,
                        StopTimeStamp = (long)TimeSpan.FromSeconds(result.SessionDuration).TotalMilliseconds,
                        LengthOfEpisode = (long)TimeSpan.FromSeconds(result.SessionDuration).TotalMilliseconds,
                    };

                    sessionStats.SummaryStatisticChestCompressionFraction.SessionDuration = duration;
                    sessionStats.SummaryStatisticChestCompressionFraction.ManikinSessionDuration = TimeSpan.FromSeconds(result.SessionDuration);
                    // Same rounding as the Bluetooth path, applied to the USB session length.
                    sessionStats.SummaryStatisticChestCompressionFraction.CompressionDuration =
                        TimeSpan.FromSeconds(Math.Round(sessionStats.SummaryStatisticChestCompressionFraction.ManikinSessionDuration.TotalSeconds *
                        (sessionStats.SummaryStatisticChestCompressionFraction.CompressionFractionPercent / 100.0), MidpointRounding.AwayFromZero));
                    sessionStats.SummaryStatisticChestCompressionFraction.LongestPauseDuration = GetLongestPauseDuration(sessionData, pauses);
                    sessionStats.SummaryStatisticChestCompressionFraction.PauseDuration = sessionStats.SummaryStatisticChestCompressionFraction.SessionDuration - sessionStats.SummaryStatisticChestCompressionFraction.CompressionDuration;
                    sessionStats.SummaryStatisticChestCompressionFraction.NumberOfPauses = pauses.Count;

                    // The flag is set last; it is what stops the next call from re-reading the
                    // device.
                    sessionData.SessionStatistic = sessionStats;
                    sessionData.CprData = cprData;
                    sessionData.IsUpdatedResult = true;
                }
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Returns zero when there are no recorded compressions, even if pauses exist. Otherwise it
        /// returns the largest TransitionDuration as milliseconds, and a null or empty list gives
        /// zero. Example: pauses of 1200, 4800 and 300 ms give 4.8 s.
        /// </summary>
        private static TimeSpan GetLongestPauseDuration(TraningSessionDataModel sessionData, List<ITransition> pauses)
        {
            if (sessionData.CompressionData?.Any() != true)
            {
                return TimeSpan.FromSeconds(0);
            }

            var maxTransitionDuration = 0.0;

            if (pauses != null && pauses.Count() > 0)
            {
                maxTransitionDuration = pauses.Max(x => x.TransitionDuration);
            }

            return TimeSpan.FromMilliseconds(maxTransitionDuration);
        }

        /// <summary>
        /// Rounds each pause to whole seconds away from zero before summing. Example: 1499 ms
        /// becomes 1 s and 1500 ms becomes 2 s, for a total of 3 s. A null or empty list gives
        /// zero.
        /// </summary>
        private static TimeSpan GetPauseDuration(List<ITransition> pauses)
        {
            if (pauses is not { Count: > 0 })
            {
                return TimeSpan.FromSeconds(0);
            }

            return TimeSpan.FromSeconds(pauses.Sum(i => Math.Round(TimeSpan.FromMilliseconds(i.TransitionDuration).TotalSeconds, 0, MidpointRounding.AwayFromZero)));
        }

        /// <summary>
        /// Resolves ISettingService from the MvvmCross container on every call. The family type is
        /// mapped to a CPR type through the settings, and that type supplies the compression and
        /// ventilation numbers per cycle.
        /// </summary>
        private static (int comp, int vent) GetActionsCountPerCycleForLittlesFamily(ManikinDevice manikin)
        {
            var settingsService = Mvx.IoCProvider.Resolve<ISettingService>();
            return manikin.FamilyType
                .CprTypeFromSettingsByLittleDeviceType(settingsService)
                .GetCompressionVentilationNumbers();
        }

        /// <summary>
        /// Sorts pre-ventilations into the high, good and low counts by their own peak volume. A
        /// ventilation counts as a pre-ventilation if it ends (StartTime + InflationTime) before
        /// the first compression ends (StartTime + TimeToStop). With no compressions, every
        /// ventilation counts. Little firmware returns at once.
        /// </summary>
        private static void ArrangePreVentilations(TraningSessionDataModel sessionData, SessionStatisticModel sessionStats)
        {
            if (sessionData.Manikin?.DeviceFirmwareType == DeviceFirmwareType.Little)
            {
                return;
            }

            var firstCompression = sessionData.CompressionData?.FirstOrDefault();
            var preVentilations = firstCompression != null
                ? sessionData.VentilationData.Where(v => v.StartTime + v.InflationTime < firstCompression.StartTime + firstCompression.TimeToStop).ToList()
                : sessionData.VentilationData;

            // The upper limit is inclusive for high, and the lower limit is inclusive for good.
            // Example with limits 500 and 1000: 1000 counts as high, 700 as good and 499 as low.
            foreach (var vent in preVentilations)
            {
                if (vent.PeakVolume >= sessionData.Limits.VentilationLimits.UpperLimit)
                {
                    sessionStats.SummaryStatisticVentilation.VentilationHighCount++;
                }
                else if (vent.PeakVolume >= sessionData.Limits.VentilationLimits.LowerLimit)
                {
                    sessionStats.SummaryStatisticVentilation.VentilationGoodCount++;
                }
                else
                {
                    sessionStats.SummaryStatisticVentilation.VentilationLowCount++;
                }
            }
        }
    }
}
