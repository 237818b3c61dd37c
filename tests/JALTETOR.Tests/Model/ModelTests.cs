/*
 * Integration tests that resolve the model's services from an Autofac container wired like the
 * app's, and drive them against the simulated Stereo and Tof sensors that SimulatedSensorTest
 * provides. Most tests first open a sensor through the device manager and device service, then act
 * through one service. They check the result twice: in the service's own cached values, and by
 * reading the sensor over a separate driver connection. xUnit builds a new instance, and so a new
 * container, for each test; Dispose disconnects every device before the container goes. One test
 * exercises ContainerCache under two threads without any sensor.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using JALTETOR.Model.AppModules;
using JALTETOR.Model.Models.Camera;
using JALTETOR.Model.Models.Device;
using JALTETOR.Model.Models.Parameter;
using JALTETOR.Model.Models.ViewerControl;
using JALTETOR.Model.Services;
using JALTETOR.Tests.Driver;
using JALTETOR.Utils.Akavache;
using JALTETOR.Utils.Akavache.ContainerWrappers.Memory;
using JALTETOR.Utils.Akavache.ContainerWrappers.Secure;
using JALTETOR.Utils.AppState;
using JALTETOR.Utils.AppState.ReadBuffering;
using JALTETOR.Utils.UnitNS;
using LORVINOR.Foundation.Simulation;
using LORVINOR.VsxDriver;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace JALTETOR.Tests.Model
{
    /// <summary>The model's jobs through its services as ModelModule registers them, on the simulated sensors.</summary>
    [Collection(DriverCollection.Name)]
    public class ModelTests : SimulatedSensorTest
    {
        /// <summary>
        /// Built per test instance, so each registration marked SingleInstance gives one object per
        /// test, not one shared across tests.
        /// </summary>
        private readonly IContainer _container = Build();

        /// <summary>
        /// Registers the model and Akavache modules and the cache-backed app state. Adds null
        /// logging and a router stub so that services which need those can be resolved.
        /// </summary>
        private static IContainer Build()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule(new ModelModule());
            builder.RegisterModule(new AkavacheModule());
            // This registration has no SingleInstance, so each resolve of IReadBuffer builds a new
            // buffer. The single AkavacheAppState keeps the buffer it was built with.
            builder.Register(c => new ReadBuffer(c.Resolve<IAkavacheInMemoryBlobCache>())).As<IReadBuffer>();
            builder.Register(c => new AkavacheAppState(c.Resolve<IAkavacheSecureBlobCache>(), c.Resolve<IReadBuffer>())).As<IAppState>().SingleInstance();
            builder.RegisterInstance(NullLoggerFactory.Instance).As<ILoggerFactory>();
            // The open generic makes any ILogger<T> resolvable; all of them come from the null
            // factory and write nothing.
            builder.RegisterGeneric(typeof(Logger<>)).As(typeof(ILogger<>));
            builder.RegisterType<TestRouter>().As<IRouter>().SingleInstance();
            return builder.Build();
        }

        /// <summary>
        /// Whether repeated calls return the same service depends on the lifetime each type was
        /// given at registration.
        /// </summary>
        private T Get<T>() => _container.Resolve<T>();

        /// <summary>
        /// CheckConnection probes the address and yields the device model that ConnectDevice needs;
        /// on failure its error becomes the assertion message.
        /// </summary>
        private async Task Open(string ipAddress)
        {
            var (success, device, error) = await Get<IDeviceManagerService>().CheckConnection(ipAddress);
            Assert.True(success, error);
            await Get<IDeviceService>().ConnectDevice(device);
            Assert.True(Get<IDeviceService>().IsConnected);
        }

        /// <summary>
        /// Reads over its own driver connection, which is disposed after the read, so the value
        /// comes from the sensor and not from the model's cache.
        /// </summary>
        private static async Task<object> SensorValue(string ipAddress, string parameterId)
        {
            using var driver = await Connect(ipAddress);
            return await Value(driver, parameterId);
        }

        [Fact]
        public async Task UpdateDeviceListListsBothSensorsAlsoWhileOneIsOpen()
        {
            // Stereo is held open first, so the refresh must still report the sensor the model is
            // connected to.
            await Open(Stereo);
            var manager = Get<IDeviceManagerService>();

            await manager.UpdateDeviceList();

            // Sorting by address makes the check independent of the order in which the sensors
            // were found.
            Assert.Equal(new[] { (Stereo, DeviceModel.Sensortype.SR3D_STEREO), (Tof, DeviceModel.Sensortype.SR3D_TOF) },
                manager.DeviceList.Select(d => (d.IpAddress, d.Type)).OrderBy(d => d.IpAddress));
            Assert.All(manager.DeviceList, d => Assert.True(d.IsReachable));
            // A second connect to the open sensor (a refresh's probe overlapping the user's connect) is refused.
            Assert.False((await manager.Connect(Stereo)).success);
            Assert.True(Get<IDeviceService>().IsConnected);
        }

        /// <summary>
        /// Write 6000, which reaches the sensor and marks Current modified. Save clears the mark.
        /// Write 7000, then Cancel, which puts 6000 back both in the cache and on the sensor.
        /// </summary>
        [Fact]
        public async Task SetParameterReachesTheSensorSaveKeepsItCancelRestoresIt()
        {
            await Open(Stereo);
            var parameters = Get<IParameterService>();

            Assert.True((await parameters.SetParameter(eParameterSet.Current, ParameterId.ExposureTime, 6000)).success);
            Assert.Equal(6000, await SensorValue(Stereo, "ExposureTime"));
            Assert.True(parameters.CurrentModified);
            Assert.True((await parameters.SaveParameters(eParameterSet.Current)).success);
            Assert.False(parameters.CurrentModified);

            await parameters.SetParameter(eParameterSet.Current, ParameterId.ExposureTime, 7000);
            Assert.True((await parameters.Cancel()).success);

            Assert.Equal(6000, parameters.GetParameter(eParameterSet.Current, ParameterId.ExposureTime));
            Assert.Equal(6000, await SensorValue(Stereo, "ExposureTime"));
            // A Backup write reaches no device, so it copies no device values (none left from the 7000 write).
            Assert.True((await parameters.SetParameter(eParameterSet.Backup, ParameterId.ExposureTime, 5000)).success);
            Assert.Equal(5000, parameters.GetParameter(eParameterSet.Backup, ParameterId.ExposureTime));
            Assert.Equal(6000, parameters.GetParameter(eParameterSet.Current, ParameterId.ExposureTime));
            // Loading the whole set straight from the device confirms the Backup write of 5000
            // left the sensor at 6000.
            using var driver = await Connect(Stereo);
            Assert.Equal(6000, (await driver.LoadParameterSetOnDevice()).parameterSet.Single(p => p.ParameterId == "ExposureTime").Value);
        }

        [Fact]
        public async Task ParameterSetIsDownloadedToAFileAndUploadedFromIt()
        {
            await Open(Stereo);
            var parameters = Get<IParameterService>();
            // Download writes the current set (6000) to this file. Upload must bring both the
            // sensor and the cache back from 7000 to 6000.
            var file = TempFile(".xml");
            await parameters.SetParameter(eParameterSet.Current, ParameterId.ExposureTime, 6000);

            Assert.True((await parameters.DownloadParameterSet(file)).success);
            await parameters.SetParameter(eParameterSet.Current, ParameterId.ExposureTime, 7000);
            Assert.True((await parameters.UploadParameterSet(file)).success);

            Assert.Equal(6000, await SensorValue(Stereo, "ExposureTime"));
            Assert.Equal(6000, parameters.GetParameter(eParameterSet.Current, ParameterId.ExposureTime));

            // The sensor takes the file but its parameter set is not read back: the error is returned and the cache is left
            // as it was, not set to the last list read (6000).
            await parameters.SetParameter(eParameterSet.Current, ParameterId.ExposureTime, 8000);
            Assert.True((await parameters.DownloadParameterSet(file)).success);
            await parameters.SetParameter(eParameterSet.Current, ParameterId.ExposureTime, 9000);
            // From here the simulated Stereo drops its settings replies, so the upload cannot read
            // the set back after sending the file.
            SimulatedSensors.LoseSettingsReplies(Stereo);
            Assert.False((await parameters.UploadParameterSet(file)).success);
            // 9000 is the value written just before the failed upload; the file's 8000 and the
            // earlier 6000 must not appear.
            Assert.Equal(9000, parameters.GetParameter(eParameterSet.Current, ParameterId.ExposureTime));
            File.Delete(file);
        }

        [Fact]
        public async Task LoadDefaultParameterSetOnDeviceRestoresTheDefaults()
        {
            await Open(Stereo);
            var parameters = Get<IParameterService>();
            await parameters.SetParameter(eParameterSet.Current, ParameterId.ExposureTime, 6000);

            Assert.True((await parameters.LoadDefaultParameterSetOnDevice()).success);

            // After the reset the test expects the simulated Stereo's default exposure time, 4000,
            // both on the sensor and in the cache.
            Assert.Equal(4000, await SensorValue(Stereo, "ExposureTime"));
            Assert.Equal(4000, parameters.GetParameter(eParameterSet.Current, ParameterId.ExposureTime));

            // No parameter set comes back from the reset: its error is returned and the cache keeps its entries.
            await parameters.SetParameter(eParameterSet.Current, ParameterId.ExposureTime, 6000);
            SimulatedSensors.LoseSettingsReplies(Stereo);
            Assert.False((await parameters.LoadDefaultParameterSetOnDevice()).success);
            Assert.Equal(6000, parameters.GetParameter(eParameterSet.Current, ParameterId.ExposureTime));
        }

        [Fact]
        public async Task SetNetworkSettingsReconnectsAtTheNewAddress()
        {
            await Open(Tof);
            var device = Get<IDeviceService>();

            // Not awaited yet: the change runs while the loop below polls IsConnected.
            var change = device.SetNetworkSettings("127.0.0.5", "255.0.0.0", "127.0.0.254");
            // Read while the wrapper is between its old and its new link: no null reference.
            await Task.Run(() => { while (!change.IsCompleted) _ = device.IsConnected; });
            Assert.True((await change).success);

            Assert.True(device.IsConnected);
            Assert.Equal(("127.0.0.5", "255.0.0.0"), (device.DeviceModel.IpAddress, device.DeviceModel.NetworkMask));
            Assert.True((await Get<IParameterService>().SetParameter(eParameterSet.Current, ParameterId.ExposureTime, 1000)).success);
            // A direct read at the new address proves the write went to the sensor that moved, not
            // just to the model.
            Assert.Equal(1000, await SensorValue("127.0.0.5", "ExposureTime"));
        }

        [Fact]
        public async Task SendFirmwareReportsTheUpdateStatesAndTheNewVersion()
        {
            await Open(Tof);
            var device = Get<IDeviceService>();
            var file = TempFile(".fw");
            // The header lines give the sensor type and version; GetFirmwareVersion must report
            // success with major 1 and minor 6 from "Version=1.6.2".
            File.WriteAllText(file, "LORVINOR-FIRMWARE\nSensorType=SR3D_TOF\nVersion=1.6.2\npayload");

            Assert.Equal((true, 1, 6), device.GetFirmwareVersion(file));
            Assert.True((await device.SendFirmware(file)).success);
            var states = new List<string>();
            // If the final state never comes, the token cancels the polling after 5000 ms instead
            // of looping forever.
            using var cts = new CancellationTokenSource(5000);
            while (states.LastOrDefault() != "Firmware 1.6.2 installed")
                states.Add((await device.GetFirmwareUpdateState(cts.Token)).activeFirmwareVersion);

            // More than one entry means at least one state came before the final one.
            Assert.True(states.Count > 1);
            Assert.True((await device.RefreshFirmwareVersion()).success);
            Assert.Equal("1.6.2", device.DeviceModel.FirmwareVersion);
            File.Delete(file);
        }

        [Fact]
        public async Task PlayAndSnapshotGrabContainersAndSaveContainerWritesAFile()
        {
            await Open(Stereo);
            var viewer = Get<IViewerControlService>();
            var camera = Get<ICameraService>();

            // In Play mode containers arrive continuously, so a grab within 3000 ms must succeed.
            viewer.SetGrabberMode(GrabberMode.Play);
            Assert.True(camera.GrabImage(3000));
            // StopReading returns once the read loop has ended: no container comes after it.
            camera.StopReading();
            // The event is reset before each GrabImage that must see a fresh container, so a
            // signal left over from earlier cannot count.
            camera.GrabberResetEvent.Reset();
            Assert.False(camera.GrabImage(1500));
            viewer.SetGrabberMode(GrabberMode.Pause);
            camera.GrabberResetEvent.Reset();
            // Snapshot must deliver a container on its own after Pause, with no Play running.
            viewer.SetGrabberMode(GrabberMode.Snapshot);
            Assert.True(camera.GrabImage(3000));

            var file = TempFile(".xml");
            Assert.True(camera.SaveContainer(-1, file).success);
            Assert.True(new FileInfo(file).Length > 0);
            // After the snapshot the current set must report AutoTrigger as the trigger source.
            Assert.Equal("AutoTrigger", Get<IParameterService>().GetParameter(eParameterSet.Current, ParameterId.TriggerSource));
            File.Delete(file);
        }

        [Fact]
        public void TwoContainersEnqueuedTogetherLeaveTheLatestOneUndisposed()
        {
            // Capacity 1, so every enqueue pushes the older stream out and the stream just added
            // should be the one kept.
            var cache = new ContainerCache<MemoryStream>(1);
            using var together = new Barrier(2);
            var disposed = 0;
            // Each round, the first barrier releases both threads to enqueue at once. The second
            // waits until both enqueues have ended. Only the checking thread then reads the last
            // element; a disposed MemoryStream reports CanRead false.
            void Enqueue(bool check)
            {
                for (var i = 0; i < 20000; i++)
                {
                    together.SignalAndWait();
                    cache.Enqueue(new MemoryStream());
                    together.SignalAndWait();
                    if (check && !cache.GetLastElement().CanRead) disposed++;
                }
            }

            // 20000 rounds give the two enqueues many chances to interleave; any round where the
            // last element had been disposed is counted.
            Parallel.Invoke(() => Enqueue(true), () => Enqueue(false));
            Assert.Equal(0, disposed);
        }

        [Fact]
        public async Task JobsAreListedWithTheCurrentOneActiveAndTheCurrentJobIsSwitched()
        {
            await Open(Stereo);
            var jobs = Get<IJobService>();

            var (success, joblist, message) = await jobs.GetJobs();
            Assert.True(success, message);
            // The test expects exactly one active job on the simulated Stereo, with Id "3".
            Assert.Equal(new[] { "3" }, joblist.Where(j => j.IsActive).Select(j => j.Id));
            Assert.True((await jobs.SetCurrentJob(joblist[0])).success);

            var current = (await jobs.GetCurrentJob()).job;
            // Reading the current job back must give the Id and Name of the job just set.
            Assert.Equal((joblist[0].Id, joblist[0].Name), (current.Id, current.Name));
            // Needs at least three jobs in the list; switches the current job once more, this time
            // to the third entry.
            Assert.True((await jobs.SetCurrentJob(joblist[2])).success);
        }

        /// <summary>
        /// Disconnects while the container and its services still exist, then disposes the
        /// container, then the base. Wait blocks because Dispose cannot be async.
        /// </summary>
        public override void Dispose()
        {
            // Disconnects every device the manager holds, so no test leaves a sensor open for the
            // next one.
            Get<IDeviceManagerService>().DisconnectAll().Wait();
            _container.Dispose();
            base.Dispose();
        }

        /// <summary>IRouter is implemented in the app; the model only asks this one to go to pages.</summary>
        internal class TestRouter : IRouter
        {
            /// <summary>
            /// Navigation members do nothing: pages are null, flags false, lists new and empty on
            /// every read. Each Go and Move call returns an already completed task.
            /// </summary>
            public DeviceModel.Sensortype CurrentSensortype { get; set; }
            public IRouterElement CurrentPage => null;
            public IRouterElement CurrentParentPage => null;
            public bool CurrentPageHasParentPage => false;
            public IRouterElement CurrentNavigationParentPage => null;
            public bool CurrentPageHasNavigationParentPage => false;
            public bool CurrentPageHasNextElement => false;
            public bool CurrentPageHasPreviousElement => false;
            public List<IRouterElement> MainTaskList => new();
            public List<IRouterElement> SubTaskList => new();
            public List<IRouterElement> MetaTaskList => new();
            public IRouterElement GetFirstChildElement(eTaskId id) => null;
            public List<IRouterElement> TaskList(eTaskId taskId) => new();
            public Task<Unit> GoToRootPage() => Done;
            public Task<Unit> GoPageUp(bool saveWithoutDialog = false) => Done;
            public Task<Unit> GoPageDown(eTaskId id = eTaskId.Undefined) => Done;
            public Task<Unit> MovePageBackward() => Done;
            public Task<Unit> MovePageForward() => Done;
            public Task<Unit> MoveToDifferentTask(eTaskId id) => Done;

            /// <summary>
            /// Builds a new completed task on each read, holding Unit.Default.
            /// </summary>
            private static Task<Unit> Done => Task.FromResult(Unit.Default);
        }
    }
}
