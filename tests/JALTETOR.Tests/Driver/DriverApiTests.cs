/*
 * Tests the driver calls meant for other programs against the simulated sensors. These cover
 * device status and its push subscription, log messages, test system commands, and saving and
 * uploading containers. They also cover XML messages, UDP network settings, serial connections and
 * the synchronous wrapper. Through DriverCollection each test runs alone from a reset simulation
 * and connects with the base class's Connect helper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LORVINOR.Foundation.Communication.Vsx.Message;
using LORVINOR.Foundation.Protocol.Xml.Vsx;
using LORVINOR.VsxDriver;
using Xunit;

namespace JALTETOR.Tests.Driver
{
    /// <summary>The driver's calls for other programs (async and sync API), against the simulated sensors.</summary>
    [Collection(DriverCollection.Name)]
    public class DriverApiTests : SimulatedSensorTest
    {
        [Fact]
        public async Task DeviceStatusIsReadAndASubscriptionReceivesPushedItems()
        {
            using var driver = await Connect(Stereo);
            // The error's message is passed to the assertion so a failure shows the driver's
            // reason.
            var (state, items, error) = await driver.GetAllDeviceStatusData();
            Assert.True(state, error.Message);
            var acquisition = items.Single(i => i.StatusItemId == "AcquisitionState");
            // Comparing a tuple checks the state's value and its number of choices in one
            // assertion.
            Assert.Equal(("Acquiring", 3), (acquisition.Value, acquisition.Items.Count));

            // The handler completes this source only for a pushed status whose FrameCounter is
            // above 0.
            var pushed = new TaskCompletionSource<List<StatusItem>>();
            driver.OnDeviceStatusReceived += (scope, received) =>
            {
                // Items with another scope are ignored, and the cast to long unboxes the counter's
                // Value.
                if (scope == DeviceStatusScope.Subscribe && received.Any(i => i.StatusItemId == "FrameCounter" && (long)i.Value > 0))
                {
                    pushed.TrySetResult(received);
                }
            };
            Assert.True((await driver.SubscribeToDeviceStatusData()).state);
            // WaitAsync fails the test with a TimeoutException if no such push arrives within 2
            // seconds.
            await pushed.Task.WaitAsync(TimeSpan.FromSeconds(2));
            Assert.True((await driver.UnsubscribeToDeviceStatusData()).state);
        }

        [Fact]
        public async Task LogMessageTellsOfARefusedValue()
        {
            using var driver = await Connect(Stereo);
            // The grabber is reset before the bad value is set, so the message read afterwards
            // must come from that set.
            driver.ResetLogMessageGrabber(10, (int)LogMessageTypes.Error);

            // The result of the set is not checked here; only the log message is.
            await driver.SetSingleParameterValue("Gain", 99);
            var (state, message, _, error) = await driver.GetLogMessage(1000);

            Assert.True(state, error.Message);
            Assert.Equal(LogMessageTypes.Error, message.Type);
            Assert.Contains("Gain", message.Text);
        }

        /// <summary>
        /// An unknown command still returns state true; the refusal shows only in the output text
        /// and the ERROR status.
        /// </summary>
        [Theory]
        [InlineData("echo", "hello", "hello", "OK")]
        [InlineData("reboot", "", "Unknown command 'reboot'", "ERROR")]
        public async Task TestSystemCommandIsAnswered(string command, string input, string output, string status)
        {
            using var driver = await Connect(Tof);

            var result = await driver.SendTestSystemCommand(command, input);

            Assert.Equal((true, command, output, status), (result.state, result.command, result.outputValue, result.status));
        }

        [Fact]
        public async Task SavedContainerIsUploadedAsTheNextContainer()
        {
            var file = TempFile(".vsxz");
            using var driver = await Connect(Stereo);
            // The trigger is off while the grabber is reset and the source is changed, then turned
            // on, and one software trigger yields the container saved below.
            await driver.SetSingleParameterValue("TriggerEnabled", false);
            driver.ResetDynamicContainerGrabber(5);
            await driver.SetSingleParameterValue("TriggerSource", "Software");
            await driver.SetSingleParameterValue("TriggerEnabled", true);
            await driver.SetSingleParameterValue("TriggerSoftware", 1);
            var saved = (await driver.GetDynamicContainer(1000)).container;
            // SaveData is static and writes the grabbed container to the .vsxz file.
            Assert.True(VsxProtocolDriver.SaveData(file, saved).state);

            // Uploading the file must make the sensor deliver it as the next grabbed container,
            // with the same disparity bytes.
            Assert.True((await driver.UploadData(file)).state);

            var uploaded = (await driver.GetDynamicContainer(1000)).container;
            Assert.Equal(((VsxImageData2Message)saved.GetMessage("DisparityC")).ImageData, ((VsxImageData2Message)uploaded.GetMessage("DisparityC")).ImageData);
            // No further container arrives within 200 ms, so the upload produced exactly one.
            Assert.False((await driver.GetDynamicContainer(200)).state);
            File.Delete(file);
        }

        [Fact]
        public async Task XmlDataMessageSetsParameters()
        {
            using var driver = await Connect(Tof);
            // The XML names the TOF device, its Acquisition configuration and one parameter, and a
            // later read must return the value it sets.
            var xml = "<VSX Command=\"SetParametersOnSensor\"><Device Type=\"SR3D_TOF\" SetId=\"1\"><Settings><Configuration Id=\"Acquisition\" SetId=\"1\">" +
                      "<Parameter Id=\"RangeMode\" Value=\"Far\"/></Configuration></Settings></Device></VSX>";

            Assert.True((await driver.SendXmlDataMessage(xml)).state);

            Assert.Equal("Far", await Value(driver, "RangeMode"));
        }

        [Fact]
        public async Task NetworkSettingsViaUdpMoveTheSensor()
        {
            // The UDP calls are static and need no connection; the sensor is found by address and
            // then addressed by its MAC.
            var tof = (await VsxProtocolDriver.UdpDeviceList()).deviceList.Single(d => d.IpAddress == Tof);

            Assert.True((await VsxProtocolDriver.SetNetworkSettingsViaUdp(tof.MacAddress, "127.0.0.7", "255.255.0.0", "127.0.0.1")).state);

            // Looked up again by MAC, since its address has changed.
            var moved = (await VsxProtocolDriver.UdpDeviceList()).deviceList.Single(d => d.MacAddress == tof.MacAddress);
            Assert.Equal(("127.0.0.7", "255.255.0.0"), (moved.IpAddress, moved.NetworkMask));
        }

        [Theory]
        [InlineData("SIM2", true)]
        [InlineData("SIM9", false)]
        public async Task SerialConnectionReadsParameters(string port, bool connects)
        {
            // The two ports are simulated; with the port that has no sensor, Connect returns false
            // and no parameter read is tried.
            using var driver = VsxProtocolDriver.InitSerialDevice(port, 115200, "SR3D_TOF", SerialConnectionType.RS485);

            Assert.Equal(connects, (await driver.Connect()).state);
            if (connects)
            {
                Assert.Contains((await driver.GetParameterList()).parameterSet, p => p.ParameterId == "RangeMode");
            }
        }

        [Fact]
        public void SyncWrapperConnectsAndReadsParameters()
        {
            // The sync wrapper returns plain tuples, read here as Item1 and Item2 or
            // deconstructed.
            using var driver = VsxProtocolDriverSync.InitTcpDevice(Stereo);

            Assert.True(driver.Connect().Item1);
            var (state, parameters, error) = driver.GetParameterList();

            Assert.True(state, error.Message);
            Assert.Contains(parameters, p => p.ParameterId == "SGBMDisparityCount");
            // Item2 holds the parameter set returned after the set, so the new exposure must show
            // in it.
            Assert.Equal(5000, driver.SetSingleParameterValue("ExposureTime", 5000).Item2.Single(p => p.ParameterId == "ExposureTime").Value);
        }
    }
}
