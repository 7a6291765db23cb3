/*
 * Relays values from device sources to subscribers. Each On... method raises the matching event
 * with the value it is given, and ?.Invoke makes a call with no subscriber do nothing. The
 * Bluetooth region covers compression, ventilation, feedback, scoring and AED values. The USB
 * region takes (sender, message) arguments and drops the sender before forwarding. Handlers run
 * synchronously on the calling thread in subscription order, and an exception from one handler
 * stops the rest and reaches the caller. Only the subscriber lists are kept as state, so a late
 * subscriber never sees earlier values.
 */
namespace SkillReporter.Core.Models
{
    using Zalrevel.Ble.ServiceDefinitions.AedLink;
    using Zalrevel.Ble.ServiceDefinitions.Compression;
    using Zalrevel.Ble.ServiceDefinitions.Feedback;
    using Zalrevel.Ble.ServiceDefinitions.Session;
    using Zalrevel.Ble.ServiceDefinitions.Ventilation;
    using Zalrevel.Usb.Messages;

    public class SubscriptionEventHandler
    {
        #region Bluetooth profiles events

        public delegate void CompressionWaveHandler(CompressionWave e);
        public delegate void CompressionCompleteEventHandler(CompressionCompleteEvent e);
        /// <summary>
        /// Inactivity time arrives as a ushort, while the start time below is a uint; handlers get
        /// the raw number with no unit conversion.
        /// </summary>
        public delegate void CompressionInactivityTimeHandler(ushort e);
        public delegate void CompressionInactivityStartTimeHandler(uint e);
        public delegate void AdditionalScoreHandler(AdditionalScoring e);
        public delegate void FeedbackHandler(Feedback e);
        public delegate void VentilationWaveHandler(VentilationWave e);
        public delegate void VentilationCompleteEventHandler(VentilationCompleteEvent e);
        public delegate void ScoringHandler(Scoring e);
        /// <summary>
        /// Shock delivery carries only a byte, which is passed on unchanged.
        /// </summary>
        public delegate void AedEventDeliveredHandler(byte newValue);
        public delegate void AedEcgRhythmChangedHandler(AedEcgRhythm newValue);

        public event CompressionWaveHandler CompressionWaveChanged;
        public event CompressionCompleteEventHandler CompressionCompleteEventChanged;
        public event CompressionInactivityTimeHandler CompressionInactivityTimeChanged;
        public event CompressionInactivityStartTimeHandler CompressionInactivityStartTimeChanged;
        public event AdditionalScoreHandler AdditionalScoreChanged;
        public event FeedbackHandler FeedbackChanged;
        public event VentilationWaveHandler VentilationWaveChanged;
        public event VentilationCompleteEventHandler VentilationCompleteEventChanged;
        public event ScoringHandler ScoringChanged;
        public event AedEventDeliveredHandler AedEventDelivered;
        public event AedEcgRhythmChangedHandler AedEcgRhythmChanged;

        public void OnCompressionWaveChanged(CompressionWave newValue) 
        {
            // The null-conditional invoke reads the event field once, so a handler removed on
            // another thread between the check and the call cannot cause a null reference.
            CompressionWaveChanged?.Invoke(newValue);
        }

        public void OnCompressionCompleteEventChanged(CompressionCompleteEvent newValue) 
        {
            CompressionCompleteEventChanged?.Invoke(newValue);
        }
        public void OnCompressionInactivityTimeChanged(ushort newValue) 
        {
            CompressionInactivityTimeChanged?.Invoke(newValue);
        }

        /// <summary>
        /// Unlike its siblings, this name ends in Event, but it raises
        /// CompressionInactivityStartTimeChanged.
        /// </summary>
        public void OnCompressionInactivityStartTimeEvent(uint newValue)
        {
            CompressionInactivityStartTimeChanged?.Invoke(newValue);
        }

        public void OnAdditionalScoreChanged(AdditionalScoring newValue) 
        {
            AdditionalScoreChanged?.Invoke(newValue);
        }
        public void OnFeedbackChanged(Feedback newValue) {
            FeedbackChanged?.Invoke(newValue);
        }

        public void OnVentilationWaveChanged(VentilationWave newValue) 
        {
            VentilationWaveChanged?.Invoke(newValue);
        }

        public void OnVentilationCompleteEventChanged(VentilationCompleteEvent newValue)
        {
            VentilationCompleteEventChanged?.Invoke(newValue);
        }

        public void OnScoringChanged(Scoring newValue) 
        {
            ScoringChanged?.Invoke(newValue);
        }

        public void OnAedEventDelivered(byte newValue) 
        {
            AedEventDelivered?.Invoke(newValue);
        }

        public void OnAedEcgRhythmChanged(AedEcgRhythm newValue)
        {
            AedEcgRhythmChanged?.Invoke(newValue);
        }
        #endregion
        
        #region Usb Sensor events

        public delegate void UsbDeviceSensorMessageReceivedHandler(SensorMessage e);
        public delegate void UsbDeviceReplyReceivedHandler(ReplyMessage e);

        public event UsbDeviceSensorMessageReceivedHandler UsbDeviceSensorMessageReceived;
        public event UsbDeviceReplyReceivedHandler UsbDeviceReplyReceived;

        /// <summary>
        /// The (sender, message) signature fits an event delegate of that shape. The sender is
        /// discarded, so subscribers cannot tell which source sent the message.
        /// </summary>
        public void OnUsbDeviceSensorMessageReceived(object sender, SensorMessage message) 
        {
            UsbDeviceSensorMessageReceived?.Invoke(message);
        }

        /// <summary>
        /// Like the sensor relay above, this forwards only the reply message.
        /// </summary>
        public void OnUsbDeviceReplyReceived(object sender, ReplyMessage message) 
        {
            UsbDeviceReplyReceived?.Invoke(message);
        }
        #endregion
    }
}
