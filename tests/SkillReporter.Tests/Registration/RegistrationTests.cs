using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Navigation;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Presentation.Navigation.Parameters;
using SkillReporter.Core.Presentation.ViewModels.SignIn;
using SkillReporter.Core.Services.Network;
using SkillReporter.Tests.BackEnd;
using SkillReporter.Tests.Core;
using Xunit;

namespace SkillReporter.Tests.Registration
{
    /// <summary>Sign-up through RegistrationViewModel and the app's ApiService against the back-end stand-in.</summary>
    [Collection(AppCollection.Name)]
    public class RegistrationTests : IClassFixture<ApiServerFixture>
    {
        private readonly ApiServerFixture server;
        private readonly RegistrationViewModel viewModel;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from a fresh view model
        /// in the email phase. The server fixture is shared by the whole class.
        /// </summary>
        public RegistrationTests(ApiServerFixture server)
        {
            this.server = server;
            // The app must point at the fixture's server before the view model is built.
            server.PointAppAtServer();
            viewModel = (RegistrationViewModel)Mvx.IoCProvider.IoCConstruct(typeof(RegistrationViewModel));
            viewModel.Prepare(new RegistrationParameter(RegistrationPhase.SetupEmail));
        }

        [Fact]
        public async Task AnAddressAlreadyInUseIsRefused()
        {
            // An address the server already holds.
            viewModel.Email = ApiServerFixture.PaidEmail;

            await viewModel.AddEmailCommand.ExecuteAsync();

            Assert.True(viewModel.IsEmailInUse);
            // An address already in use is not a server error, and the phase stays on the email
            // step.
            Assert.False(viewModel.DisplayServerError);
            Assert.Equal(RegistrationPhase.SetupEmail, viewModel.RegistrationPhase);
        }

        [Fact]
        public async Task AFullRegistrationCreatesTheAccountAndAsksTheUserToSignIn()
        {
            const string email = "nia.new@example.test", password = "quartz-Meadow-93-ember";
            viewModel.Email = email;
            await viewModel.AddEmailCommand.ExecuteAsync();
            Assert.Equal(RegistrationPhase.AddUserInfo, viewModel.RegistrationPhase);
            viewModel.FirstName = "Nia";
            viewModel.LastName = "New";
            viewModel.AddUserInfoCommand.Execute();
            Assert.Equal(RegistrationPhase.AddPassword, viewModel.RegistrationPhase);
            viewModel.Password = password;
            // The rating comes from this command, and it must run before the new password can be
            // set.
            viewModel.PasswordChangedCommand.Execute(password);
            await viewModel.SetNewPasswordCommand.ExecuteAsync();
            Assert.Equal(RegistrationPhase.VerifyOTP, viewModel.RegistrationPhase);
            // The code is the one the server printed for this address.
            viewModel.OTPCode = server.Printed($"[otp] one-time code for {email}: ");

            await viewModel.VerifyOTPCommand.ExecuteAsync();

            Assert.Equal(RegistrationPhase.Finished, viewModel.RegistrationPhase);
            // The navigation service is a recording fake. The last Navigate call must open sign-in
            // with the new address.
            var navigation = Fake<IMvxNavigationService>.Of(Mvx.IoCProvider.Resolve<IMvxNavigationService>());
            var signIn = navigation.Calls.Select((method, i) => (method, navigation.Arguments[i])).Last(c => c.method.Name == nameof(IMvxNavigationService.Navigate));
            Assert.Equal(typeof(SignInViewModel), signIn.method.GetGenericArguments()[0]);
            Assert.Equal(email, ((SignInParameter)signIn.Item2[0]).Email);
            // Signing in with the new credentials proves the account exists and holds the first
            // name.
            var account = await Mvx.IoCProvider.Resolve<IApiService>().AuthorizeAsync(email, password, CancellationToken.None);
            Assert.Equal(AuthorizationState.Success, account.State);
            Assert.Equal("Nia", account.UserData.FirstName);
        }

        /// <summary>zxcvbn's rating: nothing typed shows no warning, a common password is refused.</summary>
        [Theory]
        [InlineData("", PasswordQualityType.Default)]
        [InlineData("password", PasswordQualityType.Poor)]
        [InlineData("qwerty123", PasswordQualityType.Poor)]
        [InlineData("quartz-Meadow-93-ember", PasswordQualityType.Great)]
        public void ATypedPasswordIsRatedAndOnlyAFairOneLetsTheUserGoOn(string password, PasswordQualityType expected)
        {
            // Default for an empty password and Poor both keep the user here. Only Ok and above
            // let the user go on.
            viewModel.PasswordChangedCommand.Execute(password);

            Assert.Equal(expected, viewModel.PasswordQualityLevel);
            Assert.Equal(expected >= PasswordQualityType.Ok, viewModel.CanProceedWithPassword);
        }
    }
}
