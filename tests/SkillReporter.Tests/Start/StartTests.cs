using Xunit;

namespace SkillReporter.Tests.Start
{
    /// <summary>The app starts from its MainLauncher activity in the phone host, as a user runs it.</summary>
    [Collection("Phone")]
    public class StartTests
    {
        [Fact]
        public void The_app_starts_on_the_Welcome_page_and_Sign_in_shows_the_sign_in_form()
        {
            var screens = Phone.Run(null, "tap Sign in");

            Assert.Contains("== (WelcomePage)", screens[0]);
            Assert.Contains("== (SignInView)", screens[1]);
            Assert.Contains("entry 'e.g. jane@company.example'", screens[1]);
        }
    }
}
