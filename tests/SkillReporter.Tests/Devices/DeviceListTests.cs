using System.Linq;
using SkillReporter.Tests.Start;
using Xunit;

namespace SkillReporter.Tests.Devices
{
    /// <summary>The CPR device list on the phone, with simulated manikins switched on near it.</summary>
    [Collection("Phone")]
    public class DeviceListTests
    {
        [Fact]
        public void TwoManikinsAppearAndTheTappedOneIsShownConnected()
        {
            // "wait 1000" lets the scan find both simulated manikins before CPR is tapped.
            var screens = Phone.Run(null, Phone.SignIn.Concat(new[]
            {
                "add LittleAnneQcpr Anne", "add ResusciAnneQcpr Resusci", "wait 1000", "tap CPR", "tap Resusci",
            }).ToArray());

            // The next-to-last screen is the list after "tap CPR"; the last follows "tap Resusci".
            Assert.Contains("== (TrainingDevicesPage)", screens[^2]);
            Assert.Contains("- Little Anne Anne\n  Available", screens[^2]);
            Assert.Contains("- Resusci\n  Available", screens[^2]);
            Assert.Contains("- Resusci\n  Connected", screens[^1]);
            // Connecting one manikin leaves the other Available.
            Assert.Contains("- Little Anne Anne\n  Available", screens[^1]);
        }
    }
}
