using System.Threading;
using System.Threading.Tasks;
using MvvmCross;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Services.Network;
using SkillReporter.Tests.Core;
using Xunit;

namespace SkillReporter.Tests.BackEnd
{
    /// <summary>Sign-in through the app's ApiService against the back-end stand-in.</summary>
    [Collection(AppCollection.Name)]
    public class ApiServiceTests : IClassFixture<ApiServerFixture>
    {
        private readonly IApiService apiService = Mvx.IoCProvider.Resolve<IApiService>();
        private readonly ApiServerFixture server;

        public ApiServiceTests(ApiServerFixture server)
        {
            this.server = server;
            // xUnit builds a new class instance per test, so the app is pointed at the shared
            // server before every test.
            server.PointAppAtServer();
        }

        /// <summary>The account's paid service asks for a licence seat, which the licence API never has free.</summary>
        [Fact]
        public async Task TheRightPasswordSignsInButTheLicenceSeatIsRefused()
        {
            var response = await apiService.AuthorizeAsync(ApiServerFixture.PaidEmail, ApiServerFixture.Password, CancellationToken.None);

            Assert.Equal(AuthorizationState.Success, response.State);
            Assert.Equal(ApiServerFixture.PaidEmail, response.UserData.Email);
            Assert.Equal("Pat", response.UserData.FirstName);
            Assert.False(response.UserData.OrganizationService.IsFree);
            Assert.False(response.UserData.HasValidSeat);
            // The refusal shows only in the server's log, since the response just carries
            // HasValidSeat false.
            Assert.NotNull(server.Printed("[licence] seat refused"));
        }

        /// <summary>
        /// Wrong password, unknown address and empty password all give Forbidden with no user data,
        /// not an exception.
        /// </summary>
        [Theory]
        [InlineData(ApiServerFixture.PaidEmail, "wrong-Password-1")]
        [InlineData("nobody@example.test", ApiServerFixture.Password)]
        [InlineData(ApiServerFixture.PaidEmail, "")]
        public async Task AWrongPasswordOrUnknownAddressIsForbidden(string email, string password)
        {
            var response = await apiService.AuthorizeAsync(email, password, CancellationToken.None);

            Assert.Equal(AuthorizationState.Forbidden, response.State);
            Assert.Null(response.UserData);
        }
    }
}
