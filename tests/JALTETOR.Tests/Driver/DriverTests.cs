/*
 * Tests the driver jobs the model uses, through VsxProtocolDriver against the simulated stereo and
 * TOF sensors. They cover discovery, connecting, parameters and parameter files, and stored and
 * default sets. They also cover network settings, firmware updates and grabbing containers. Each
 * call returns a tuple led by a success flag, with an error whose message explains failed
 * assertions. Tests that change the simulation, such as moving an address or starting it from a
 * description string, rely on the reset done before and after each test.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LORVINOR.Foundation.Communication.Vsx.Message;
using LORVINOR.Foundation.Simulation;
using LORVINOR.Types;
using LORVINOR.VsxDriver;
using Xunit;

namespace JALTETOR.Tests.Driver
{
    /// <summary>The driver's jobs for the model, through VsxProtocolDriver against the simulated sensors.</summary>
    [Collection(DriverCollection.Name)]
    public class DriverTests : SimulatedSensorTest
    {
        [Fact]
        public async Task DeviceListFindsBothSensors()
        {
            var (state, devices, _) = await VsxProtocolDriver.UdpDeviceList();

            Assert.True(state);
            // Sorting by address gives a fixed order to compare against, so discovery order does
            // not matter.
            Assert.Equal(new[] { (Stereo, "SR3D_STEREO"), (Tof, "SR3D_TOF") }, devices.Select(d => (d.IpAddress, d.SensorType)).OrderBy(d => d.IpAddress));
        }

        [Fact]
        public async Task ConnectReadsDeviceInformation()
        {
            Assert.False((await VsxProtocolDriver.InitTcpDevice("127.0.0.9").Connect()).state);
            using var driver = await Connect(Tof);

            var (state, device, error) = await driver.GetDeviceInformation();

            Assert.True(state, error.Message);
            Assert.Equal((Tof, "SR3D_TOF", "0.9.0"), (device.IpAddress, device.SensorType, device.FirmwareVersion));
            Assert.False(string.IsNullOrEmpty(device.MacAddress));
        }

        [Fact]
        public async Task ParameterIsSetAndReadBackAndAnInvalidValueIsRefused()
        {
            using var driver = await Connect(Stereo);
            var (state, parameters, _) = await driver.GetParameterList();
            Assert.True(state);
            // Both sides are sorted, so only the set of choice ids is compared, not their order.
            Assert.Equal(new[] { "Software", "AutoTrigger", "Line1" }.OrderBy(i => i), parameters.Single(p => p.ParameterId == "TriggerSource").Items.Select(i => i.Id).OrderBy(i => i));

            var set = await driver.SetSingleParameterValue("ExposureTime", 6000);
            Assert.Equal(6000, set.parameterSet.Single(p => p.ParameterId == "ExposureTime").Value);
            Assert.Equal(6000, await Value(driver, "ExposureTime"));

            // The refused set still returns the parameter list, with ExposureTime unchanged at
            // 6000.
            var refused = await driver.SetSingleParameterValue("ExposureTime", 99999);
            Assert.Equal(6000, refused.parameterSet.Single(p => p.ParameterId == "ExposureTime").Value);
        }

        [Fact]
        public async Task UploadedParameterListReachesTheSensor()
        {
            using var driver = await Connect(Stereo);
            var parameters = (await driver.GetParameterList()).parameterSet;
            // The values are changed in the list read from the sensor, so the upload carries every
            // other parameter as it was.
            parameters.Single(p => p.ParameterId == "Gain").Value = 3;
            parameters.Single(p => p.ParameterId == "SGBMEnableMedian").Value = false;

            Assert.True((await driver.UploadParameterSet(parameters)).state);

            Assert.Equal(3, await Value(driver, "Gain"));
            Assert.Equal(false, await Value(driver, "SGBMEnableMedian"));
        }

        [Fact]
        public async Task SavedSetIsLoadedAndFactoryResetRestoresDefaults()
        {
            using var driver = await Connect(Stereo);
            await driver.SetSingleParameterValue("ExposureTime", 6000);
            Assert.True((await driver.SaveParameterSetOnDevice()).state);
            // 7000 is set but not saved, so loading the stored set must bring back 6000.
            await driver.SetSingleParameterValue("ExposureTime", 7000);

            var loaded = await driver.LoadParameterSetOnDevice();
            Assert.True(loaded.state, loaded.error.Message);
            Assert.Equal(6000, loaded.parameterSet.Single(p => p.ParameterId == "ExposureTime").Value);

            // The factory set gives ExposureTime its default of 4000.
            var reset = await driver.LoadDefaultParameterSetOnDevice();
            Assert.True(reset.state, reset.error.Message);
            Assert.Equal(4000, await Value(driver, "ExposureTime"));
        }

        [Fact]
        public async Task ExportedParameterSetIsImportedAndAFileOfAnotherSensorTypeIsRefused()
        {
            var file = TempFile(".xml");
            using var driver = await Connect(Stereo);
            await driver.SetSingleParameterValue("LocationTag", "Hall 3");
            // Downloading writes the whole set, including the "Hall 3" tag, to the XML file, and
            // the file overload of UploadParameterSet restores it.
            Assert.True((await driver.DownloadParameterSet(file)).state);
            await driver.SetSingleParameterValue("LocationTag", "elsewhere");

            Assert.True((await driver.UploadParameterSet(file)).state);
            Assert.Equal("Hall 3", await Value(driver, "LocationTag"));

            using var tof = await Connect(Tof);
            // The file came from the stereo sensor, so the TOF sensor refuses it with state false.
            Assert.False((await tof.UploadParameterSet(file)).state);
            File.Delete(file);
        }

        [Fact]
        public async Task NetworkSettingsMoveTheSensor()
        {
            using var driver = await Connect(Stereo);
            var disconnected = new TaskCompletionSource<string>();
            // OnDisconnect reports the sensor's old address, and the test awaits it rather than
            // polling.
            driver.OnDisconnect += (ip, _) => disconnected.TrySetResult(ip);

            Assert.True((await driver.SetNetworkSettings("127.0.0.5", "255.0.0.0", "127.0.0.254")).state);

            Assert.Equal(Stereo, await disconnected.Task.WaitAsync(TimeSpan.FromSeconds(1)));
            Assert.False(driver.Connected);
            Assert.False((await VsxProtocolDriver.InitTcpDevice(Stereo).Connect()).state);
            using var moved = await Connect("127.0.0.5");
            Assert.Equal("255.0.0.0", (await moved.GetDeviceInformation()).device.NetworkMask);
        }

        [Fact]
        public async Task FirmwareUpdateEndsOkAfterProgressAndANonUpdateFileIsRefused()
        {
            var update = TempFile(".fw");
            // This test's firmware file is plain text holding a marker line, the sensor type, a
            // four-part version and a payload.
            File.WriteAllText(update, "LORVINOR-FIRMWARE\nSensorType=SR3D_STEREO\nVersion=1.6.2.40\npayload");
            var other = TempFile(".txt");
            File.WriteAllText(other, "no firmware");
            var read = VsxProtocolDriver.GetFirmwareVersion(update);
            Assert.Equal((true, 1, 6), (read.state, read.version.Major, read.version.Minor));
            Assert.Equal(ErrorId.FileFormatError, VsxProtocolDriver.GetFirmwareVersion(other).error.Id);
            using var driver = await Connect(Stereo);

            // WaitAsync limits the refused send to 5 seconds, so a hang fails the test.
            var refused = await driver.SendFirmware(other).WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal((false, ErrorId.FileFormatError), (refused.state, refused.error.Id));
            var (state, error) = await driver.SendFirmware(update);

            Assert.True(state, error.Message);
            var states = new System.Collections.Generic.List<FirmwareState>();
            // TryRead drains only what the channel already holds, so every progress state must be
            // queued by the time SendFirmware returns.
            while (driver.FirmwareStateChannelReader.TryRead(out var firmwareState))
            {
                states.Add(firmwareState);
            }

            // Only the last five states are compared, so earlier states are allowed; the messages
            // show the version with three parts, 1.6.2.
            Assert.Equal(new[] { "Checking device", "Receiving file", "Verifying file", "Flashing firmware 1.6.2", "Firmware 1.6.2 installed" }, states.Select(s => s.Msg).TakeLast(5));
            Assert.Equal("1.6.2", (await driver.GetDeviceInformation()).device.FirmwareVersion);
            File.Delete(update);
            File.Delete(other);
        }

        [Fact]
        public async Task FirmwareUpdateOverTheRescueSystemInstallsTheVersionAndReconnects()
        {
            // Starts the simulation from a description string for the TOF sensor; on this path the
            // progress texts and the final message differ from the update test above.
            SimulatedSensors.Reset($"{Tof}=SR3D_TOF@0.9.0+WWWWW");
            var update = TempFile(".fw");
            File.WriteAllText(update, "LORVINOR-FIRMWARE\nSensorType=SR3D_TOF\nVersion=1.6.2\npayload");
            using var driver = await Connect(Tof);

            var (state, error) = await driver.SendFirmware(update);

            Assert.True(state, error.Message);
            var states = new System.Collections.Generic.List<string>();
            while (driver.FirmwareStateChannelReader.TryRead(out var firmwareState))
            {
                states.Add(firmwareState.Msg);
            }

            // Flashing messages here carry text after a colon, so only their start is matched.
            Assert.Contains(states, s => s.StartsWith("Flashing firmware 1.6.2: "));
            Assert.Equal("Firmware update finished", states.Last());
            Assert.Equal("1.6.2", (await driver.GetDeviceInformation()).device.FirmwareVersion);
            File.Delete(update);
        }

        [Fact]
        public async Task ContainersAreGrabbedAndTheirPixelsFollowTheExposureTime()
        {
            using var driver = await Connect(Stereo);
            driver.ResetDynamicContainerGrabber(2);
            var (state, container, _, error) = await driver.GetDynamicContainer(2000);
            Assert.True(state, error.Message);
            Assert.All(new[] { "LeftRectified", "DisparityC", "DisparityDesc", "Transformation", "CaptureInfo" }, tag => Assert.True(container.ContainsMessage(tag), tag));
            // One container stays cached after the read.
            Assert.Equal(1, driver.NumberOfCachedContainers);
            // Connect on a driver that is already connected must still succeed.
            Assert.True((await driver.Connect()).state);

            await driver.SetSingleParameterValue("ExposureTime", 8000);
            driver.ResetDynamicContainerGrabber(2);
            IVsxDynamicContainer brighter;
            // Containers grabbed before the change can still arrive, so the loop reads until one
            // reports exposure 8000 in its capture info.
            do
            {
                brighter = (await driver.GetDynamicContainer(2000)).container;
            }
            while (((VsxCaptureInformationMessage)brighter.GetMessage("CaptureInfo")).ExposureTime != 8000);

            // Doubling the exposure from the default 4000 to 8000 should about double the left
            // image's mean, with a 10% margin either way.
            Assert.InRange(Mean(brighter, "LeftRectified") / Mean(container, "LeftRectified"), 1.8, 2.2);
            using var tof = await Connect(Tof);
            // The TOF container is read without resetting the grabber first.
            var tofContainer = (await tof.GetDynamicContainer(2000)).container;
            Assert.All(new[] { "Amplitude", "CalibratedA", "CalibratedB", "CalibratedC", "CaptureInfo" }, tag => Assert.True(tofContainer.ContainsMessage(tag), tag));
        }
    }
}
