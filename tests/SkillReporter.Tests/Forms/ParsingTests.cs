using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using AutoMapper;
using CsvReader = CsvHelper.CsvReader;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Newtonsoft.Json.Linq;
using SkillReporter.Core.Infrastructure.Mapper;
using SkillReporter.Core.Models;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Parsing;
using SkillReporter.Core.Models.Training;
using SkillReporter.Core.Services.Settings;
using SkillReporter.Forms.Services.Parsing.ParsingTypes;
using CsvParser = SkillReporter.Forms.Services.Parsing.ParsingTypes.CsvParser;
using Xunit;
using Zalrevel.Ble.ServiceDefinitions.Session;
using Zalrevel.LifeDesign.XamarinQcpr.Components.Common;

namespace SkillReporter.Tests.Forms
{
    /// <summary>The Forms tests share the MvvmCross container and run alone.</summary>
    [CollectionDefinition("Forms", DisableParallelization = true)]
    public class FormsCollection
    {
    }

    /// <summary>A session exported in each format reads back with its values.</summary>
    [Collection("Forms")]
    public class ParsingTests
    {
        private static readonly DateTime Start = new DateTime(2024, 5, 6, 9, 30, 0);

        internal static TraningSessionDataModel Session()
        {
            var session = new TraningSessionDataModel
            {
                Id = 7,
                Title = "Morning drill",
                Protocol = ResuscitationProtocolType.CPR,
                Guideline = GuidelineType.Erc,
                CreatedAt = Start,
                DeviceInfo = new DeviceInfo { ManikinName = "Little Anne", ManikinType = "LittleAnneQcpr", SerialNumber = "LA-1001" },
                Score = new Scoring { TotalScore = 87, CompressionScore = 91, VentilationScore = 64 },
                EpisodeDuration = new EpisodeDuration(),
                CprData = new CurrentCprDataModel { GeneralCompressionStatistics = new GeneralCompressionStatistics { TotalNumberOfCompressions = 3 }, GeneralVentilationStatistics = new GeneralVentilationStatistics { NumberOfVentilations = 1 } },
                Limits = new LimitsSettingsModel(),
                CompressionData = Enumerable.Range(0, 3).Select(i => new CompressionEventModel { StartTime = 1000 + i * 500, MaxCompressionDepth = 52 + i, CompressionRate = 110 }).ToList(),
                VentilationData = { new VentilationEventModel { StartTime = 3000, PeakVolume = 550, InflationTime = 1000 } },
            };
            var compression = session.SessionStatistic.SummaryStatisticCompression;
            (compression.CompressionMeanDepth, compression.CompressionLimits, compression.CompressionRateLimits) = (53, new Limits { LowerLimit = 50, UpperLimit = 60 }, new Limits { LowerLimit = 100, UpperLimit = 120 });
            session.SessionStatistic.SummaryStatisticChestCompressionFraction.SessionDuration = TimeSpan.FromSeconds(450);
            var ventilation = session.SessionStatistic.SummaryStatisticVentilation;
            (ventilation.VentilationLimits, ventilation.VentilationRateLimits) = (new Limits { LowerLimit = 400, UpperLimit = 700 }, new Limits { LowerLimit = 8, UpperLimit = 12 });
            return session;
        }

        private static TraningSessionParsingModel[] Rows() =>
            new[] { new Mapper(MapperConfigurationProvider.GetConfiguration()).Map<TraningSessionParsingModel>(Session()) };

        [Fact]
        public void Csv_ReadsBackTheSessionRow()
        {
            var stream = new MemoryStream();
            new CsvParser().ParserSession(stream, Rows()).GetAwaiter().GetResult();

            using var reader = new CsvReader(new StreamReader(new MemoryStream(stream.ToArray())), CultureInfo.InvariantCulture);
            var row = reader.GetRecords<TraningSessionParsingModel>().Single();
            Assert.Equal(("Morning drill", "Little Anne", 87f, 91f, 3, 53, 1), (row.Name, row.Manikin, row.TotalScore, row.CompressionScore, row.NumberOfCompressions, row.AverageDepth, row.NumberOfVentilations));
        }

        [Fact]
        public void Xlsx_HasAHeaderAndOneRowOfValues()
        {
            var stream = new MemoryStream();
            new XlsxParser().ParserSession(stream, Rows());

            using var document = SpreadsheetDocument.Open(new MemoryStream(stream.ToArray()), false);
            var sheet = document.WorkbookPart.Workbook.Sheets.Elements<Sheet>().Single();
            var rows = document.WorkbookPart.WorksheetParts.Single().Worksheet.Descendants<Row>().ToList();
            var cells = rows.Select(r => r.Elements<Cell>().ToDictionary(c => c.CellReference.Value.TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9'), c => c.InnerText)).ToList();
            var totalScoreColumn = cells[0].Single(c => c.Value == "Total Score").Key;

            Assert.Equal("Sessions", sheet.Name.Value);
            Assert.Equal(2, rows.Count);
            Assert.Equal("87", cells[1][totalScoreColumn]);
            Assert.Contains("Morning drill", cells[1].Values);
        }

        [Fact]
        public void Xlsx_KeepsAnAmpersandAndLeavesAMissingValueEmpty()
        {
            var row = Rows().Single();
            (row.Name, row.Manikin) = ("Ada & Bo", null);
            var stream = new MemoryStream();
            new XlsxParser().ParserSession(stream, new[] { row });

            using var document = SpreadsheetDocument.Open(new MemoryStream(stream.ToArray()), false);
            var values = document.WorkbookPart.WorksheetParts.Single().Worksheet.Descendants<Row>().Last().Elements<Cell>().Select(c => c.InnerText).ToList();
            Assert.Equal(("", "Ada & Bo"), (values[0], values[1]));
        }

        [Fact]
        public void Xml_ListsTheEventsInTimeOrderBetweenInfoAndScore()
        {
            var stream = new MemoryStream();
            var session = Session();
            (session.SessionStatistic.SummaryStatisticChestCompressionFraction.CompressionFractionPercent, session.Score.FlowFractionScoreReduction) = (82, 5);
            new XmlParser().ParserSession(stream, session);

            var document = new XmlDocument();
            document.Load(new MemoryStream(stream.ToArray()));
            var types = document.DocumentElement.ChildNodes.Cast<XmlElement>().Select(e => e.GetAttribute("type")).ToList();
            Assert.Equal(new[] { "CprSessionInfo", "CprCompEvent", "CprCompEvent", "CprCompEvent", "CprVentEvent", "CprSessionScore" }, types);
            Assert.Equal("82", document.SelectSingleNode("//evt[@type='CprSessionScore']/param[@type='flowTimePercentage']/@value")?.Value);
        }

        [Fact]
        public void Ssj_WritesTheSessionAsJson()
        {
            var stream = new MemoryStream();
            new SSJParser().ParserSession(stream, Session()).GetAwaiter().GetResult();

            // Sign-in sets camel case as Json.NET's default for the process, so names are read in any case.
            var json = JObject.Parse(Encoding.Unicode.GetString(stream.ToArray()).TrimStart('\uFEFF'));
            JToken Get(JToken token, params string[] path) =>
                path.Aggregate(token, (t, name) => ((JObject)t).GetValue(name, StringComparison.OrdinalIgnoreCase));
            Assert.Equal("LA-1001", (string)Get(json, "ManikinInformation", "SerialNumber"));
            Assert.Equal(87, (int)Get(json, "Score", "TotalScore"));
            Assert.Equal(3, Get(json, "Events", "CompressionEvents").Count());
            Assert.Equal(550, (int)Get(Get(json, "Events", "VentilationEvents")[0], "PeakVolume"));
        }

        [Theory]
        [InlineData(false, 3)]
        [InlineData(true, 1)]
        public void Pdf_HasTheSummaryPageAndTwoTimelinePagesForSevenAndAHalfMinutesUnlessSkipped(bool skipTimeline, int pages)
        {
            // The depth converters read the units from the settings.
            Xamarin.Essentials.FileSystem.HostFolder = Directory.CreateTempSubdirectory().FullName;
            MvvmCross.IoC.MvxIoCProvider.Initialize().RegisterSingleton<ISettingService>(new SettingService());
            var stream = new MemoryStream();
            new PdfParser().ParserSession(stream, Session(), null, null, skipTimeline);

            var pdf = Encoding.ASCII.GetString(stream.ToArray());
            Assert.StartsWith("%PDF", pdf);
            Assert.Equal(pages, System.Text.RegularExpressions.Regex.Matches(pdf, @"/Type\s*/Page\b").Count);
        }

        [Fact]
        public void Pdf_ExportsASessionWithoutCprStatisticsOrRateLimits()
        {
            Xamarin.Essentials.FileSystem.HostFolder = Directory.CreateTempSubdirectory().FullName;
            MvvmCross.IoC.MvxIoCProvider.Initialize().RegisterSingleton<ISettingService>(new SettingService());
            var session = Session();
            session.CprData = null;
            session.SessionStatistic.SummaryStatisticCompression.CompressionRateLimits = null;
            var stream = new MemoryStream();
            new PdfParser().ParserSession(stream, session, null, null, true);

            Assert.StartsWith("%PDF", Encoding.ASCII.GetString(stream.ToArray()));
        }
    }
}
