using SkillReporter.Tests.Start;
using Xunit;

namespace SkillReporter.Tests.Account
{
    [Collection("Phone")]
    public class AccountTests
    {
        [Fact]
        public void AFreeUserSignsInToTheMainScreenAndSignsOutThroughTheMenuToWelcome()
        {
            var screens = Phone.Run(null, [.. Phone.SignIn, "tap menu", "tap user", "tap Sign out", "tap Sign out", "wait 1000"]);

            Assert.Contains("== (ChooseTrainingPage)", screens[Phone.SignIn.Length]);
            // One screen per step, counted from the end: ^4 follows "tap user", ^3 the first "tap
            // Sign out", ^1 the wait.
            Assert.Contains("-- popup (UserDetailsView)", screens[^4]);
            Assert.Contains(PhoneBackEnd.FreeEmail, screens[^4]);
            Assert.Contains("Do you want to sign out?", screens[^3]);
            Assert.Contains("== (WelcomePage)", screens[^1]);
        }
    }
}
