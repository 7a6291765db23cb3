/*
 * Holds one set of CPR guideline thresholds (compression depth and rate limits, ventilation
 * volume, rate and inflation-time limits, inactivity timeouts, compression/ventilation ratios and
 * flags) and converts it to and from a flat byte layout used by the USB messages. ToByteArray
 * writes the values in a fixed order through ByteArrayBuilder and puts three filler values between
 * them. FromByteArray reads them back in exactly that order with index-advancing extension
 * methods, so the two methods form one layout and must change together. ToDebugString renders the
 * values as labelled lines with units, and the equality members compare instances by value.
 */
using System;
using System.Text;
using Zalrevel.Helpers;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.CommunicationObjects
{
    /// <summary>
    /// A mutable settings holder. Every property has a public setter and nothing here checks
    /// ranges, so any value that fits the property's type can be stored, serialized and compared.
    /// </summary>
    public class GuidelineDetails : IEquatable<GuidelineDetails>
    {
        /// <summary>
        /// Millimetres, as labelled by ToDebugString. Together with CompressionDepthMax it gives
        /// the accepted depth band.
        /// </summary>
        public byte CompressionDepthMin { get; set; }

        public byte CompressionDepthMax { get; set; }

        /// <summary>
        /// Compressions per minute. CompressionRateMin and CompressionRateMax below give the
        /// accepted band around this value.
        /// </summary>
        public byte CompressionRateTarget { get; set; }

        /// <summary>
        /// Millimetres. ToDebugString calls this the depth limit for incomplete release.
        /// </summary>
        public byte CompressionAcceptableReleaseDepth { get; set; }

        /// <summary>
        /// Ventilations per minute. It is serialized and printed, but Equals and GetHashCode ignore
        /// it, as they do VentilationsPerMinuteMax.
        /// </summary>
        public byte VentilationsPerMinuteMin { get; set; }

        public byte VentilationsPerMinuteMax { get; set; }

        /// <summary>
        /// Seconds. The inactivity timeouts run from level 0 up to level 3, and each one has its
        /// own property.
        /// </summary>
        public byte CompressionInactivityLevel3Timeout { get; set; }

        /// <summary>
        /// Ventilations per minute during single-rescuer CPR. The two-rescuer limits are separate
        /// properties near the end of the class.
        /// </summary>
        public byte VentilationRateMaxDuringCpr { get; set; }

        public byte VentilationRateMaxForVentilationsOnly { get; set; }

        public byte VentilationInactivityTimeout { get; set; }

        public byte CompressionInactivityLevel2Timeout { get; set; }

        public byte CompressionInactivityLevel1Timeout { get; set; }

        public byte CompressionInactivityLevel0TimeoutCompressionsOnly { get; set; }

        /// <summary>
        /// Seconds of compression inactivity allowed at level 0 during CPR with ventilations. The
        /// compressions-only case is in the previous property.
        /// </summary>
        public byte CompressionInactivityLevel0TimeoutCpr { get; set; }

        public byte CompressionRateMin { get; set; }

        public byte CompressionRateMax { get; set; }

        /// <summary>
        /// Millimetres. ToDebugString describes this as the smallest depth that counts as a
        /// compression.
        /// </summary>
        public byte CompressionDetectDepth { get; set; }

        /// <summary>
        /// The volume and inflation-time properties are 16-bit signed values rather than bytes.
        /// Volumes are in millilitres and inflation times in milliseconds, so they can exceed 255.
        /// </summary>
        public short VentilationDetectVolume { get; set; }

        public short VentilationVolumeMin { get; set; }

        public short VentilationVolumeMax { get; set; }

        public short VentilationInflationTimeMin { get; set; }

        public short VentilationInflationTimeMax { get; set; }

        public byte VentilationRateMinDuringCpr { get; set; }

        public byte VentilationRateMinForVentilationsOnly { get; set; }

        /// <summary>
        /// Despite its boolean-sounding name, this holds a GuidelinesDepthFeedbackSetting enum
        /// value. The layout comment in ToByteArray gives it one byte.
        /// </summary>
        public GuidelinesDepthFeedbackSetting UsingAbsoluteDepth { get; set; }

        public byte CompressionsBetweenVentilations { get; set; }

        public byte VentilationsBetweenCompressions { get; set; }

        public byte CompressionsBetweenVentilationsTwoRescuer { get; set; }

        /// <summary>
        /// The three flowtime properties are percentages, one each for compressions-only,
        /// single-rescuer and two-rescuer CPR.
        /// </summary>
        public byte MinimumAcceptedFlowtimePercentageCompressionsOnly { get; set; }

        public byte MinimumAcceptedFlowtimePercentageSingleRescuerCpr { get; set; }

        public byte MinimumAcceptedFlowtimePercentageTwoRescuerCpr { get; set; }

        public byte VentilationRateMinDuringTwoRescuerCpr { get; set; }

        public byte VentilationRateMaxDuringTwoRescuerCpr { get; set; }

        public bool IsOfficial { get; set; }

        /// <summary>
        /// This is the only property that ToDebugString does not print. It is still serialized and
        /// compared.
        /// </summary>
        public GuidelinesCompressionTooDeepSetting CompTooDeepSetting { get; set; }

        public GuidelinesPreVentUsage PreVentUsage { get; set; }

        /// <summary>
        /// Together with NumPreVentsUpperLimit, this is written as a byte right after PreVentUsage.
        /// </summary>
        public byte NumPreVentsLowerLimit { get; set; }

        public byte NumPreVentsUpperLimit { get; set; }

        public bool IsActive { get; set; }

        /// <summary>
        /// Builds a multi-line, human-readable dump, one AppendLine per property in roughly wire
        /// order. The text after each "default :" is fixed wording and is never read from a field,
        /// so it stays the same whatever the current values are.
        /// </summary>
        public string ToDebugString()
        {
            var sb = new StringBuilder();

            sb.AppendLine($"Lower compression depth : {CompressionDepthMin} mm; default : 50 mm (adult, child), 38 mm (infant/newborn)");
            sb.AppendLine($"Upper compression depth : {CompressionDepthMax} mm; default : 60 mm (adult), 60 mm (infant, but Resusci Baby will hardware wise not support such depths)");
            sb.AppendLine($"Target compression rate : {CompressionRateTarget} cpm; default : 110 cpm (adult/child/infant), 125 cpm (newborn)");
            sb.AppendLine($"Depth limit for incomplete release : {CompressionAcceptableReleaseDepth} mm; default : 5 mm");
            sb.AppendLine($"Ventilations-per-minute low limit : {VentilationsPerMinuteMin} vpm");
            sb.AppendLine($"Ventilations-per-minute high limit : {VentilationsPerMinuteMax} vpm");
            sb.AppendLine($"Inactivity timeout for feedback-level-3 on compression-inactivity : {CompressionInactivityLevel3Timeout} s; default : 15 s");
            sb.AppendLine($"Ventilation-rate high, during 1-rescuer CPR : {VentilationRateMaxDuringCpr} vpm; default : 12 vpm , but not used in scoring anymore");
            sb.AppendLine($"Ventilation-rate high limit, ventilations-only : {VentilationRateMaxForVentilationsOnly} vpm; default : 12 vpm (adult), 20 vpm (child/infant), 60/40 vpm (newborn) AHA/ERC");
            sb.AppendLine($"Inactivity timeout for feedback-level-3 on ventilation-inactivity : {VentilationInactivityTimeout} s; default : 30 s");
            sb.AppendLine($"Inactivity timeout for feedback-level-2 on compression-inactivity : {CompressionInactivityLevel2Timeout} s; default : 20 s");
            sb.AppendLine($"Inactivity timeout for feedback-level-1 on compression-inactivity : {CompressionInactivityLevel1Timeout} s; default : 10 s");
            sb.AppendLine($"Inactivity timeout for feedback-level-0 on compression-inactivity (no ventilations) : {CompressionInactivityLevel0TimeoutCompressionsOnly} s; default : 3 s (adult/child/infant), 1 s (newborn)");
            sb.AppendLine($"Inactivity timeout for feedback-level-0 on compression-inactivity (30:2) : {CompressionInactivityLevel0TimeoutCpr} s; default : 8 s");
            sb.AppendLine($"Lower compression rate : {CompressionRateMin} cpm; default : 100 cpm (adult/child/infant), 110 cpm (newborn)");
            sb.AppendLine($"Upper compression rate : {CompressionRateMax} cpm; default : 120 cpm (adult/child/infant), 140 cpm (newborn)");
            sb.AppendLine($"Compression attempt depth : {CompressionDetectDepth} mm; default : 10 mm (minimum for detecting a compression)");
            sb.AppendLine($"Ventilation attempt volume : {VentilationDetectVolume} ml; default : 150 ml (adult), 50 ml (child), 7 ml (infant/newborn)");
            sb.AppendLine($"Lower ventilation volume : {VentilationVolumeMin} ml; default : 400 ml (adult), 100 ml (child),  24 ml (infant/newborn)");
            sb.AppendLine($"Upper ventilation volume : {VentilationVolumeMax} ml; default : 700 ml (adult), 240 ml (child), 40 ml (infant/newborn)");
            sb.AppendLine($"Lower inflation time : {VentilationInflationTimeMin} ms; default : 500 ms (adult), 1000 ms (child/infant)");
            sb.AppendLine($"Upper inflation time : {VentilationInflationTimeMax} ms; default : 1500 ms");
            sb.AppendLine($"Ventilation-rate low, during 1-rescuer CPR : {VentilationRateMinDuringCpr} vpm; default : 4 vpm (adult), but not used in scoring anymore");
            sb.AppendLine($"Ventilation-rate low limit, ventilations-only : {VentilationRateMinForVentilationsOnly} vpm; default : 8 vpm (adult) / 12 vpm (child/infant), 40/30 vpm (newborn) AHA/ERC");
            sb.AppendLine($"Compression DepthFeedbackSetting : {UsingAbsoluteDepth}; default : absolute-depth");
            sb.AppendLine($"CompressionsBetweenVentilations : {CompressionsBetweenVentilations}");
            sb.AppendLine($"VentilationsBetweenCompressions : {VentilationsBetweenCompressions}");
            sb.AppendLine($"CompressionsBetweenVentilationsTwoRescuer : {CompressionsBetweenVentilationsTwoRescuer}");
            sb.AppendLine($"MinimumAcceptedFlowtimePercentageCompressionsOnly : {MinimumAcceptedFlowtimePercentageCompressionsOnly}");
            sb.AppendLine($"MinimumAcceptedFlowtimePercentageSingleRescuerCpr : {MinimumAcceptedFlowtimePercentageSingleRescuerCpr}");
            sb.AppendLine($"MinimumAcceptedFlowtimePercentageTwoRescuerCpr : {MinimumAcceptedFlowtimePercentageTwoRescuerCpr}");
            sb.AppendLine($"VentilationRateMinDuringTwoRescuerCpr : {VentilationRateMinDuringTwoRescuerCpr} vpm");
            sb.AppendLine($"VentilationRateMaxDuringTwoRescuerCpr : {VentilationRateMaxDuringTwoRescuerCpr} vpm");
            sb.AppendLine($"IsOfficial : {IsOfficial}");
            sb.AppendLine($"PreVentUsage : {PreVentUsage}");
            sb.AppendLine($"NumPreVentsLowerLimit : {NumPreVentsLowerLimit}");
            sb.AppendLine($"NumPreVentsUpperLimit : {NumPreVentsUpperLimit}");
            sb.AppendLine($"IsActive : {IsActive}");

            return sb.ToString();
        }

        /// <summary>
        /// Serializes the properties in a fixed field order. The trailing comments give each slot's
        /// wire type and, where one exists, its field name in the layout. FromByteArray must read
        /// the slots in this same order, so inserting, removing or reordering a line shifts every
        /// later field on both sides.
        /// </summary>
        public byte[] ToByteArray()
        {
            // The constant 2500 fills the CompRelGoodLimit slot, and zeros fill the two NotUsed
            // slots. No property backs these three slots, so whatever arrives in them on the read
            // side is discarded, and serializing again writes these constants back.
            return new ByteArrayBuilder()
                .Append(CompressionDepthMin)                              //byte        NA
                .Append(CompressionDepthMax)                              //byte        NA
                .Append(CompressionRateTarget)                            //byte        NA
                .Append((ushort)2500)                                     //ushort      CompRelGoodLimit
                .Append(CompressionAcceptableReleaseDepth)                //byte        NA
                .Append(VentilationsPerMinuteMin)                         //byte        VENTSPERMINUTEMIN
                .Append(VentilationsPerMinuteMax)                         //byte        VENTSPERMINUTEMAX
                .Append((ushort)0)                                        //ushort      NotUsed_1
                .Append(CompressionInactivityLevel3Timeout)               //byte        NA
                .Append((byte)0)                                          //byte        NotUsed_2
                .Append(VentilationRateMaxDuringCpr)                      //byte        VRATEMAXCPR
                .Append(VentilationRateMaxForVentilationsOnly)            //byte        VRATEMAXVENTSONLY
                .Append(VentilationInactivityTimeout)                     //byte        NA
                .Append(CompressionInactivityLevel2Timeout)               //byte        NA
                .Append(CompressionInactivityLevel1Timeout)               //byte        NA
                .Append(CompressionInactivityLevel0TimeoutCompressionsOnly)//byte        NA
                .Append(CompressionInactivityLevel0TimeoutCpr)            //byte        NA
                .Append(CompressionRateMin)                               //byte        NA
                .Append(CompressionRateMax)                               //byte        NA
                .Append(CompressionDetectDepth)                           //byte        NA
                .Append(VentilationDetectVolume)                          //short       VENTDETECTVOLUME
                .Append(VentilationVolumeMin)                             //short       NA
                .Append(VentilationVolumeMax)                             //short       NA
                .Append(VentilationInflationTimeMin)                      //short       VENTMININFLATIONTIME
                .Append(VentilationInflationTimeMax)                      //short       VENTMAXINFLATIONTIME
                .Append(VentilationRateMinDuringCpr)                      //byte        VRATEMINCPR
                .Append(VentilationRateMinForVentilationsOnly)            //byte        VRATEMINVENTSONLY
                .Append(UsingAbsoluteDepth)                               //byte        UsingAbsoluteDepth
                .Append(CompressionsBetweenVentilations)                  //byte        NA
                .Append(VentilationsBetweenCompressions)                  //byte        NA
                .Append(CompressionsBetweenVentilationsTwoRescuer)        //byte        NA
                .Append(MinimumAcceptedFlowtimePercentageCompressionsOnly)//byte        NA
                .Append(MinimumAcceptedFlowtimePercentageSingleRescuerCpr)//byte        NA
                .Append(MinimumAcceptedFlowtimePercentageTwoRescuerCpr)   //byte        NA
                .Append(VentilationRateMinDuringTwoRescuerCpr)            //byte        NA
                .Append(VentilationRateMaxDuringTwoRescuerCpr)            //byte        NA
                .Append(IsOfficial)                                       //boolean     IsOfficial
                .Append(CompTooDeepSetting)                               //byte        CompTooDeepSetting
                .Append(PreVentUsage)                                     //byte        PreVentUsage
                .Append(NumPreVentsLowerLimit)                            //byte        NA
                .Append(NumPreVentsUpperLimit)                            //byte        NA
                .Append(IsActive)                                         //boolean     NA
                .ToByteArray()
            ;
        }

        /// <summary>
        /// Deserializes starting at index 0. Each extension call reads one value at startIndex and
        /// advances it by ref, so the order of the assignments is the layout. For example, with one
        /// byte per byte field and two per ushort, CompressionDepthMin sits at offset 0,
        /// CompressionRateTarget at 2, CompRelGoodLimit at 3–4 and
        /// CompressionAcceptableReleaseDepth at 5.
        /// </summary>
        public static GuidelineDetails FromByteArray(byte[] byteArray)
        {
            // Shared cursor for every read below. It must start at 0 and is never reset.
            var startIndex = 0;

            var result = new GuidelineDetails();
            result.CompressionDepthMin                              = byteArray.ToByte(ref startIndex);
            result.CompressionDepthMax                              = byteArray.ToByte(ref startIndex);
            result.CompressionRateTarget                            = byteArray.ToByte(ref startIndex);
            // Read only to move the cursor past the CompRelGoodLimit slot. The value is dropped
            // and no property stores it.
            var compRelGoodLimit                                    = byteArray.ToUInt16(ref startIndex);
            result.CompressionAcceptableReleaseDepth                = byteArray.ToByte(ref startIndex);
            result.VentilationsPerMinuteMin                         = byteArray.ToByte(ref startIndex);
            result.VentilationsPerMinuteMax                         = byteArray.ToByte(ref startIndex);
            // Consumes the first NotUsed slot so that CompressionInactivityLevel3Timeout is read
            // from the right offset. The value is discarded.
            var notUsed_1                                           = byteArray.ToUInt16(ref startIndex);
            result.CompressionInactivityLevel3Timeout               = byteArray.ToByte(ref startIndex);
            // Consumes the one-byte NotUsed_2 filler. Dropping this read would shift every later
            // field by one byte.
            var notUsed_2                                           = byteArray.ToByte(ref startIndex);
            result.VentilationRateMaxDuringCpr                      = byteArray.ToByte(ref startIndex);
            result.VentilationRateMaxForVentilationsOnly            = byteArray.ToByte(ref startIndex);
            result.VentilationInactivityTimeout                     = byteArray.ToByte(ref startIndex);
            result.CompressionInactivityLevel2Timeout               = byteArray.ToByte(ref startIndex);
            result.CompressionInactivityLevel1Timeout               = byteArray.ToByte(ref startIndex);
            result.CompressionInactivityLevel0TimeoutCompressionsOnly = byteArray.ToByte(ref startIndex);
            result.CompressionInactivityLevel0TimeoutCpr            = byteArray.ToByte(ref startIndex);
            result.CompressionRateMin                               = byteArray.ToByte(ref startIndex);
            result.CompressionRateMax                               = byteArray.ToByte(ref startIndex);
            result.CompressionDetectDepth                           = byteArray.ToByte(ref startIndex);
            // From here, five 16-bit signed reads match the five short Appends in ToByteArray.
            result.VentilationDetectVolume                          = byteArray.ToInt16(ref startIndex);
            result.VentilationVolumeMin                             = byteArray.ToInt16(ref startIndex);
            result.VentilationVolumeMax                             = byteArray.ToInt16(ref startIndex);
            result.VentilationInflationTimeMin                      = byteArray.ToInt16(ref startIndex);
            result.VentilationInflationTimeMax                      = byteArray.ToInt16(ref startIndex);
            result.VentilationRateMinDuringCpr                      = byteArray.ToByte(ref startIndex);
            result.VentilationRateMinForVentilationsOnly            = byteArray.ToByte(ref startIndex);
            // Decodes an enum from the stream. The three enum reads here use ToEnum so they stay
            // aligned with the enum Appends on the write side.
            result.UsingAbsoluteDepth                               = byteArray.ToEnum<GuidelinesDepthFeedbackSetting>(ref startIndex);
            result.CompressionsBetweenVentilations                  = byteArray.ToByte(ref startIndex);
            result.VentilationsBetweenCompressions                  = byteArray.ToByte(ref startIndex);
            result.CompressionsBetweenVentilationsTwoRescuer        = byteArray.ToByte(ref startIndex);
            result.MinimumAcceptedFlowtimePercentageCompressionsOnly= byteArray.ToByte(ref startIndex);
            result.MinimumAcceptedFlowtimePercentageSingleRescuerCpr= byteArray.ToByte(ref startIndex);
            result.MinimumAcceptedFlowtimePercentageTwoRescuerCpr   = byteArray.ToByte(ref startIndex);
            result.VentilationRateMinDuringTwoRescuerCpr            = byteArray.ToByte(ref startIndex);
            result.VentilationRateMaxDuringTwoRescuerCpr            = byteArray.ToByte(ref startIndex);
            result.IsOfficial                                       = byteArray.ToBoolean(ref startIndex);
            result.CompTooDeepSetting                               = byteArray.ToEnum<GuidelinesCompressionTooDeepSetting>(ref startIndex);
            result.PreVentUsage                                     = byteArray.ToEnum<GuidelinesPreVentUsage>(ref startIndex);
            result.NumPreVentsLowerLimit                            = byteArray.ToByte(ref startIndex);
            result.NumPreVentsUpperLimit                            = byteArray.ToByte(ref startIndex);
            // This is the last field read. Any bytes after it in the array are never touched, so
            // longer input is accepted and the extra bytes are ignored.
            result.IsActive                                         = byteArray.ToBoolean(ref startIndex);

            return result;
        }

        #region Equality members

        /// <summary>
        /// Value equality over the properties. A null argument gives false, and the same reference
        /// short-circuits to true. The comparison covers every property except
        /// VentilationsPerMinuteMin and VentilationsPerMinuteMax, so two instances that differ only
        /// in those two compare equal.
        /// </summary>
        public bool Equals(GuidelineDetails other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return CompressionDepthMin == other.CompressionDepthMin &&
                   CompressionDepthMax == other.CompressionDepthMax &&
                   CompressionRateTarget == other.CompressionRateTarget &&
                   CompressionAcceptableReleaseDepth == other.CompressionAcceptableReleaseDepth &&
                   CompressionInactivityLevel3Timeout == other.CompressionInactivityLevel3Timeout &&
                   VentilationRateMaxDuringCpr == other.VentilationRateMaxDuringCpr &&
                   VentilationRateMaxForVentilationsOnly == other.VentilationRateMaxForVentilationsOnly &&
                   VentilationInactivityTimeout == other.VentilationInactivityTimeout &&
                   CompressionInactivityLevel2Timeout == other.CompressionInactivityLevel2Timeout &&
                   CompressionInactivityLevel1Timeout == other.CompressionInactivityLevel1Timeout &&
                   CompressionInactivityLevel0TimeoutCompressionsOnly == other.CompressionInactivityLevel0TimeoutCompressionsOnly &&
                   CompressionInactivityLevel0TimeoutCpr == other.CompressionInactivityLevel0TimeoutCpr &&
                   CompressionRateMin == other.CompressionRateMin &&
                   CompressionRateMax == other.CompressionRateMax &&
                   CompressionDetectDepth == other.CompressionDetectDepth &&
                   VentilationDetectVolume == other.VentilationDetectVolume &&
                   VentilationVolumeMin == other.VentilationVolumeMin &&
                   VentilationVolumeMax == other.VentilationVolumeMax &&
                   VentilationInflationTimeMin == other.VentilationInflationTimeMin &&
                   VentilationInflationTimeMax == other.VentilationInflationTimeMax &&
                   VentilationRateMinDuringCpr == other.VentilationRateMinDuringCpr &&
                   VentilationRateMinForVentilationsOnly == other.VentilationRateMinForVentilationsOnly &&
                   UsingAbsoluteDepth == other.UsingAbsoluteDepth &&
                   CompressionsBetweenVentilations == other.CompressionsBetweenVentilations &&
                   VentilationsBetweenCompressions == other.VentilationsBetweenCompressions &&
                   CompressionsBetweenVentilationsTwoRescuer == other.CompressionsBetweenVentilationsTwoRescuer &&
                   MinimumAcceptedFlowtimePercentageCompressionsOnly == other.MinimumAcceptedFlowtimePercentageCompressionsOnly &&
                   MinimumAcceptedFlowtimePercentageSingleRescuerCpr == other.MinimumAcceptedFlowtimePercentageSingleRescuerCpr &&
                   MinimumAcceptedFlowtimePercentageTwoRescuerCpr == other.MinimumAcceptedFlowtimePercentageTwoRescuerCpr &&
                   VentilationRateMinDuringTwoRescuerCpr == other.VentilationRateMinDuringTwoRescuerCpr &&
                   VentilationRateMaxDuringTwoRescuerCpr == other.VentilationRateMaxDuringTwoRescuerCpr &&
                   IsOfficial == other.IsOfficial &&
                   CompTooDeepSetting == other.CompTooDeepSetting &&
                   PreVentUsage == other.PreVentUsage &&
                   NumPreVentsLowerLimit == other.NumPreVentsLowerLimit &&
                   NumPreVentsUpperLimit == other.NumPreVentsUpperLimit &&
                   IsActive == other.IsActive;
        }

        /// <summary>
        /// Requires the exact same runtime type, not merely a GuidelineDetails-compatible one,
        /// before delegating to the typed Equals. Instances of different derived types therefore
        /// never compare equal through this path.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((GuidelineDetails) obj);
        }

        /// <summary>
        /// Combines the same properties that Equals compares, and leaves out the same two, so equal
        /// objects get equal hashes. Any property added to or removed from Equals must change here
        /// too, or hash-based collections will misbehave.
        /// </summary>
        public override int GetHashCode()
        {
            // unchecked lets the multiply-by-397 chain wrap around on int overflow instead of
            // throwing in a checked build context.
            unchecked
            {
                // Each step multiplies the running hash by 397 and XORs in the next field. For
                // example, starting from CompressionDepthMin 50 and then CompressionDepthMax 60
                // gives (50*397)^60 = 19850^60.
                var hashCode = CompressionDepthMin.GetHashCode();
                hashCode = (hashCode * 397) ^ CompressionDepthMax.GetHashCode();
                hashCode = (hashCode * 397) ^ CompressionRateTarget.GetHashCode();
                hashCode = (hashCode * 397) ^ CompressionAcceptableReleaseDepth.GetHashCode();
                hashCode = (hashCode * 397) ^ CompressionInactivityLevel3Timeout.GetHashCode();
                hashCode = (hashCode * 397) ^ VentilationRateMaxDuringCpr.GetHashCode();
                hashCode = (hashCode * 397) ^ VentilationRateMaxForVentilationsOnly.GetHashCode();
                hashCode = (hashCode * 397) ^ VentilationInactivityTimeout.GetHashCode();
                hashCode = (hashCode * 397) ^ CompressionInactivityLevel2Timeout.GetHashCode();
                hashCode = (hashCode * 397) ^ CompressionInactivityLevel1Timeout.GetHashCode();
                hashCode = (hashCode * 397) ^ CompressionInactivityLevel0TimeoutCompressionsOnly.GetHashCode();
                hashCode = (hashCode * 397) ^ CompressionInactivityLevel0TimeoutCpr.GetHashCode();
                hashCode = (hashCode * 397) ^ CompressionRateMin.GetHashCode();
                hashCode = (hashCode * 397) ^ CompressionRateMax.GetHashCode();
                hashCode = (hashCode * 397) ^ CompressionDetectDepth.GetHashCode();
                hashCode = (hashCode * 397) ^ VentilationDetectVolume.GetHashCode();
                hashCode = (hashCode * 397) ^ VentilationVolumeMin.GetHashCode();
                hashCode = (hashCode * 397) ^ VentilationVolumeMax.GetHashCode();
                hashCode = (hashCode * 397) ^ VentilationInflationTimeMin.GetHashCode();
                hashCode = (hashCode * 397) ^ VentilationInflationTimeMax.GetHashCode();
                hashCode = (hashCode * 397) ^ VentilationRateMinDuringCpr.GetHashCode();
                hashCode = (hashCode * 397) ^ VentilationRateMinForVentilationsOnly.GetHashCode();
                // Enums are cast to byte and XORed directly instead of calling GetHashCode.
                hashCode = (hashCode * 397) ^ (byte) UsingAbsoluteDepth;
                hashCode = (hashCode * 397) ^ CompressionsBetweenVentilations.GetHashCode();
                hashCode = (hashCode * 397) ^ VentilationsBetweenCompressions.GetHashCode();
                hashCode = (hashCode * 397) ^ CompressionsBetweenVentilationsTwoRescuer.GetHashCode();
                hashCode = (hashCode * 397) ^ MinimumAcceptedFlowtimePercentageCompressionsOnly.GetHashCode();
                hashCode = (hashCode * 397) ^ MinimumAcceptedFlowtimePercentageSingleRescuerCpr.GetHashCode();
                hashCode = (hashCode * 397) ^ MinimumAcceptedFlowtimePercentageTwoRescuerCpr.GetHashCode();
                hashCode = (hashCode * 397) ^ VentilationRateMinDuringTwoRescuerCpr.GetHashCode();
                hashCode = (hashCode * 397) ^ VentilationRateMaxDuringTwoRescuerCpr.GetHashCode();
                hashCode = (hashCode * 397) ^ IsOfficial.GetHashCode();
                hashCode = (hashCode * 397) ^ (byte) CompTooDeepSetting;
                hashCode = (hashCode * 397) ^ (byte) PreVentUsage;
                hashCode = (hashCode * 397) ^ NumPreVentsLowerLimit.GetHashCode();
                hashCode = (hashCode * 397) ^ NumPreVentsUpperLimit.GetHashCode();
                hashCode = (hashCode * 397) ^ IsActive.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// Routes to the static object.Equals, which returns true when both sides are null and
        /// false when only one is. Otherwise it calls the overridden Equals(object), so null
        /// operands never throw here.
        /// </summary>
        public static bool operator ==(GuidelineDetails left, GuidelineDetails right)
        {
            return Equals(left, right);
        }

        /// <summary>
        /// The negation of the == operator, with the same null handling through object.Equals.
        /// </summary>
        public static bool operator !=(GuidelineDetails left, GuidelineDetails right)
        {
            return !Equals(left, right);
        }

        #endregion
    }
}
