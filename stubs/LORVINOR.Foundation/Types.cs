// Stand-in for the LORVINOR.Types part of the sensor maker's communication library (not obtainable):
// error, device description and firmware progress/version types, written from the driver's and the model's calls.
using System.Net.NetworkInformation;

namespace LORVINOR.Types
{
    public enum ErrorId
    {
        NoError = 0,
        TASK_CANCELLED,
        NullParameterError,
        UpdateError,
        FileFormatError,
        DownloadError,
        ReadTimeoutError,
        DeviceFunctionNotImplemented,
    }

    /// <summary>A new Error() stands for success.</summary>
    public class Error
    {
        public ErrorId Id { get; set; }
        public string Message { get; set; } = string.Empty;
    }

    /// <summary>A sensor found on the network or connected; the link data (physical address, port, protocol) is not kept: nothing reads it.</summary>
    public class Device
    {
        public Device()
        {
        }

        public Device(PhysicalAddress physicalAddress, int port, string ipAddress, string portName, string networkMask, string gateway,
            string macAddress, string identifier, string firmwareVersion, string sensorType, string protocol)
        {
            IpAddress = ipAddress;
            NetworkMask = networkMask;
            Gateway = gateway;
            MacAddress = macAddress;
            Identifier = identifier;
            FirmwareVersion = firmwareVersion;
            SensorType = sensorType;
        }

        public string IpAddress { get; set; }
        public string NetworkMask { get; set; }
        public string Gateway { get; set; }
        public string MacAddress { get; set; }
        /// <summary>The sensor's name.</summary>
        public string Identifier { get; set; }
        public string FirmwareVersion { get; set; }
        public string SensorType { get; set; }
    }

    /// <summary>One step of a firmware update; only its message is kept: nothing reads the state code or the step count.</summary>
    public class FirmwareState
    {
        public FirmwareState()
        {
        }

        public FirmwareState(int state, string msg)
        {
            Msg = msg;
        }

        public FirmwareState(int state, string msg, int step, int steps) : this(state, msg)
        {
        }

        public string Msg { get; set; }
    }

    public class FirmwareVersion
    {
        public int Major { get; set; }
        public int Minor { get; set; }
        public int Revision { get; set; }
        public int Build { get; set; }
    }
}
