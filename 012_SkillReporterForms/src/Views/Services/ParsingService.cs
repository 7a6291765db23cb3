/*
 * Exports training sessions to CSV, XLSX, PDF, XML or SSJ files. Each export asks the file service
 * for a file of the matching type, writes into that file's stream with a parser for the format,
 * disposes the file and returns its path. When the file service returns null, or any step throws,
 * the method returns an empty string, and exceptions are sent to the crash analytics service. The
 * five parsers are created once per instance and reused by every call. CSV and XLSX take any
 * number of sessions, while PDF, XML and SSJ take exactly one.
 */
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Models.Parsing;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.Files;
using SkillReporter.Core.Services.Parsing;
using SkillReporter.Core.Services.Runtime;
using SkillReporter.Core.Services.Sessions;
using SkillReporter.Core.Services.Settings;
using SkillReporter.Forms.Services.Parsing.ParsingTypes;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Training;

namespace SkillReporter.Forms.Views.Services
{
    public class ParsingService: IParsingService
    {
        private readonly IMapper mapper;
        private readonly IFileService fileService;
        private readonly ICrashAnalyticsService analyticsService;
        private readonly ISessionsService sessionsService;
        private readonly ISettingService settingService;
        private readonly IRuntimeValuesService runtimeValuesService;

        /// <summary>
        /// Each parser is constructed here rather than injected, so every ParsingService has its
        /// own set for its lifetime.
        /// </summary>
        private readonly CsvParser csvParser;
        private readonly XlsxParser xlsxParser;
        private readonly PdfParser pdfParser;
        private readonly XmlParser xmlParser;
        private readonly SSJParser ssjParser;

        public ParsingService(IMapper mapper, 
            IFileService fileService, 
            ICrashAnalyticsService analyticsService, 
            ISessionsService sessionsService, 
            ISettingService settingService, 
            IRuntimeValuesService runtimeValuesService)
        {
            this.mapper = mapper;
            this.fileService = fileService;
            this.analyticsService = analyticsService;
            this.sessionsService = sessionsService;
            this.settingService = settingService;
            this.runtimeValuesService = runtimeValuesService;

            csvParser = new CsvParser();
            xlsxParser = new XlsxParser();
            pdfParser = new PdfParser();
            xmlParser = new XmlParser();
            ssjParser = new SSJParser();
        }

        /// <summary>
        /// Because of params, callers can pass one session, several, or none, and all of them go
        /// into a single CSV file.
        /// </summary>
        public async Task<string> ToCsvAsync(params TraningSessionDataModel[] dataModels)
        {
            try
            {
                // The file is obtained before any mapping happens, so a failure to get it skips
                // the parser entirely.
                var file = await fileService.SaveFileAsync(FileType.Csv, dataModels);

                if (file == null)
                {
                    return string.Empty;
                }

                try
                {
                    // Select is lazy, so each model is mapped only when the parser enumerates the
                    // sequence. A mapping exception therefore surfaces inside the parser call and
                    // is caught by the outer catch.
                    var sessions =
                        dataModels.Select(model => mapper.Map<TraningSessionParsingModel>(model));

                    // Awaiting here keeps the finally block from disposing the file while the CSV
                    // write is still running.
                    await csvParser.ParserSession(file.Stream, sessions);
                    return file.Path;
                }
                finally
                {
                    // Disposal runs on success and on failure. On success the path has already
                    // been read, so the caller gets it after the file is disposed.
                    file.Dispose();
                }
            }
            catch (System.Exception e)
            {
                analyticsService.TrackError(e);
                return string.Empty;
            }
        }

        public async Task<string> ToXlsxAsync(params TraningSessionDataModel[] dataModels)
        {
            try
            {
                var file = await fileService.SaveFileAsync(FileType.Xlsx, dataModels);

                if (file == null)
                {
                    return string.Empty;
                }

                try
                {
                    var sessions =
                        dataModels.Select(model => mapper.Map<TraningSessionParsingModel>(model));

                    // Unlike the CSV writer, the XLSX parser is called synchronously, so the whole
                    // write finishes before disposal.
                    xlsxParser.ParserSession(file.Stream, sessions);
                    return file.Path;
                }
                finally
                {
                    file.Dispose();
                }
            }
            catch (System.Exception e)
            {
                analyticsService.TrackError(e);
                return string.Empty;
            }
        }

        public async Task<string> ToPdfAsync(TraningSessionDataModel session)
        {
            try
            {
                var file = await fileService.SaveFileAsync(FileType.Pdf, session);

                if (file == null)
                {
                    return string.Empty;
                }

                try
                {
                    // The first two tips become separate parser arguments. If tips is null, or has
                    // fewer than two items, the missing ones are passed as default. For example, a
                    // single tip gives the tip and then a default value.
                    var tips = sessionsService.GetTipForImprovement(session);

                    // The flag is true when the user is a learner or a free user. The explicit ==
                    // true means IsFreeUser counts only when it is exactly true.
                    var setting = settingService.IsLearnerUser || settingService.IsFreeUser == true;


                    pdfParser.ParserSession(file.Stream, session, tips?.ElementAtOrDefault(0),
                           tips?.ElementAtOrDefault(1), setting);

                    return file.Path;
                }
                finally
                {
                    file.Dispose();
                }
            }
            catch (System.Exception e)
            {
                analyticsService.TrackError(e);
                return string.Empty;
            }
        }

        public async Task<string> ToXmlAsync(TraningSessionDataModel session)
        {
            try
            {
                var file = await fileService.SaveFileAsync(FileType.Xml, session);

                if (file == null)
                {
                    return string.Empty;
                }

                try
                {
                    xmlParser.ParserSession(file.Stream, session);

                    return file.Path;
                }
                finally
                {
                    file.Dispose();
                }
            }
            catch (System.Exception e)
            {
                analyticsService.TrackError(e);
                return string.Empty;
            }
        }

        public async Task<string> ToSsjAsync(TraningSessionDataModel session)
        {
            try
            {
                var file = await fileService.SaveFileAsync(FileType.Ssj, session);

                if (file == null)
                {
                    return string.Empty;
                }

                try
                {
                    // This is awaited for the same reason as the CSV write: the stream must stay
                    // open until the SSJ parser finishes.
                    await ssjParser.ParserSession(file.Stream, session);

                    return file.Path;
                }
                finally
                {
                    file.Dispose();
                }
            }
            catch (System.Exception e)
            {
                analyticsService.TrackError(e);
                return string.Empty;
            }
        }
    }
}
