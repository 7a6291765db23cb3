/*
 * Queries over a recorded training session: whether it holds any results for its protocol, and the
 * earliest event time drawn on its compression or ventilation charts.
 */
using System;
using System.Linq;
using SkillReporter.Core.Models.Charts;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Training;

namespace SkillReporter.Core.Infrastructure.Extensions
{
    public static class TrainingSessionDataModelExtensions
    {
        public static bool HasResults(this TraningSessionDataModel session)
        {
            var hasResults = session != null;
            if (hasResults)
            {
                // Only data the protocol produces counts: compression-only sessions need
                // compressions, ventilation-only sessions need ventilations, CPR and HPCPR accept
                // either; any other protocol gives false, as does a null session.
                hasResults = session.Protocol switch
                {
                    ResuscitationProtocolType.Compressions => session.CompressionData.Count > 0,
                    ResuscitationProtocolType.Ventilations => session.VentilationData.Count > 0,
                    ResuscitationProtocolType.CPR or ResuscitationProtocolType.HPCPR => session.CompressionData.Count > 0 || session.VentilationData.Count > 0,
                    _ => false
                };
            }

            return hasResults;
        }

        public static DateTime GetFirstEventStartTimeOnChart(this TraningSessionDataModel session)
        {
            var cStartTime = default(DateTime);
            var vStartTime = default(DateTime);
            CompressionPointModel c = null;
            VentilationPointModel v = null;

            if (session.CompressionsChartDataToDraw != null)
            {
                // Only the first value of the first path flagged as a compression is used.
                c = session.CompressionsChartDataToDraw.Paths.FirstOrDefault(p => ((CompressionPathModel)p).IsCompression)?.Values.FirstOrDefault() as CompressionPointModel;
            }

            if (session.VentilationsChartData != null)
            {
                v = session.VentilationsChartData.Points.FirstOrDefault() as VentilationPointModel;
            }

            if (c != null)
            {
                cStartTime = c.Position;
            }

            if (v != null)
            {
                vStartTime = v.Position;
            }

            // default(DateTime) marks a missing point, so when both exist the earlier wins;
            // otherwise the one present is returned, and with neither the result is
            // default(DateTime).
            if (cStartTime != default && vStartTime != default)
            {
                return cStartTime < vStartTime ? cStartTime : vStartTime;
            }

            return cStartTime == default ? vStartTime : cStartTime;
        }
    }
}
