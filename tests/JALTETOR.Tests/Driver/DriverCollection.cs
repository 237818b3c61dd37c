using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LORVINOR.Foundation.Communication.Vsx.Message;
using LORVINOR.Foundation.Simulation;
using LORVINOR.VsxDriver;
using Xunit;

namespace JALTETOR.Tests.Driver
{
    /// <summary>
    /// The simulated sensors are process-wide state (addresses, parameters, the serial/Ethernet switch), so every test that
    /// uses them belongs to this collection: it runs alone, after the parallel ones, and each test starts from a reset simulation.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class DriverCollection
    {
        public const string Name = "Simulated sensors";
    }

    public abstract class SimulatedSensorTest : IDisposable
    {
        protected const string Stereo = "127.0.0.1", Tof = "127.0.0.2";

        protected SimulatedSensorTest()
        {
            SimulatedSensors.Reset();
        }

        protected string TempFile(string extension) => Path.Combine(Path.GetTempPath(), $"jaltetor-driver-{Guid.NewGuid():N}{extension}");

        protected static async Task<VsxProtocolDriver> Connect(string ipAddress)
        {
            var driver = VsxProtocolDriver.InitTcpDevice(ipAddress);
            Assert.True((await driver.Connect()).state);
            return driver;
        }

        protected static async Task<object> Value(IVsxProtocolDriver driver, string parameterId)
        {
            var (state, value, error) = await driver.GetSingleParameterValue(parameterId);
            Assert.True(state, error.Message);
            return value;
        }

        /// <summary>Mean of an 8-bit image.</summary>
        protected static double Mean(IVsxDynamicContainer container, string tag)
        {
            var image = (VsxImageData2Message)container.GetMessage(tag);
            return image.ImageData.Average(b => (double)b);
        }

        public virtual void Dispose()
        {
            SimulatedSensors.Reset();
        }
    }
}
