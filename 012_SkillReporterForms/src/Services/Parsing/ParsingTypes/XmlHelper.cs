/*
 * Extension methods that build the XML event list for one training session. Every item is an evt
 * element with type and msecs attributes and a series of param children, each with a type, a value
 * and optional units. AppendEvent picks the compression, ventilation or inactivity writer from the
 * event's runtime type, while AppendSessionInfo and AppendSessionScore write the opening and
 * closing summary elements from the session model. All writers go through AddParameter, and many
 * parameters are fixed literals rather than session values.
 */
using Zalrevel.TeamReporter.SummaryVideoLabelCreator.QcprModels;
using SkillReporter.Core.Models.Training;
using System;
using System.Xml;

namespace SkillReporter.Forms.Services.Parsing.ParsingTypes
{
    public static class XmlHelper
    {
        /// <summary>
        /// Units strings passed to AddParameter for the units attribute of param elements.
        /// </summary>
        private const string UnitsMM = "mm";
        private const string UnitsMs = "ms";
        private const string UnitsMl = "ml";
        private const string UnitsVpm = "vpm";  // vents per minute
        private const string UnitsSec = "sec";
        private const string UnitsJ = "J";
        private const string UnitsPercent = "percent";

        /// <summary>
        /// Creates an evt element, fills it according to the event's type and appends it under
        /// node. The checks run in order and the first match wins. An event that is none of the
        /// three types is still appended, as an evt with no attributes or parameters.
        /// </summary>
        public static void AppendEvent(this XmlElement node, XmlDocument xmlDocument, BaseEventModel eventValue)
        {
            var xmlNode = xmlDocument.CreateElement("evt");

            if (eventValue is CompressionEventModel)
            {
                AppendCompressionEventNode(xmlNode, xmlDocument, eventValue as CompressionEventModel);
            }
            else if (eventValue is VentilationEventModel)
            {
                AppendVentilationEventNode(xmlNode, xmlDocument, eventValue as VentilationEventModel);
            }
            else if (eventValue is InactivityModel)
            {
                AppendInactivityEventNode(xmlNode, xmlDocument, eventValue as InactivityModel);
            }

            node.AppendChild(xmlNode);
        }

        /// <summary>
        /// Fills an existing element rather than creating one. Times are offsets added to
        /// StartTime: with StartTime 1200, TimeToStop 400 and TimeToPeak 150, endTime is 1600 and
        /// compPeakTime is 1350. MaxCompressionDepth is written as both compDepth and
        /// compAbsolutePeakDepth, and several parameters are fixed at 0.
        /// </summary>
        public static void AppendCompressionEventNode(this XmlElement xmlElement, XmlDocument xmlDocument, ICompressionEvent eventValue)
        {
            xmlElement.SetAttribute("type", "CprCompEvent");
            xmlElement.SetAttribute("msecs", eventValue.StartTime.ToString());
            AddParameter(xmlDocument, xmlElement, "endTime", (eventValue.StartTime + eventValue.TimeToStop).ToString());
            AddParameter(xmlDocument, xmlElement, "compDepth", eventValue.MaxCompressionDepth.ToString(), UnitsMM);
            AddParameter(xmlDocument, xmlElement, "compPeakTime", (eventValue.StartTime + eventValue.TimeToPeak).ToString(), UnitsMs);
            AddParameter(xmlDocument, xmlElement, "compInstantaneousPeriod", "0", UnitsMs);
            AddParameter(xmlDocument, xmlElement, "compAbsolutePeakDepth", eventValue.MaxCompressionDepth.ToString(), UnitsMM);
            AddParameter(xmlDocument, xmlElement, "compLeaningDepth", "0", UnitsMM);
            AddParameter(xmlDocument, xmlElement, "compReleaseDepth", eventValue.ReleaseDepth.ToString(), UnitsMM);
            AddParameter(xmlDocument, xmlElement, "compHandposXiphoid", "0");
            AddParameter(xmlDocument, xmlElement, "compHandposError", eventValue.HandPosition.ToString());
            // The boolean is written as 1 or 0 rather than as True or False.
            AddParameter(xmlDocument, xmlElement, "compIncompleteRelease", eventValue.IncompleteRelease ? "1" : "0");
            AddParameter(xmlDocument, xmlElement, "compMeanRate", eventValue.CompressionRate.ToString());
        }

        /// <summary>
        /// endTime and ventPeakTime are the same sum, StartTime plus InflationTime, so a vent
        /// starting at 5000 with inflation 900 gets 5900 for both.
        /// </summary>
        public static void AppendVentilationEventNode(this XmlElement xmlElement, XmlDocument xmlDocument, IVentilationEvent eventValue)
        {
            xmlElement.SetAttribute("type", "CprVentEvent");
            xmlElement.SetAttribute("msecs", eventValue.StartTime.ToString());
            AddParameter(xmlDocument, xmlElement, "endTime", (eventValue.StartTime + eventValue.InflationTime).ToString());
            AddParameter(xmlDocument, xmlElement, "ventVolume", eventValue.PeakVolume.ToString(), UnitsMl);
            AddParameter(xmlDocument, xmlElement, "ventRate", eventValue.VentilationRate.ToString(), UnitsVpm);
            AddParameter(xmlDocument, xmlElement, "ventInstantaneousPeriod", "0", UnitsMs);
            AddParameter(xmlDocument, xmlElement, "ventPeakTime", (eventValue.StartTime + eventValue.InflationTime).ToString(), UnitsMs);
            AddParameter(xmlDocument, xmlElement, "ventDuringCompression", "0");
        }

        /// <summary>
        /// Writes only the start time and the duration; the duration is labelled in seconds, while
        /// msecs holds StartTime unchanged.
        /// </summary>
        public static void AppendInactivityEventNode(this XmlElement xmlElement, XmlDocument xmlDocument, ICompressionInactivity eventValue)
        {
            xmlElement.SetAttribute("type", "CprInactivityCPR");
            xmlElement.SetAttribute("msecs", eventValue.StartTime.ToString());
            AddParameter(xmlDocument, xmlElement, "compInactivity", eventValue.InactivityDuration.ToString(), UnitsSec);
        }

        /// <summary>
        /// Energy is always written as 0 J; only the start time comes from the event.
        /// </summary>
        public static void AppendShockEventNode(this XmlElement xmlElement, XmlDocument xmlDocument, IShockDeliveredEvent eventValue)
        {
            xmlElement.SetAttribute("type", "ShockDelivered");
            xmlElement.SetAttribute("msecs", eventValue.StartTime.ToString());
            AddParameter(xmlDocument, xmlElement, "shockEnergy", "0", UnitsJ);
        }

        /// <summary>
        /// Opening summary element, always at msecs 0. The protocol, manikin, stiffness and
        /// simulation codes are constants and are not read from the session.
        /// </summary>
        public static void AppendSessionInfo(this XmlElement node, XmlDocument xmlDocument, TraningSessionDataModel session)
        {
            var xmlNode = xmlDocument.CreateElement("evt");
            xmlNode.SetAttribute("type", "CprSessionInfo");
            xmlNode.SetAttribute("msecs", "0");
            AddParameter(xmlDocument, xmlNode, "cprProtocol", "5");
            AddParameter(xmlDocument, xmlNode, "manikinType", "39");
            AddParameter(xmlDocument, xmlNode, "manikinStiffness", "2");
            AddParameter(xmlDocument, xmlNode, "cprCardId", string.Empty);
            AddParameter(xmlDocument, xmlNode, "simulationType", "6");
            // Math.Round rounds halves to even, so a VisualDuration of 90.5 s is written as 90 and
            // 91.5 s as 92.
            AddParameter(xmlDocument, xmlNode, "totalTime", Math.Round(session.VisualDuration.TotalSeconds).ToString(), UnitsSec);
            AddParameter(xmlDocument, xmlNode, "manikinName", session.DeviceInfo.ManikinName);
            AddParameter(xmlDocument, xmlNode, "students", "0");
            AddParameter(xmlDocument, xmlNode, "manikinRfidVersion", "0");
            AddParameter(xmlDocument, xmlNode, "manikinSkillGuideVersion", "0");
            // The counts come from the list sizes, so they match the number of compression and
            // ventilation evt elements that XmlParser writes for the same session.
            AddParameter(xmlDocument, xmlNode, "manikinCompressionCount", session.CompressionData.Count.ToString());
            AddParameter(xmlDocument, xmlNode, "manikinVentilationCount", session.VentilationData.Count.ToString());
            // The K specifier appends the offset or Z depending on the DateTime kind, and nothing
            // for an unspecified kind.
            AddParameter(xmlDocument, xmlNode, "startTime", session.CreatedAt.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ssK"));
            AddParameter(xmlDocument, xmlNode, "waveDelay", "0", UnitsMs);
            // The end time adds Duration, not VisualDuration, to CreatedAt, so its span can differ
            // from totalTime above.
            AddParameter(xmlDocument, xmlNode, "endTime", session.CreatedAt.AddMilliseconds(session.Duration.TotalMilliseconds).ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ssK"));

            node.AppendChild(xmlNode);
        }

        /// <summary>
        /// Closing summary element stamped at the session's full Duration in milliseconds, for
        /// example 120000 for a two-minute session.
        /// </summary>
        public static void AppendSessionScore(this XmlElement node, XmlDocument xmlDocument, TraningSessionDataModel session)
        {
            var xmlNode = xmlDocument.CreateElement("evt");
            var score = session.Score;
            xmlNode.SetAttribute("type", "CprSessionScore");
            xmlNode.SetAttribute("msecs", session.Duration.TotalMilliseconds.ToString());
            AddParameter(xmlDocument, xmlNode, "overallScore", score.TotalScore.ToString(), UnitsPercent);
            // The category thresholds and advice codes are fixed values, not taken from the score.
            AddParameter(xmlDocument, xmlNode, "categoryThresholdBasic", "50", UnitsPercent);
            AddParameter(xmlDocument, xmlNode, "categoryThresholdAdvanced", "75", UnitsPercent);
            AddParameter(xmlDocument, xmlNode, "primaryAdvice", "4");
            AddParameter(xmlDocument, xmlNode, "secondaryAdvice", "0");
            AddParameter(xmlDocument, xmlNode, "flowTimePercentage", session.SessionStatistic.SummaryStatisticChestCompressionFraction.CompressionFractionPercent.ToString(), UnitsPercent);
            AddParameter(xmlDocument, xmlNode, "compOverallScore", score.CompressionScore.ToString(), UnitsPercent);
            AddParameter(xmlDocument, xmlNode, "ventOverallScore", score.VentilationScore.ToString(), UnitsPercent);
            // The four inflation-time and vents-per-minute reductions appear only when
            // AdditionalScoring is set; otherwise they are left out entirely rather than written
            // as 0.
            if (session.AdditionalScoring != null)
            {
                AddParameter(xmlDocument, xmlNode, "inflationTimeSlowScoreReduction", session.AdditionalScoring.InflationTimeSlowScoreReduction.ToString(), UnitsPercent);
                AddParameter(xmlDocument, xmlNode, "inflationTimeFastScoreReduction", session.AdditionalScoring.InflationTimeFastScoreReduction.ToString(), UnitsPercent);
                AddParameter(xmlDocument, xmlNode, "ventsPerMinuteSlowScoreReduction", session.AdditionalScoring.VentsPerMinuteSlowScoreReduction.ToString(), UnitsPercent);
                AddParameter(xmlDocument, xmlNode, "ventsPerMinuteFastScoreReduction", session.AdditionalScoring.VentsPerMinuteFastScoreReduction.ToString(), UnitsPercent);
            }
            AddParameter(xmlDocument, xmlNode, "compFlowtimeScoreReduction", score.FlowFractionScoreReduction.ToString(), UnitsPercent);
            AddParameter(xmlDocument, xmlNode, "compReleaseScoreReduction", score.CompReleaseReductionScore.ToString(), UnitsPercent);
            AddParameter(xmlDocument, xmlNode, "compDepthScoreReduction", score.CompDepthScoreReduction.ToString(), UnitsPercent);
            AddParameter(xmlDocument, xmlNode, "compDeepDepthScoreReduction", score.CompDeepDepthScoreReduction.ToString(), UnitsPercent);
            AddParameter(xmlDocument, xmlNode, "compRateLowScoreReduction", score.CompRateLowScoreReduction.ToString(), UnitsPercent);
            AddParameter(xmlDocument, xmlNode, "compRateHighScoreReduction", score.CompRateHighScoreReduction.ToString(), UnitsPercent);
            AddParameter(xmlDocument, xmlNode, "compHandposScoreReduction", score.CompHandPosScoreReduction.ToString(), UnitsPercent);
            AddParameter(xmlDocument, xmlNode, "compCyclesScoreReduction", score.CompCyclesScoreReduction.ToString(), UnitsPercent);
            AddParameter(xmlDocument, xmlNode, "ventShallowScoreReduction", score.VentShallowScoreReduction.ToString(), UnitsPercent);
            AddParameter(xmlDocument, xmlNode, "ventExcessiveScoreReduction", score.VentExcessiveScoreReduction.ToString(), UnitsPercent);
            AddParameter(xmlDocument, xmlNode, "ventRateLowScoreReduction", score.VentRateLowScoreReduction.ToString(), UnitsPercent);
            AddParameter(xmlDocument, xmlNode, "ventRateHighScoreReduction", score.VentRateHighScoreReduction.ToString(), UnitsPercent);
            AddParameter(xmlDocument, xmlNode, "ventCyclesScoreReduction", score.VentCyclesScoreReduction.ToString(), UnitsPercent);
            AddParameter(xmlDocument, xmlNode, "preVentsTooFewScoreReduction", score.PreVentsTooFewScoreReduction.ToString(), UnitsPercent);
            AddParameter(xmlDocument, xmlNode, "preVentsTooManyScoreReduction", score.PreVentsTooManyScoreReduction.ToString(), UnitsPercent);
            AddParameter(xmlDocument, xmlNode, "isScoringModeAED", "0");

            node.AppendChild(xmlNode);
        }

        /// <summary>
        /// Appends one param child to any node, using xmlDocument only as the element factory. A
        /// null or empty units string leaves the units attribute off, so unitless parameters carry
        /// just type and value.
        /// </summary>
        public static void AddParameter(XmlDocument xmlDocument, XmlNode xmlNode, string paramType, string value, string units = null)
        {
            var parameterNode = xmlDocument.CreateElement("param");
            parameterNode.SetAttribute("type", paramType);
            parameterNode.SetAttribute("value", value);

            if (!string.IsNullOrEmpty(units)) parameterNode.SetAttribute("units", units);

            xmlNode.AppendChild(parameterNode);
        }
    }
}
