/*
 * Drives the hosted app through the task pages of a connected simulated sensor and checks each
 * result twice: in the rendered page text, and on the sensor itself through a connection of the
 * test's own (SensorValue reads, SetSensorValue writes). Open taps an overview SELECT button to
 * connect a sensor, then routes to the task through Show. Later steps feed headless commands
 * through Do and assert on the render it returns. Each test instance gets its own temporary folder
 * for firmware and transfer files, and Dispose deletes it after the host has closed.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Autofac;
using JALTETOR.Model.Services;
using Xunit;

namespace JALTETOR.Tests.App
{
    /// <summary>The tasks on a connected sensor: identification, network settings, firmware update, factory reset, wizard, transfer.</summary>
    public class DeviceTaskTests : HostedAppTest, IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a folder of its own; the
        /// transfer test relies on this when it expects exactly one exported file there.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("jaltetor-tasks-").FullName;

        /// <summary>Connects the sensor of the given SELECT button and shows the task's page.</summary>
        private string Open(eTaskId task, string select = "SELECT")
        {
            // The default "SELECT" taps the first sensor's button, and a suffix such as "@2" taps
            // the N-th one of the overview.
            Do("tap " + select);
            return Show(task);
        }

        private static void SetSensorValue(string parameterId, object value)
        {
            // This connection is separate from the app's; the assert fails the test when the
            // sensor reports the write as not applied.
            using var driver = Connect(Stereo).Result;
            Assert.True(driver.SetSingleParameterValue(parameterId, value).Result.state);
        }

        [Fact]
        public void IdentificationShowsTheReadOnlyValuesAndWritesATag()
        {
            var page = Open(eTaskId.Identification);
            Assert.Contains("Product name", page);
            Assert.Contains("Hardware version\n", page);
            Assert.Contains("Vendor URL\n", page);
            // A read-only value the page could not fill would show as "n/a", so none may appear.
            Assert.DoesNotContain("n/a", page);

            Do("type Function tag Conveyor 3");

            // The tag is read back from the sensor, so the typed value must have been written
            // through, not just kept on the page.
            Assert.Equal("Conveyor 3", SensorValue(Stereo, "FunctionTag"));
            Assert.Contains("<2 Function tag: \"Conveyor 3\">", Show(eTaskId.Identification));

            // Shown again under a page that closes, the list is loaded anew and its first row is again the first one.
            Show(eTaskId.Software);
            // Going back from the Software page raises a prompt; answering Yes returns to the
            // Identification page that was under it.
            Do("tap icon ArrowLeft");
            Do("Yes");
            Assert.Equal("IdentificationPage", PageName);
            var rows = Host.RunOnMainThread(() => Descendants(Host.CurrentPage).OfType<JALTETOR.Pages.Identification.ParameterView>().Select(row => row.IsNotFirst).ToList());
            // Only the first row may report IsNotFirst as false; with four rows the expected list
            // is false, true, true, true.
            Assert.Equal(new[] { false }.Concat(Enumerable.Repeat(true, rows.Count - 1)), rows);
        }

        [Fact]
        public void NetworkSettingsMoveTheSensorAndTheAppReconnectsThere()
        {
            Open(eTaskId.NetworkSettings);
            // "127.0.9" has only three parts, so the field is marked invalid; after Save the
            // sensor must still answer at its old address.
            Assert.Contains("icon XCircle", Do("type IP address 127.0.9"));
            Do("tap Save");
            Assert.NotNull(SensorValue(Stereo, "ExposureTime"));

            Do("type IP address 127.0.0.9");
            Assert.Contains("Success", Do("tap Save"));

            // After the valid save the app's device service must follow the sensor: still
            // connected, with the model's address updated, and the sensor answers at that address.
            var device = Host.Container.Resolve<IDeviceService>();
            Assert.True(device.IsConnected);
            Assert.Equal("127.0.0.9", device.DeviceModel.IpAddress);
            Assert.NotNull(SensorValue("127.0.0.9", "ExposureTime"));
        }

        [Fact]
        public void FirmwareUpdateInstallsTheNewVersionAndReportsAFileThatIsNoUpdate()
        {
            var update = Path.Combine(_folder, "new.sr3d_tof_update");
            // Both files carry the update extension, but only this one has the header lines, so
            // the other must be refused when sent.
            File.WriteAllText(update, "LORVINOR-FIRMWARE\nSensorType=SR3D_TOF\nVersion=1.6.2\npayload\n");
            var noUpdate = Path.Combine(_folder, "notes.sr3d_tof_update");
            File.WriteAllText(noUpdate, "some notes\n");
            // Start Update stays disabled until a file has been picked.
            Assert.Contains("[Start Update] (disabled)", Open(eTaskId.FirmwareUpdate, "SELECT@2"));

            Do("tap Select File");
            Do(noUpdate);
            Do("tap Start Update");
            // The failure surfaces as an alert written to the host's output log, not in the
            // rendered page.
            Assert.Contains("ALERT Firmware Update Error", Output.ToString());
            // After the failed send another file can be picked on the same page.
            Assert.Contains("[Select File]\n", Do("ok"));

            Do("tap Select File");
            Assert.Contains("1.6\n", Do(update));
            Do("tap Start Update");
            // The install runs in the background, so the render is polled for up to 10 seconds
            // instead of relying on WaitIdle.
            Assert.True(SpinWait.SpinUntil(() => Host.Render().Contains("Firmware 1.6.2 installed"), 10000));
            Assert.Contains("1.6.2\n", Host.Render());
            Assert.Equal("FirmwareUpdatePage", PageName);
        }

        [Fact]
        public void FactoryResetRestoresTheSensorsDefaults()
        {
            // A non-default exposure gives the reset something to undo; 4000 is the value the
            // reset must leave.
            SetSensorValue("ExposureTime", 6000);
            Open(eTaskId.FactoryReset);
            Do("tap Reset Parameters");
            Assert.Contains("Device reset", Do("yes"));
            Assert.Equal(4000, SensorValue(Stereo, "ExposureTime"));
        }

        /// <summary>
        /// Default start brings the exposure back to 4000, Current keeps the 6000 written before;
        /// both continue to the device information page.
        /// </summary>
        [Theory]
        [InlineData("Start with Default", 4000)]
        [InlineData("Start with Current", 6000)]
        public void WizardStartMovesOnToTheNextPage(string start, int exposure)
        {
            SetSensorValue("ExposureTime", 6000);
            Open(eTaskId.WizardStart);
            Do("tap " + start);
            Assert.Equal("DeviceInformationPage", PageName);
            Assert.Equal(exposure, SensorValue(Stereo, "ExposureTime"));
        }

        [Fact]
        public void TransferAllExportsAndImportsTheParameterSetAndRemembersTheFolder()
        {
            SetSensorValue("ExposureTime", 6000);
            Open(eTaskId.TransferAll);
            Do("tap Export");
            // Do(_folder) answers the export's folder prompt with the temporary folder.
            Assert.Contains("Configuration exported to " + _folder, Do(_folder));
            var exported = Assert.Single(Directory.GetFiles(_folder, "*.sr3d_stereo_pfc"));

            // Changing the sensor after the export means the import must bring back exactly the
            // exported 6000.
            SetSensorValue("ExposureTime", 8000);
            Do("tap Import");
            // The import prompt is answered with a bare file name, so it resolves against the
            // folder remembered from the export; the last assert checks that the page shows that
            // folder.
            Assert.Contains("imported", Do(Path.GetFileName(exported)));
            Assert.Equal(6000, SensorValue(Stereo, "ExposureTime"));
            Assert.Contains(_folder, Show(eTaskId.TransferAll));
        }

        public new void Dispose()
        {
            base.Dispose();
            // The folder is removed recursively with its files, and only after base.Dispose has
            // closed the host.
            Directory.Delete(_folder, true);
        }
    }
}
