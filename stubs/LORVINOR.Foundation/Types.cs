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

        public override string ToString() => $"{Id}: {Message}";
    }

    public class Device
    {
        public Device()
        {
        }

        public Device(PhysicalAddress physicalAddress, int port, string ipAddress, string portName, string networkMask, string gateway,
            string macAddress, string identifier, string firmwareVersion, string sensorType, string protocol)
        {
            PhysicalAddress = physicalAddress;
            Port = port;
            IpAddress = ipAddress;
            PortName = portName;
            NetworkMask = networkMask;
            Gateway = gateway;
            MacAddress = macAddress;
            Identifier = identifier;
            FirmwareVersion = firmwareVersion;
            SensorType = sensorType;
            Protocol = protocol;
        }

        public PhysicalAddress PhysicalAddress { get; set; }
        public int Port { get; set; }
        public string IpAddress { get; set; }
        public string PortName { get; set; }
        public string NetworkMask { get; set; }
        public string Gateway { get; set; }
        public string MacAddress { get; set; }
        /// <summary>The sensor's name.</summary>
        public string Identifier { get; set; }
        public string FirmwareVersion { get; set; }
        public string SensorType { get; set; }
        public string Protocol { get; set; }
    }

    /// <summary>One step of a firmware update: a state code and a message.</summary>
    public class FirmwareState
    {
        public FirmwareState()
        {
        }

        public FirmwareState(int state, string msg)
        {
            State = state;
            Msg = msg;
        }

        public FirmwareState(int state, string msg, int step, int steps) : this(state, msg)
        {
            Step = step;
            Steps = steps;
        }

        public int State { get; set; }
        public string Msg { get; set; }
        public int Step { get; set; }
        public int Steps { get; set; }
    }

    public class FirmwareVersion
    {
        public int Major { get; set; }
        public int Minor { get; set; }
        public int Revision { get; set; }
        public int Build { get; set; }

        public override string ToString() => $"{Major}.{Minor}.{Revision}.{Build}";
    }
}
