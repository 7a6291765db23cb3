using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using SkillReporter.Core.Models;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.REST;
using SkillReporter.Core.Presentation.Navigation;
using SkillReporter.Core.Presentation.Navigation.Parameters;
using SkillReporter.Core.Presentation.ViewModels.Main;
using SkillReporter.Core.Presentation.ViewModels.SignIn;
using SkillReporter.Core.Services.Database;
using SkillReporter.Core.Services.Dialogs;
using SkillReporter.Core.Services.EnvironmentConfiguration;
using SkillReporter.Core.Services.Network;
using SkillReporter.Core.Services.Runtime;
using SkillReporter.Core.Services.Secure;
using SkillReporter.Core.Services.Settings;
using SkillReporter.Tests.Core;
using Xunit;

namespace SkillReporter.Tests.Account
{
    /// <summary>Who gets in: SignInViewModel's licence gate for a paid account and NavigationService's 30-day re-check at start.</summary>
    [Collection(AppCollection.Name)]
    public class SignInRulesTests
    {
        private readonly ISettingService settings = Mvx.IoCProvider.Resolve<ISettingService>();
        private readonly IRuntimeValuesService runtimeValues = Mvx.IoCProvider.Resolve<IRuntimeValuesService>();

        /// <summary>
        /// Settings and runtime values come from the shared container, so every test starts signed
        /// out with no user; a passing sign-in would otherwise leak into the next test.
        /// </summary>
        public SignInRulesTests()
        {
            settings.IsUserLogIn = false;
            settings.IsLearnerUser = false;
            settings.IsFreeUser = null;
            runtimeValues.User = null;
        }

        /// <summary>
        /// A paid account's service must be active and valid, its seat granted and its licence not expired; without a seat
        /// a User may go on as free (Continue), an Admin may upgrade (positive: no sign-in) or go on as free.
        /// </summary>
        [Theory]
        [InlineData(false, true, 30, "User", ResultAlertType.None, false, false)]
        [InlineData(true, true, -1, "User", ResultAlertType.None, false, false)]
        [InlineData(true, true, 30, "User", ResultAlertType.None, true, false)]
        [InlineData(true, false, 30, "User", ResultAlertType.Positive, true, true)]
        [InlineData(true, false, 30, "User", ResultAlertType.Negative, false, false)]
        [InlineData(true, false, 30, "Admin", ResultAlertType.Positive, false, false)]
        [InlineData(true, false, 30, "Admin", ResultAlertType.Negative, true, true)]
        public async Task APaidAccountSignsInOnlyWithAValidLicenceAndSeatElseAsFreeWhereItsRoleMayChooseThat(
            bool licenceValid, bool hasSeat, int expiresInDays, string role, ResultAlertType answer, bool signedIn, bool asFree)
        {
            // An expiresInDays of -1 puts the expiration date in the past: with a valid licence
            // that shows an info dialog and no sign-in.
            var user = new UserData
            {
                Id = "paid-1", FirstName = "Pat", LastName = "Paid", HasValidSeat = hasSeat,
                Services = new[] { new ServiceModel { Members = new[] { new MemberModel { Role = new RoleModel { Name = role } } } } },
                OrganizationService = new OrganizationServiceModel { IsActive = true, IsValid = licenceValid, ExpirationDate = DateTime.Now.AddDays(expiresInDays) },
            };
            // The prompt's answer is read only when the seat is missing; rows with a seat pass
            // None, which is never used.
            var dialogs = Answering<IDialogService>.Create(nameof(IDialogService.ShowPromptAsync), Task.FromResult(answer));
            var viewModel = new SignInViewModel(
                Answering<IApiService>.Create(nameof(IApiService.AuthorizeAsync), Task.FromResult(new AuthorizationResponse(AuthorizationState.Success) { UserData = user })),
                settings, dialogs, Mvx.IoCProvider.Resolve<IEnvironmentConfigurationService>(), Mvx.IoCProvider.Resolve<IMvxMessenger>(),
                Fake<IDatabaseService>.Create(), Mvx.IoCProvider.Resolve<ISecureService>(), runtimeValues);
            viewModel.Prepare(new SignInParameter(true) { Email = "pat.paid@example.test" });
            viewModel.Password = "violet-Harbour-42-lantern";

            await viewModel.SignInCommand.ExecuteAsync();

            // The fake keeps each dialog call by method name, so the assertions below check which
            // dialogs were shown, not their text.
            var shown = Fake<IDialogService>.Of(dialogs).Calls.Select(c => c.Name).ToList();
            Assert.Equal(!licenceValid, viewModel.IsInvalidLicense);
            // The info dialog belongs only to a valid but expired licence; an invalid licence
            // raises IsInvalidLicense instead.
            Assert.Equal(licenceValid && expiresInDays < 0, shown.Contains(nameof(IDialogService.ShowInfoAsync)));
            Assert.Equal(!hasSeat, shown.Contains(nameof(IDialogService.ShowPromptAsync)));
            Assert.Equal(signedIn, settings.IsUserLogIn);
            Assert.Equal(signedIn ? user : null, runtimeValues.User);
            // Stays at the null the constructor set when sign-in fails, so a refused account is
            // neither free nor paid.
            Assert.Equal(signedIn ? asFree : (bool?)null, settings.IsFreeUser);
        }

        /// <summary>A signed-in user whose last check with the server is 30 days old or older starts on Welcome, as does a learner with no loaded user.</summary>
        [Theory]
        [InlineData(true, false, 29, typeof(MainViewModel))]
        [InlineData(true, false, 31, typeof(WelcomeViewModel))]
        [InlineData(false, false, 1, typeof(WelcomeViewModel))]
        [InlineData(false, true, 1, typeof(WelcomeViewModel))]
        public async Task TheAppStartsOnMainOnlyForAUserCheckedWithTheServerWithinThirtyDays(bool signedIn, bool learner, int daysSinceCheck, Type expected)
        {
            settings.IsUserLogIn = signedIn;
            settings.IsLearnerUser = learner;
            // 29 and 31 days sit either side of the 30-day limit; learners and signed-out users
            // get 1 day, so only their flags decide.
            settings.ApiCheckedUserDate = DateTime.UtcNow.AddDays(-daysSinceCheck);

            await Mvx.IoCProvider.Resolve<INavigationService>().StartAppAsync();

            var navigation = Fake<IMvxNavigationService>.Of(Mvx.IoCProvider.Resolve<IMvxNavigationService>());
            // The navigation fake is shared, so only its last Navigate call belongs to this test;
            // its generic argument is the view model started.
            Assert.Equal(expected, navigation.Calls.Last(c => c.Name == nameof(IMvxNavigationService.Navigate)).GetGenericArguments()[0]);
        }

        /// <summary>A fake whose calls of one method answer the given value.</summary>
        public class Answering<T> : Fake<T> where T : class
        {
            private string method;
            private object answer;

            public static T Create(string method, object answer)
            {
                // DispatchProxy builds an Answering<T> that implements T; the cast goes through
                // object because the proxy is typed as T.
                var proxy = DispatchProxy.Create<T, Answering<T>>();
                var fake = (Answering<T>)(object)proxy;
                fake.method = method;
                fake.answer = answer;
                return proxy;
            }

            protected override object Invoke(MethodInfo called, object[] args)
            {
                // The base handling runs for every call, so the answered method is recorded in
                // Calls like any other.
                var result = base.Invoke(called, args);
                return called.Name == method ? answer : result;
            }
        }
    }
}
