/*
 * Describes a sampled wave stream whose header fields come from fixed parameter offsets, with a
 * four-byte resolution multiplier read at offset 2. Resolution and Unit both switch on WaveType:
 * one scales the raw multiplier, and the other names the unit of the scaled value. The two
 * switches therefore have to stay in step case for case. Nothing is cached, so each property
 * decodes the parameters again on every read, and ToString calls several of them.
 */
using System;
using Zalrevel.Helpers;
using Zalrevel.Usb.Constants.Enums;
using Zalrevel.Usb.Messages.CommunicationObjects.Enums;

namespace Zalrevel.Usb.Messages.Replies
{
    public sealed class RplWaveInfo : ReplyMessage
    {
        // Type of wave
        public WaveType WaveType => Parameters.ToEnum<WaveType>(0);

        // Sampling period, in ms
        public byte SamplingPeriodInMilliseconds => Parameters.ToByte(1);

        // multiplier to convert the sampled value
        public int ResolutionMultiplier => Parameters.ToInt32(2);//different sensors have different units

        // sending time delta between sampled value
        public ushort SampleDelay => Parameters.ToUInt16(6);

        // sample time jitter, in ms
        public byte SampleWorstCaseJitter => Parameters.ToByte(8);

        /// <summary>
        /// Gives the scale from one raw sample count to Unit: ResolutionMultiplier times a per-type
        /// factor of 10, 1 or 0.01. For example, multiplier 5 gives 50 on ShearForceTopWave and
        /// 0.05 on RelativeDepthWave.
        /// </summary>
        public double Resolution
        {
            get
            {
                switch (WaveType)
                {
                    // The three shear force waves share factor 10 here and Gram in Unit.
                    case WaveType.ShearForceTopWave:
                        return ResolutionMultiplier * 10;
                    case WaveType.ShearForceRightWave:
                        return ResolutionMultiplier * 10;
                    case WaveType.ShearForceLeftWave:
                        return ResolutionMultiplier * 10;
                    case WaveType.AirwayObstructWave:
                        // Factor 1.0 matches the default branch, so AirwayObstructWave and
                        // VentWave scale exactly like unlisted types.
                        return ResolutionMultiplier * 1.000 ;
                    case WaveType.UtilWave:
                        return ResolutionMultiplier * 0.01 ;
                    case WaveType.RelativeDepthWave:
                        return ResolutionMultiplier * 0.01  ;
                    case WaveType.AbsoluteDepthWave:
                        return ResolutionMultiplier * 0.01 ;
                    case WaveType.VentWave:
                        return ResolutionMultiplier * 1.000 ;
                    // Any WaveType not named above lands here with factor 1; a new type that
                    // should scale differently needs a case both here and in Unit.
                    default:
                        return ResolutionMultiplier * 1.0;
                }
            }
        }

        // converted value
        public WaveSamplingUnit Unit
        {
            get
            {
                switch (WaveType)
                {
                    case WaveType.ShearForceTopWave:
                        return WaveSamplingUnit.Gram;
                    case WaveType.ShearForceRightWave:
                        return WaveSamplingUnit.Gram;
                    case WaveType.ShearForceLeftWave:
                        return WaveSamplingUnit.Gram;
                    case WaveType.AirwayObstructWave:
                        return WaveSamplingUnit.Pascal;
                    case WaveType.UtilWave:
                        return WaveSamplingUnit.MilliMeter;
                    case WaveType.RelativeDepthWave:
                        return WaveSamplingUnit.MilliMeter;
                    case WaveType.AbsoluteDepthWave:
                        return WaveSamplingUnit.MilliMeter;
                    case WaveType.VentWave:
                        return WaveSamplingUnit.MilliLitre;
                    // Unlisted wave types report Gram, which pairs with factor 1 from the default
                    // branch of Resolution.
                    default:
                        return WaveSamplingUnit.Gram;
                }
            }
        }


        #region Overrides of Object

        public override string ToString()
        {
            // Resolution is evaluated here and again in the return line, so the resulting text
            // shows the scale twice.
            string s = $"{base.ToString()} | {WaveType} | " +
            $"Sampling={SamplingPeriodInMilliseconds}ms | " +
            $"SampleDelay={SampleDelay}ms | " +
            $"SampleWorstCaseJitter={SampleWorstCaseJitter}ms | " +
            $"{Resolution}";
            // Ends with what one raw count equals, for example 1 = 0.05 MilliMeter for a depth
            // wave with multiplier 5.
            return $"{s} | 1 = {Resolution} {Unit}";
        }
        #endregion
    }
}
