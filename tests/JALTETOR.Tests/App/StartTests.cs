/*
 * Checks that starting the app shows the splash page first and then the device overview listing
 * both simulated sensors by address.
 */
using Xunit;

namespace JALTETOR.Tests.App
{
    public class StartTests : HostedAppTest
    {
        [Fact]
        public void SplashLeadsToTheDeviceOverviewListingBothSensors()
        {
            Assert.Contains("=== SplashPage (appeared) ===", Output.ToString());
            Assert.Equal("DeviceOverviewPage", PageName);
            var page = Host.Render();
            Assert.Contains("IP address: 127.0.0.1", page);
            Assert.Contains("IP address: 127.0.0.2", page);
        }
    }
}
