/*
 * Drives the hosted app through text commands given to Do and checks the text it returns for
 * finding, adding, removing and connecting sensors, and for sleep. SimulatedSensors.Reset decides
 * which addresses answer and with which sensor type, so one screen can be pushed into different
 * outcomes. PageName and Host report where navigation landed and give access to the running
 * container and application.
 */
using System.Linq;
using Autofac;
using JALTETOR.Model.Services;
using JALTETOR.Pages.Dashboard;
using LORVINOR.Foundation.Simulation;
using Xunit;

namespace JALTETOR.Tests.App
{
    /// <summary>Jobs 2, 3, 4 and 18: find, add, remove and connect sensors; sleep disconnects.</summary>
    public class DeviceJobsTests : HostedAppTest
    {
        [Fact]
        public void OverviewTogglesListAndGridAndRefreshFindsWhatAnswers()
        {
            // In list layout each card shows its status text and no sensor image; switching back
            // to grid brings the image back.
            var list = Do("tap List");
            Assert.Contains("Status: Warning", list);
            Assert.DoesNotContain("[image sr3d_tof]", list);
            Assert.Contains("[image sr3d_tof]", Do("tap Grid"));

            SimulatedSensors.Reset("127.0.0.1=SR3D_STEREO");
            var refreshed = Do("tap Refresh");
            Assert.Contains("IP address: 127.0.0.1", refreshed);
            Assert.DoesNotContain("127.0.0.2", refreshed);
        }

        [Fact]
        public void AddedSensorIsKeptAcrossRestartsAndRemoved()
        {
            // Field 1 of the add page takes the address; Check IP Address must find the sensor
            // there before Add to Overview can move back to the overview.
            Do("tap Add Device");
            Do("type 1 127.0.0.2");
            Assert.Contains("SR3D_TOF-0002", Do("tap Check IP Address"));
            var overview = Do("tap Add to Overview");
            Assert.Equal("DeviceOverviewPage", PageName);
            Assert.Contains("[icon X]", overview);

            // Restarted with the sensor gone from the network: only the saved entry can list it.
            Host.Dispose();
            SimulatedSensors.Reset("127.0.0.1=SR3D_STEREO");
            Start();
            overview = Host.Render();
            Assert.Contains("IP address: 127.0.0.2", overview);
            Assert.Contains("[SELECT] (disabled)", overview);

            // Tapping the X icon removes the saved entry, and the address disappears from the
            // page.
            Assert.DoesNotContain("127.0.0.2", Do("tap icon X"));
        }

        [Theory]
        [InlineData("", "Connecting to device failed")]
        [InlineData("127.0.0.9", "Connecting to device failed")]
        [InlineData("127.0.0.3", "Device not supported by PribeRo")]
        public void CheckShowsWhyAnAddressCannotBeAdded(string address, string message)
        {
            SimulatedSensors.Reset(SimulatedSensors.DefaultSensors + ";127.0.0.3=PUMP");
            Do("tap Add Device");
            if (address.Length > 0) Do($"type 1 {address}");
            var page = Do("tap Check IP Address");
            Assert.Contains($"  {message}", page);
            Assert.Contains("icon XCircle", page);
            Assert.Contains("[Add to Overview] (disabled)", page);
            // Typing another address clears the failure icon at once, before any new check is run.
            Assert.DoesNotContain("icon XCircle", Do("type 1 127.0.0.1"));
        }

        /// <summary>
        /// The first sensor logs in as Username with five tasks usable; the second logs in as
        /// FirmwareUpdateUser with only Maintain usable.
        /// </summary>
        [Theory]
        [InlineData("SELECT@1", "Username", "sr3d_stereo.png", new[] { eTaskId.SetUp, eTaskId.Monitor, eTaskId.Maintain, eTaskId.TransferConfiguration, eTaskId.CheckConnectivity })]
        [InlineData("SELECT@2", "FirmwareUpdateUser", "sr3d_tof.png", new[] { eTaskId.Maintain })]
        public void ConnectLogsInAsTheFirmwareStateImpliesAndShowsThatUsersTiles(string select, string user, string image, eTaskId[] usable)
        {
            var page = Do($"tap {select}");
            Assert.Equal("DashboardPage", PageName);
            Assert.Contains($"[{user}]", page);
            Assert.Contains("[Outgoing Data] (disabled)", page);
            var dashboard = (DashboardPageViewModel)Host.CurrentPage.BindingContext;
            var tasks = dashboard.MainTasks.Concat(dashboard.SubTasks).ToList();
            // The order matters: MainTasks come before SubTasks, and Assert.Equal compares the
            // enabled ids in sequence.
            Assert.Equal(usable, tasks.Where(task => task.IsEnabled).Select(task => task.Id));
            // The three main tiles use the sensor image as it is, then prefixed by monitor_ and by
            // maintain_, for example sr3d_tof.png, monitor_sr3d_tof.png and maintain_sr3d_tof.png.
            Assert.Equal(new[] { image, $"monitor_{image}", $"maintain_{image}" }, dashboard.MainTasks.Select(task => task.Image));
        }

        [Fact]
        public void SleepDisconnectsTheSensor()
        {
            Do("tap SELECT@1");
            var device = Host.Container.Resolve<IDeviceService>();
            Assert.True(device.IsConnected);
            // Sleep is sent on the app's main thread, and the test waits for the host to report
            // idle before it reads IsConnected, so the disconnect has had its chance to run.
            Host.RunOnMainThread(() => Host.Application.SendSleep());
            Assert.True(Host.WaitIdle());
            Assert.False(device.IsConnected);
        }
    }
}
