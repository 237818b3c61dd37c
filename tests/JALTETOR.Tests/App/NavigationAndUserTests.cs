using System.Threading.Tasks;
using Autofac;
using JALTETOR.Model.Services;
using Xunit;

namespace JALTETOR.Tests.App
{
    /// <summary>Navigation (tiles, drawer, sub navigation, back, save prompt) and users (login, switch user, logout) at the start.</summary>
    public class NavigationAndUserTests : HostedAppTest
    {
        [Fact]
        public void TileOpensItsTaskAndBackReturnsToTheParents()
        {
            Do("tap SELECT");
            Do("tap Select");
            Assert.Equal("WizardStartPage", PageName);
            Do("tap Dashboard");
            Assert.Equal("DashboardPage", PageName);
            Do("tap Setup Viewport");
            Assert.Equal("DeviceOverviewPage", PageName);
            Assert.Null(Host.Container.Resolve<IDeviceManagerService>().CurrentDevice);
        }

        [Fact]
        public void DrawerAndSubNavigationReachTheirPages()
        {
            Do("tap SELECT");
            Do("tap Select");
            Assert.Contains("[Maintain]", Do("tap icon Tool"));
            Do("tap Maintain");
            Assert.Equal("IdentificationPage", PageName);
            Do("tap Factory Reset");
            Assert.Equal("FactoryResetPage", PageName);
        }

        [Theory]
        [InlineData("Set Up/Set Trigger", "3 20", "AutoTriggerFrameRate", "Yes", "20")]
        [InlineData("Select@3", "Application specific tag MyApp", "ApplicationSpecificTag", "No", "")]
        public async Task LeavingWithChangesAsksThenSavesOrDiscardsAndCancelStays(string taps, string edit, string parameterId, string answer, string saved)
        {
            Do("tap SELECT");
            foreach (var tap in taps.Split('/'))
                Do($"tap {tap}");
            var page = PageName;
            Do($"type {edit}");
            Do("tap Dashboard");
            Assert.Contains("ACTION SHEET Save Parameters", Output.ToString());
            Do("Cancel");
            Assert.Equal(page, PageName);
            Do("tap Dashboard");
            Do(answer);
            Assert.Equal("DashboardPage", PageName);
            var driver = await Connect(Stereo);
            Assert.True((await driver.LoadParameterSetOnDevice()).state);
            Assert.Equal(saved, $"{await Value(driver, parameterId)}");
        }

        [Fact]
        public void PageSettingsAloneLeaveWithoutAsking()
        {
            Do("tap SELECT");
            Do("tap Select");
            Do("tap Device Information");
            Do("tap Dashboard");
            Assert.Equal("DashboardPage", PageName);
            Do("tap Select");
            // Setup Camera switches the projector on for its disparity view; its picker shows the sensor's own item.
            Assert.Contains("picker: \"Onboard LED\" of", Do("tap Setup Camera"));
            Do("tap Pause");
            Do("tap Dashboard");
            Assert.Equal("DashboardPage", PageName);
            Assert.DoesNotContain("ACTION SHEET", Output.ToString());
        }

        [Fact]
        public void SwitchUserLogsInAnotherUserWhoseTilesDiffer()
        {
            Do("tap SELECT");
            Do("tap Username");
            Do("tap Switch User");
            Assert.Equal("LoginPage", PageName);
            Do("tap Submit");
            Assert.Equal("LoginPage", PageName);
            Do("type Username Nobody");
            Do("tap Submit");
            Assert.Equal("LoginPage", PageName);
            Assert.False(Host.Container.Resolve<IUserService>().Login("Nobody").Result.success);
            Do("type Username User");
            var page = Do("tap Submit");
            Assert.Equal("DashboardPage", PageName);
            Assert.Contains("[Set Up] (disabled)", page);
            Assert.Contains("[Outgoing Data]\n", page);
            Assert.Contains("[User]\n", page);
        }

        [Fact]
        public void LogoutClosesTheDeviceAndReturnsToTheOverview()
        {
            Do("tap SELECT");
            Do("tap Logout");
            Assert.Equal("DeviceOverviewPage", PageName);
            Assert.Null(Host.Container.Resolve<IDeviceManagerService>().CurrentDevice);
        }
    }
}
