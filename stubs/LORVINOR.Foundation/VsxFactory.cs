// Stand-in for the factory of the sensor maker's communication library (LORVINOR.Foundation.VsxFactory): the connection to one
// sensor, its requests and the events that carry the sensor's replies. Here the sensors are the in-process simulated sensors of
// LORVINOR.Foundation.Simulation, so each request is answered from that sensor's state, asynchronously and in order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using LORVINOR.Foundation.Communication.Vsx;
using LORVINOR.Foundation.Communication.Vsx.Data;
using LORVINOR.Foundation.Communication.Vsx.Device;
using LORVINOR.Foundation.Communication.Vsx.Message;
using LORVINOR.Foundation.Protocol.Xml.Vsx;
using LORVINOR.Foundation.Simulation;
using LORVINOR.Types;

namespace LORVINOR.Foundation.VsxFactory
{
    public class PFVsxFactory
    {
        private readonly object _inboxLock = new object();
        private Task _inbox = Task.CompletedTask;
        private string _serialPort;
        private int _baudrate;

        public event Action<XmlNode, XmlNode, DataModifier> GetAllDataReceived;
        public event Action<XmlNode> GetSingleDataReceived;
        public event Action<XmlNode> GetConfigDataReceived;
        public event Action AcceptDataReceived;
        public event Action<string, string> ErrorReceived;
        public event Action<string, string, string> GetNetworkReceived;
        public event Action<float, Hashtable> VersionReceived;
        public event Action<string, string, string> TestSystemDataReceived;
        public event Action SaveDataOnHddReceived;
        public event Action SaveDataOnSensorReceived;
        public event Action<string> DisconnectReceived;
        public event Action<XmlNode, Modifiers, Modifiers, ulong> DeviceStatusDataReceived;
        public event Action<string> XmlStatusDataReceived;
        public event Action<string, string> InvalidVsxDataReceived;

        internal SimulatedSensor Sensor { get; private set; }

        public bool Connected => Sensor != null;
        public PhysicalAddress PhysicalAddress => Sensor?.PhysicalAddress;
        public string MacAddress => Sensor?.MacAddress;
        public string SensorName => Sensor?.Name;
        public string FirmwareVersion => Sensor?.FirmwareVersion;
        public string SensorType => Sensor?.SensorType;

        /// <summary>Containers sent by the sensor; null until the first connection.</summary>
        public VsxMessageList<IVsxDynamicContainer> ContainerMessageList { get; private set; }
        /// <summary>Log messages sent by the sensor; null until the first connection.</summary>
        public VsxMessageList<VsxLogMessage> LogMessageList { get; private set; }

        /// <summary>Asks every sensor on the network (here: every simulated sensor) to announce itself.</summary>
        public (List<LORVINOR.Types.Device> deviceList, string errorMessage) GetUdpDeviceList()
        {
            return (SimulatedSensors.All.Select(s => s.ToDevice()).ToList(), string.Empty);
        }

        public bool Connect(string ipAddress, int port, int timeout)
        {
            var sensor = SimulatedSensors.Find(ipAddress);
            return port == SimulatedSensor.Port && Attach(sensor);
        }

        public void SetConnectionSettings(string sensorType, string serialPort, int baudrate, string address, TheSensor.ConnectionType connectionType)
        {
            SetConnectionSettings(serialPort, baudrate, connectionType);
        }

        /// <summary>The bus type is not simulated: any serial port reaches the sensor on it.</summary>
        public void SetConnectionSettings(string serialPort, int baudrate, TheSensor.ConnectionType connectionType)
        {
            _serialPort = serialPort;
            _baudrate = baudrate;
        }

        /// <summary>Opens the serial port set by SetConnectionSettings; a simulated sensor of the type set in TheSensor must sit on it.</summary>
        public bool StartConnection()
        {
            var sensor = SimulatedSensors.FindSerial(_serialPort);
            return sensor != null && sensor.SensorType == TheSensor.Instance.Sensortype && SimulatedSensor.Baudrates.Contains(_baudrate) && Attach(sensor);
        }

        public void Disconnect()
        {
            Sensor?.Detach(this);
            Sensor = null;
        }

        public void GetAllParametersFromSensor() => Request(s => { if (!s.LosesSettingsReplies) GetAllDataReceived?.Invoke(s.DeviceNode(), s.SettingsNode(), DataModifier.None); });

        public void LoadSensorSettings() => Request(s =>
        {
            s.LoadSaved();
            GetAllDataReceived?.Invoke(s.DeviceNode(), s.SettingsNode(), DataModifier.LoadSettingsFromSensor);
        });

        public void ResetSensor() => Request(s =>
        {
            s.LoadFactoryDefaults();
            if (!s.LosesSettingsReplies) GetAllDataReceived?.Invoke(s.DeviceNode(), s.SettingsNode(), DataModifier.SetSensorToFactory);
        });

        public void SaveSensorSettings() => Request(s =>
        {
            s.Save();
            SaveDataOnSensorReceived?.Invoke();
        });

        public void GetSpecificSingleParameter(ushort settingsVersion, ushort configVersion, string configId, string parameterId) => Request(s =>
        {
            var (node, error) = s.SingleParameterNode(settingsVersion.ToString(CultureInfo.InvariantCulture), configVersion.ToString(CultureInfo.InvariantCulture), configId, parameterId);
            if (node == null)
            {
                ErrorReceived?.Invoke("GetParameter", error);
            }
            else
            {
                GetSingleDataReceived?.Invoke(node);
            }
        });

        /// <summary>The sensor answers with the parameter's whole configuration as it stands after the write (unchanged when the value was refused).</summary>
        public void setSingleData(string settingsVersion, string configVersion, string configId, string parameterId, string value) => Request(s =>
        {
            var error = s.SetParameter(settingsVersion, configVersion, configId, parameterId, value);
            if (error != null)
            {
                ErrorReceived?.Invoke("SetParameter", error);
            }

            var node = s.ConfigurationNode(configId);
            if (node != null)
            {
                GetConfigDataReceived?.Invoke(node);
            }
        });

        /// <summary>Writes the sensor's parameter set, restricted to writable parameters up to the given user level, as a VSX XML file.</summary>
        public void SaveSettingsRestrictedToFile(string fileName, int level) => Request(s =>
        {
            s.ParameterFile(level).Save(fileName);
            SaveDataOnHddReceived?.Invoke();
        });

        /// <summary>Sends a parameter file written by SaveSettingsRestrictedToFile; false when the file cannot be read.</summary>
        public bool SetAllParameters(string fileName)
        {
            XDocument document;
            try
            {
                document = XDocument.Load(fileName);
            }
            catch (Exception)
            {
                return false;
            }

            sendXmlCommand(document.ToString());
            return Connected;
        }

        /// <summary>Sends a VSX XML command; SetParametersOnSensor (settings to apply) is answered with an accept or an error.</summary>
        public void sendXmlCommand(string xml) => Request(s =>
        {
            var error = s.ExecuteXmlCommand(xml);
            if (error == null)
            {
                AcceptDataReceived?.Invoke();
            }
            else
            {
                ErrorReceived?.Invoke("XmlCommand", error);
            }
        });

        public void GetNetworkSettings() => Request(s => GetNetworkReceived?.Invoke(s.IpAddress, s.NetworkMask, s.Gateway));

        /// <summary>The sensor takes the new address and drops its connections; the dropped link is the only acknowledgement.</summary>
        public void SetNetworkSettings(string ipAddress, string networkMask, string gateway) => Request(s =>
        {
            var error = s.SetNetwork(ipAddress, networkMask, gateway);
            if (error != null)
            {
                ErrorReceived?.Invoke("SetNetworkSettings", error);
            }
        });

        /// <summary>UDP broadcast to the sensor with this MAC address; nothing answers.</summary>
        public void SetNetworkSettingsUdp(string ipAddress, string networkMask, string gateway, string macAddress)
        {
            SimulatedSensors.All.FirstOrDefault(s => string.Equals(s.MacAddress, macAddress, StringComparison.OrdinalIgnoreCase))?.SetNetwork(ipAddress, networkMask, gateway);
        }

        /// <summary>The feature table holds the RescueVersion of a sensor that has a rescue system, otherwise nothing.</summary>
        public void sendGetVersionMessage() => Request(s => VersionReceived?.Invoke(SimulatedSensor.XmlVersion, s.RescueVersion == null ? new Hashtable() : new Hashtable { [Features.RescueVersion] = s.RescueVersion }));

        /// <summary>
        /// Sends a firmware file; the sensor reports its progress by status messages (XmlStatusDataReceived) that come spaced out,
        /// or, with a rescue system, drops the link and shows it on its status page (VsxHttpClient). The send returns when the file is
        /// over the link; the sensor checks the file as it arrives, so its first status message is received before that.
        /// </summary>
        public void sendFirmwareupdate(string fileName)
        {
            Sensor?.StartFirmwareUpdate(this, fileName).Wait();
        }

        public void SetTestSystem(string command, string inputValue) => Request(s =>
        {
            var (output, status) = s.TestSystem(command, inputValue);
            TestSystemDataReceived?.Invoke(command, output, status);
        });

        public void SendDeviceStatus(Modifiers modifier) => Request(s =>
        {
            switch (modifier)
            {
                case Modifiers.GetDeviceStatus:
                    DeviceStatusDataReceived?.Invoke(s.StatusNode(false), Modifiers.GetDeviceStatus, Modifiers.GetDeviceStatus, s.Time);
                    break;
                case Modifiers.SubscribeDeviceStatus:
                    s.Subscribe(this, true);
                    DeviceStatusDataReceived?.Invoke(s.StatusNode(false), Modifiers.DeviceStatusGetItem, Modifiers.SubscribeDeviceStatus, s.Time);
                    break;
                case Modifiers.UnsubscribeDeviceStatus:
                    s.Subscribe(this, false);
                    DeviceStatusDataReceived?.Invoke(s.StatusNode(false), Modifiers.UnsubscribeDeviceStatus, Modifiers.UnsubscribeDeviceStatus, s.Time);
                    break;
                default:
                    ErrorReceived?.Invoke("DeviceStatus", $"Unknown device status request {modifier}");
                    break;
            }
        });

        /// <summary>Reads a container file written by SaveMessageToFile and queues it as the next container.</summary>
        public (bool state, Error error) UploadData(string fileName)
        {
            if (ContainerMessageList == null)
            {
                return (false, new Error { Id = ErrorId.TASK_CANCELLED, Message = "Not connected with device." });
            }

            var (container, error) = ContainerFile.Read(fileName);
            if (container == null)
            {
                return (false, new Error { Id = ErrorId.FileFormatError, Message = error });
            }

            ContainerMessageList.Add(container);
            return (true, new Error());
        }

        internal void Deliver(IVsxDynamicContainer container) => ContainerMessageList?.Add(container);

        internal void Deliver(VsxLogMessage message) => LogMessageList?.Add(message);

        internal void PushStatus(XmlNode items, ulong time) => Post(() => DeviceStatusDataReceived?.Invoke(items, Modifiers.DeviceStatusGetItem, Modifiers.DeviceStatusNewItems, time));

        /// <summary>A status message sent while the firmware file is still arriving (sending not yet completed) is received at once and ends the send.</summary>
        internal void PushFirmwareStatus(string xml, TaskCompletionSource sending = null)
        {
            if (sending?.Task.IsCompleted == false)
            {
                XmlStatusDataReceived?.Invoke(xml);
                sending.SetResult();
            }
            else
            {
                Post(() => XmlStatusDataReceived?.Invoke(xml));
            }
        }

        /// <summary>The sensor ended the link (e.g. after a change of its network settings).</summary>
        internal void Dropped(string reason)
        {
            Sensor = null;
            Post(() => DisconnectReceived?.Invoke(reason));
        }

        private bool Attach(SimulatedSensor sensor)
        {
            if (sensor == null || !sensor.Attach(this))
            {
                return false;
            }

            if (Sensor != sensor)
            {
                Sensor?.Detach(this);
            }

            Sensor = sensor;
            ContainerMessageList ??= new VsxMessageList<IVsxDynamicContainer>(10, Strategy.PreferNewestMessages);
            LogMessageList ??= new VsxMessageList<VsxLogMessage>(100, Strategy.OverwriteOldestData);
            return true;
        }

        /// <summary>Hands a request to the connected sensor; the answer comes later on the receiving side. Without a link nothing answers.</summary>
        private void Request(Action<SimulatedSensor> answer)
        {
            var sensor = Sensor;
            if (sensor != null)
            {
                Post(() => answer(sensor));
            }
        }

        private void Post(Action action)
        {
            lock (_inboxLock)
            {
                _inbox = _inbox.ContinueWith(_ => action(), TaskScheduler.Default);
            }
        }
    }

    public class PFVsxFactoryVC : PFVsxFactory
    {
        /// <summary>Writes a container (or a single message) to a file that UploadData reads back.</summary>
        public static (bool state, Error error) SaveMessageToFile(string fileName, IVsxMessage message)
        {
            return ContainerFile.Write(fileName, message);
        }

        /// <summary>Writes "x y z" lines (raw * CoordinateScale + CoordinateOffset of each image) of the points whose z is valid.</summary>
        public static (bool state, Error error) Save3DPointCloudData(string fileName, VsxImageData2Message x, VsxImageData2Message y, VsxImageData2Message z)
        {
            if (x == null || y == null || z == null || x.Width != z.Width || x.Height != z.Height || y.Width != z.Width || y.Height != z.Height)
            {
                return (false, new Error { Id = ErrorId.NullParameterError, Message = "Three coordinate images of the same size are needed." });
            }

            try
            {
                using var writer = new StreamWriter(fileName);
                var images = new[] { x, y, z };
                for (var pixel = 0; pixel < z.Width * z.Height; pixel++)
                {
                    var raw = images.Select(image => BitConverter.ToInt16(image.ImageData, pixel / image.Width * image.LinePitch + 2 * (pixel % image.Width))).ToArray();
                    if (raw[2] != (short)z.InvalidDataValue)
                    {
                        writer.WriteLine(string.Join(" ", images.Select((image, i) => (raw[i] * image.CoordinateScale + image.CoordinateOffset).ToString(CultureInfo.InvariantCulture))));
                    }
                }
            }
            catch (Exception e)
            {
                return (false, new Error { Id = ErrorId.DownloadError, Message = e.Message });
            }

            return (true, new Error());
        }

        /// <summary>Reads the version from the header of a firmware file (see FirmwareFile); a file that is none is refused.</summary>
        public static (bool state, FirmwareFile message, string errorMessage) GetFirmwareInformations(string fileName)
        {
            var (file, error) = FirmwareFile.Read(fileName);
            return (file != null, file, error);
        }
    }
}
