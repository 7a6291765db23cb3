using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Navigation;
using SkillReporter.Core.Models;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Training;
using SkillReporter.Core.Presentation.Navigation.Parameters;
using SkillReporter.Core.Presentation.ViewModels;
using SkillReporter.Core.Presentation.ViewModels.SessionHistory;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.ApplicationServices.PhoneAction;
using SkillReporter.Core.Services.Database;
using SkillReporter.Core.Services.Dialogs;
using SkillReporter.Core.Services.EnvironmentConfiguration;
using SkillReporter.Core.Services.Files;
using SkillReporter.Core.Services.Parsing;
using SkillReporter.Core.Services.Runtime;
using SkillReporter.Core.Services.Sessions;
using SkillReporter.Core.Services.Settings;
using SkillReporter.Tests.Core;
using Xunit;
using Zalrevel.Ble.ServiceDefinitions.Session;
using Zalrevel.LifeDesign.XamarinQcpr.Components.Common;
using Resources = SkillReporter.Core.Presentation.Localization.Resources;

namespace SkillReporter.Tests.Results
{
    /// <summary>The result history's sorting and compare rule, and the Pro gates of the history and a result's details.</summary>
    [Collection(AppCollection.Name)]
    public class ResultsRulesTests
    {
        // Each key orders the three sessions differently (ascending: Name ABC, Date CAB, Duration BAC, Score ACB, Protocol BCA, manikin CBA).
        private static readonly TraningSessionDataModel[] Sessions =
        {
            Session("Alpha", 2, 120, 70, ResuscitationProtocolType.Compressions, "Resusci Anne"),
            Session("Bravo", 3, 60, 90, ResuscitationProtocolType.HPCPR, "Little Baby"),
            Session("Charlie", 1, 180, 80, ResuscitationProtocolType.CPR, "Little Anne"),
        };

        [Theory]
        [InlineData(SortedBy.Name, "Alpha Bravo Charlie")]
        [InlineData(SortedBy.Date, "Charlie Alpha Bravo")]
        [InlineData(SortedBy.Duration, "Bravo Alpha Charlie")]
        [InlineData(SortedBy.Score, "Alpha Charlie Bravo")]
        [InlineData(SortedBy.Protocol, "Bravo Charlie Alpha")]
        [InlineData(SortedBy.ManikinType, "Charlie Bravo Alpha")]
        public async Task AKeySortsTheHistoryInTheCurrentDirectionAndTappingItAgainReversesIt(SortedBy key, string ascending)
        {
            var history = await History(Fake<IDialogService>.Create());
            // For example, "Charlie Alpha Bravo" becomes "Bravo Alpha Charlie".
            var descending = string.Join(" ", ascending.Split(' ').Reverse());
            // Newest first: Bravo (day 3), Alpha (day 2), Charlie (day 1).
            Assert.Equal("Bravo Alpha Charlie", Titles(history));

            // The history opens newest first (date, descending): another key keeps the direction, the same key reverses it.
            history.SetSortCommand.Execute(key);
            // Date is already the key, so its first tap reverses the direction. Any other key
            // keeps the descending direction.
            Assert.Equal(key == SortedBy.Date ? ascending : descending, Titles(history));
            history.SetSortCommand.Execute(key);
            Assert.Equal(key == SortedBy.Date ? descending : ascending, Titles(history));
        }

        [Fact]
        public async Task CompareOpensForExactlyTwoSelectedSessionsElseTheDialogExplainsIt()
        {
            // The registered navigation service is a fake, so Of gives its recorded calls.
            var dialog = Fake<IDialogService>.Create();
            var navigation = Fake<IMvxNavigationService>.Of(Mvx.IoCProvider.Resolve<IMvxNavigationService>());
            var history = await History(dialog);
            // With one session selected, compare must show the dialog and must not navigate.
            history.ItemSource[0].ToggleSelectedItemCommand.Execute();

            await history.ShowCompareCommand.ExecuteAsync();
            Assert.Equal(nameof(IDialogService.ShowComfirmAsync), Fake<IDialogService>.Of(dialog).Calls.Single().Name);

            history.ItemSource[2].ToggleSelectedItemCommand.Execute();
            // Only navigations after this point count toward the compare call.
            var before = navigation.Calls.Count;
            await history.ShowCompareCommand.ExecuteAsync();
            var parameter = Assert.IsType<CompareParameter>(navigation.Arguments.Skip(before).Single()[0]);
            // The two sessions are passed in list order: item 0 is Bravo and item 2 is Charlie.
            Assert.Equal(new[] { "Bravo", "Charlie" }, new[] { parameter.FirstSession.Title, parameter.SecondSession.Title });
            // The dialog from the first attempt is still the only call, so the second attempt
            // shows none.
            Assert.Single(Fake<IDialogService>.Of(dialog).Calls);
        }

        /// <summary>Deleting asks first, then removes the selected sessions from the database and for good from the list.</summary>
        [Fact]
        public async Task DeletedSessionsLeaveTheDatabaseAndStayOutOfTheListWhenItIsSortedAgain()
        {
            var database = Fake<IDatabaseService>.Create();
            // The delete confirmation is answered yes.
            var history = await History(DispatchProxy.Create<IDialogService, Agreeing>(), database);
            // This selects every session. The tap on item 1 then drops Alpha, so Bravo (Id 3) and
            // Charlie (Id 1) are deleted.
            history.ToggleSelectionItemsCommand.Execute();
            history.ItemSource[1].ToggleSelectedItemCommand.Execute();

            await history.DeleteResultsCommand.ExecuteAsync();
            // Sorting rebuilds the list, so a deleted session that came back would show here.
            history.SetSortCommand.Execute(SortedBy.Name);

            Assert.Equal("Alpha", Titles(history));
            var calls = Fake<IDatabaseService>.Of(database);
            var delete = calls.Calls.FindIndex(m => m.Name == nameof(IDatabaseService.DeleteAsync));
            // The Ids are passed in list order, Bravo's 3 before Charlie's 1.
            Assert.Equal(new[] { 3, 1 }, calls.Arguments[delete][0] as IEnumerable<int>);
        }

        /// <summary>A table export (CSV here) takes the selected sessions, or every one shown, in the list's order.</summary>
        [Theory]
        [InlineData(false, "Bravo Alpha Charlie")]
        [InlineData(true, "Charlie")]
        public async Task TheTableExportTakesTheSelectedSessionsElseAllInTheShownOrder(bool selectOne, string exported)
        {
            var parsing = Fake<IParsingService>.Create();
            var history = await History(Fake<IDialogService>.Create(), parsing: parsing);
            if (selectOne)
            {
                // Select all, then drop Bravo and Alpha, so only Charlie stays selected.
                history.ToggleSelectionItemsCommand.Execute();
                history.ItemSource[0].ToggleSelectedItemCommand.Execute();
                history.ItemSource[1].ToggleSelectedItemCommand.Execute();
            }

            // Choosing an export type starts the export at once; no command is executed.
            history.SelectedExportType = history.ExportTypesItemSource.Single(i => (FileType)i.EnumValue == FileType.Csv);

            var call = Fake<IParsingService>.Of(parsing);
            Assert.Equal(nameof(IParsingService.ToCsvAsync), call.Calls.Single().Name);
            // With nothing selected, the export keeps the shown order, newest first.
            Assert.Equal(exported, string.Join(" ", ((TraningSessionDataModel[])call.Arguments.Single()[0]).Select(s => s.Title)));
        }

        /// <summary>
        /// History export and compare, and a result's CSV export, are for a signed-in non-learner paid user only (the
        /// edition, FreeWithLogin, unlocks none); a result's PDF export is for everyone.
        /// </summary>
        [Theory]
        [InlineData(true, true, false, false)]
        [InlineData(true, false, false, true)]
        [InlineData(true, false, true, false)]
        [InlineData(false, false, false, false)]
        public async Task OnlyAProUserMayExportTablesCsvAndCompare(bool signedIn, bool free, bool learner, bool pro)
        {
            // The settings service is shared with the other tests in the collection, so the
            // finally block puts its values back.
            var settings = Mvx.IoCProvider.Resolve<ISettingService>();
            settings.IsUserLogIn = signedIn;
            settings.IsFreeUser = free;
            settings.IsLearnerUser = learner;
            try
            {
                var history = await History(Fake<IDialogService>.Create());
                var details = await Details(Sessions[0]);

                Assert.Equal(pro, history.IsAllowExport);
                Assert.Equal(pro, history.IsAllowCompare);
                // A Pro user gets CSV before PDF; everyone else gets PDF alone.
                Assert.Equal(pro ? new[] { FileType.Csv, FileType.Pdf } : new[] { FileType.Pdf },
                    details.ExportTypesItemSource.Select(i => (FileType)i.EnumValue));
            }
            finally
            {
                settings.IsUserLogIn = false;
                settings.IsFreeUser = null;
                settings.IsLearnerUser = false;
            }
        }

        [Fact]
        public async Task CompareShowsEachSessionsOwnVentilationLimitsAndASessionWithoutRateLimitsOpens()
        {
            var first = Session("Alpha", 2, 120, 70, ResuscitationProtocolType.CPR, "Resusci Anne");
            var second = Session("Bravo", 3, 60, 90, ResuscitationProtocolType.CPR, "Resusci Anne");
            first.Limits = new LimitsSettingsModel { VentilationLimits = new Limits { LowerLimit = 400, UpperLimit = 700 } };
            second.Limits = new LimitsSettingsModel { VentilationLimits = new Limits { LowerLimit = 500, UpperLimit = 600 } };
            first.DeviceInfo.DeviceFirmwareType = second.DeviceInfo.DeviceFirmwareType = DeviceFirmwareType.Resusci;
            // Bravo is left without compression rate limits; Compare and its details must still
            // open.
            second.SessionStatistic.SummaryStatisticCompression.CompressionRateLimits = null;

            var compare = new CompareViewModel(Fake<ISessionsService>.Create(), Fake<IDialogService>.Create(), Fake<IPhoneActionService>.Create());
            compare.Prepare(new CompareParameter(first, second));

            // Bravo's own 500–600 ml is shown, not Alpha's 400–700.
            Assert.Equal(new[] { $"500 {Resources.Ml}", $"600 {Resources.Ml}" }, new[] { compare.SecondSessionLowerLimit, compare.SecondSessionUpperLimit });
            Assert.False(compare.SecondSessionMeanDepthBarAvailable);
            Assert.Equal("Bravo", (await Details(second)).SessionIitle);
        }

        private static async Task<SessionDetailsViewModel> Details(TraningSessionDataModel session)
        {
            var details = new SessionDetailsViewModel(Mvx.IoCProvider.Resolve<MvvmCross.Plugin.Messenger.IMvxMessenger>(), Fake<IDatabaseService>.Create(),
                Fake<IDialogService>.Create(), Fake<IParsingService>.Create(), Fake<IFileService>.Create(), Fake<ISessionsService>.Create(),
                new RuntimeValuesService(), Mvx.IoCProvider.Resolve<IEnvironmentConfigurationService>());
            details.Prepare(new SessionDetailsParameter(session, "Results", false));
            // Values are read only after Initialize.
            await details.Initialize();
            return details;
        }

        private static TraningSessionDataModel Session(string title, int day, int seconds, byte score, ResuscitationProtocolType protocol, string manikin)
        {
            var session = new TraningSessionDataModel
            {
                Id = day,
                Title = title,
                CreatedAt = new DateTime(2026, 3, day, 10, 0, 0),
                Protocol = protocol,
                Score = new Scoring { TotalScore = score },
                DeviceInfo = new DeviceInfo { ManikinType = manikin },
            };
            // The Duration sort reads this value.
            session.SessionStatistic.SummaryStatisticChestCompressionFraction.SessionDuration = TimeSpan.FromSeconds(seconds);
            // Every session gets rate limits; only the compare test clears one.
            session.SessionStatistic.SummaryStatisticCompression.CompressionRateLimits = new Limits { MaxLimit = 150 };
            return session;
        }

        private static async Task<SessionHistoryViewModel> History(IDialogService dialog, IDatabaseService database = null, IParsingService parsing = null)
        {
            // ToList gives each history its own list, so a delete cannot remove sessions from the
            // shared array that other tests read.
            var history = new SessionHistoryViewModel(database ?? Fake<IDatabaseService>.Create(), parsing ?? Fake<IParsingService>.Create(), dialog, Fake<ICrashAnalyticsService>.Create(),
                Fake<IFileService>.Create(), new RuntimeValuesService { SessionsHistory = Sessions.ToList() }, Mvx.IoCProvider.Resolve<IEnvironmentConfigurationService>());
            await history.Initialize();
            return history;
        }

        /// <summary>A user who answers yes to every question.</summary>
        public class Agreeing : Fake<IDialogService>
        {
            /// <summary>
            /// Only questions that return Task&lt;bool&gt; are answered yes; every other call goes
            /// to the recording base.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args) =>
                method.ReturnType == typeof(Task<bool>) ? Task.FromResult(true) : base.Invoke(method, args);
        }

        private static string Titles(SessionHistoryViewModel history) => string.Join(" ", history.ItemSource.Select(i => i.Title));
    }
}
