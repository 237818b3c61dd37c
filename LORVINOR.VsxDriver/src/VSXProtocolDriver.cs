/*
 * Turns a request-and-reply device link, held in one factory object, into an async API: each
 * request method stores a fresh TaskCompletionSource in a field, sends a command through the
 * factory, then waits for either that source or a delay of WaitTimeout. The factory's events
 * complete the matching source from the device's reply. Setup runs through InitTcpDevice or
 * InitSerialDevice and then Connect, and Dispose disconnects and removes the handlers added in the
 * constructor. Parameter and status replies arrive as XML and become Parameter and StatusItem
 * objects whose values are typed by SetValueType. Firmware updates take one of two paths chosen
 * from the device's feature list and report progress through an unbounded channel. Calls of one
 * kind need to be awaited one after another, because a new call replaces the field and a reply
 * completes only the source stored there at that moment.
 */
using Newtonsoft.Json;
using LORVINOR.Foundation.Communication.Vsx;
using LORVINOR.Foundation.Communication.Vsx.Device;
using LORVINOR.Foundation.Communication.Vsx.Message;
using LORVINOR.Foundation.Protocol.Xml.Vsx;
using LORVINOR.Foundation.VsxFactory;
using LORVINOR.Types;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace LORVINOR.VsxDriver
{
    public partial class VsxProtocolDriver : IVsxProtocolDriver, IDisposable
    {
        #region private fields

        /// <summary>
        /// Collects error text during the firmware path without rescue; it is reset at the start of
        /// each such update and returned as that update's error.
        /// </summary>
        private Error _firmwareUpdateError;
        /// <summary>
        /// The single factory through which every command is sent and whose events deliver every
        /// reply; it is created in the constructor and not replaced afterwards.
        /// </summary>
        private PFVsxFactoryVC _vsxFactory;
        /// <summary>
        /// Default TCP port. GetDeviceInformation reports this constant as the device port,
        /// whatever _port holds.
        /// </summary>
        internal const int VSXPORT = 50005;
        /// <summary>
        /// Connect timeout in milliseconds: the default for Connect, the fixed value used by both
        /// reconnect methods, and the limit for each reconnect attempt after a firmware update.
        /// </summary>
        internal const int CONNECTION_TIMEOUT_MS = 1000;
        /// <summary>
        /// WaitTimeout that InitTcpDevice sets (3000 ms), also the default timeout of
        /// SendTestSystemCommand.
        /// </summary>
        internal const int DEFAULT_ETHERNET_TIMEOUT_MS = 3000;
        /// <summary>
        /// WaitTimeout that InitSerialDevice sets, so each request on a serial link may wait up to
        /// 15 seconds.
        /// </summary>
        internal const int DEFAULT_SERIAL_TIMEOUT_MS = 15000;
        /// <summary>
        /// Cache that the parameter-id overloads of GetSingleParameterValue and
        /// SetSingleParameterValue fill on first use; once it is non-empty it is not reloaded here,
        /// so a later change in the device's parameter set is not seen by these lookups.
        /// </summary>
        private List<Parameter> _parameterList;
        private string _deviceType;
        private int _port;
        /// <summary>
        /// Unbounded, so TryWrite does not have to wait; progress from both firmware paths is
        /// queued here until a reader takes it.
        /// </summary>
        private Channel<FirmwareState> _firmwareStateChannel;
        /// <summary>
        /// Each source field belongs to one request kind: the request method assigns a new source
        /// before sending, and the factory event handler completes whatever source the field holds
        /// at that moment.
        /// </summary>
        private TaskCompletionSource<(string, string, string)> _getNetworkDataTcs;
        private TaskCompletionSource<(float, Hashtable)> _getFeatureDataTcs;
        private TaskCompletionSource<XmlNode> _getSingleDataTcs;
        /// <summary>
        /// Three handlers can complete this source: GetConfigDataReceived and GetAllDataReceived
        /// pass a settings node, and AcceptDataReceived passes null.
        /// </summary>
        private TaskCompletionSource<XmlNode> _setSingleDataTcs;
        /// <summary>
        /// Completed by the disconnect event, which SetNetworkSettings treats as its
        /// acknowledgement.
        /// </summary>
        private TaskCompletionSource<string> _sendNetworkDataTcs;
        /// <summary>
        /// Written by the rescue-path status handler when a message of the error category arrives,
        /// and polled by the first wait loop of SendFirmwareWithRescue.
        /// </summary>
        private (bool state, String errorMessage) _updateFileCheck;
        /// <summary>
        /// Queue of raw XML status strings for the firmware path without rescue; it stays null
        /// until that path first runs, which is why the handlers use ?. on it.
        /// </summary>
        private Channel<string> statusDataChannel;
        private TaskCompletionSource<(string command, string outputValue, string status)> _sendTestSystemCommandTcs;
        private TaskCompletionSource<bool> _saveJobTcs;
        /// <summary>
        /// Completed with true by an accept event, or with false and the device's text by an error
        /// event.
        /// </summary>
        private TaskCompletionSource<(bool state, string msg)> _uploadParameterTcs;
        private TaskCompletionSource<bool> _saveOnSensorTcs;
        /// <summary>
        /// Completed by every full-settings message, together with the modifier that
        /// GetParameterSet compares against the one it expects.
        /// </summary>
        private TaskCompletionSource<(XmlNode settingsNode, DataModifier modifier)> _getAllDataTcs;
        /// <summary>
        /// Shared by get, subscribe and unsubscribe status requests; the status handler decides
        /// from the reply modifier whether to complete it.
        /// </summary>
        private TaskCompletionSource<(bool state, List<StatusItem>, Error error)> _getDeviceStatusDataTcs;

        #endregion
        #region public properties
        /// <summary>
        /// prüft, ob eine Verbindung zu einem Gerät besteht 
        /// </summary>
        public bool Connected
        {
            // Reads the factory's state on each access; this class keeps no copy of it.
            get => _vsxFactory.Connected;
        }
        /// <summary>
        /// Returns the channelReader for FirmwareState events. Only first reader receives all messages.
        /// </summary>
        public ChannelReader<FirmwareState> FirmwareStateChannelReader
        {
            get => _firmwareStateChannel.Reader;
        }

        /// <summary>
        /// WaitTimeout = Wartezeit auf Antwort des Geräts (in msec). 
        /// </summary>
        public int WaitTimeout { get; set; }
        /// <summary>
        /// returns the counter of missing container frames which were sent out by the sensor
        /// </summary>
        public int MissingContainerFramesCounter
        {
            // The factory's list can be null, which GetDynamicContainer treats as not connected;
            // the counter then reads 0 instead of throwing.
            get => _vsxFactory.ContainerMessageList?.MissingFrames ?? 0;
        }
        /// <summary>
        /// returns the counter of missing log messages which were sent out by the sensor
        /// </summary>
        public int MissingLogMessagesCounter
        {
            get => _vsxFactory.LogMessageList?.MissingFrames ?? 0;
        }

        /// <summary>
        /// Capacity of the container buffer as set by ResetDynamicContainerGrabber; 0 while the
        /// factory has no container list.
        /// </summary>
        public int DynamicContainerQueueSize
        {
            get => _vsxFactory.ContainerMessageList?.Capacity ?? 0;
        }

        public int NumberOfCachedContainers
        {
            // Number of containers held in the buffer right now, or 0 when there is no list.
            get => _vsxFactory.ContainerMessageList?.Count ?? 0;
        }

        public int LogMessageQueueSize
        {
            // Capacity of the log buffer as set by ResetLogMessageGrabber; 0 when there is no
            // list.
            get => _vsxFactory.LogMessageList?.Capacity ?? 0;
        }

        public Strategy ContainerGrabberStrategy
        {
            // Reports PreferNewestMessages while no list exists, the same default that
            // ResetDynamicContainerGrabber uses.
            get => _vsxFactory.ContainerMessageList?.CurrentStrategy ?? Strategy.PreferNewestMessages;
        }

        public Strategy LogGrabberStrategy
        {
            // Same fallback as the container strategy, applied to the log list.
            get => _vsxFactory.LogMessageList?.CurrentStrategy ?? Strategy.PreferNewestMessages;
        }

        #endregion

        /// <summary>
        /// fires an event when a device disconnects. Transmits the current device ip (which has disconnected) and an error message (or null if not available)
        /// </summary>
        public event Action<string, string> OnDisconnect;

        /// <summary>
        /// Raised by the status handler for replies to a subscription and for pushed new items; the
        /// scope is Get only when the message's modifier is GetDeviceStatus.
        /// </summary>
        public event Action<DeviceStatusScope, List<StatusItem>> OnDeviceStatusReceived;

        /// <summary>
        /// Creates the factory and the firmware state channel and subscribes the handlers that Dispose removes. No connection is
        /// made here: InitTcpDevice or InitSerialDevice set up the link and Connect opens it.
        /// </summary>
        public VsxProtocolDriver(string pluginName)
        {
            _deviceType = pluginName;
            _vsxFactory = new PFVsxFactoryVC();
            // WaitTimeout is not set here; the two Init methods set it. A driver built directly
            // keeps 0, so each request's delay ends at once.
            _parameterList = new List<Parameter>();
            _firmwareUpdateError = new Error();
            // Created once per driver, so progress from successive firmware updates goes to the
            // same reader.
            _firmwareStateChannel = Channel.CreateUnbounded<FirmwareState>();
            // Each handler below completes one or more pending request sources; Dispose removes
            // the same twelve handlers.
            _vsxFactory.GetAllDataReceived += _vsxFactory_GetAllDataReceived;
            _vsxFactory.GetSingleDataReceived += _vsxFactory_GetSingleDataReceived;
            _vsxFactory.AcceptDataReceived += _vsxFactory_AcceptDataReceived;
            _vsxFactory.GetNetworkReceived += _vsxFactory_GetNetworkReceived;
            _vsxFactory.VersionReceived += _vsxFactory_VersionReceived;
            _vsxFactory.TestSystemDataReceived += _vsxFactory_TestSystemDataReceived;
            _vsxFactory.SaveDataOnHddReceived += _vsxFactory_SaveDataOnHddReceived;
            _vsxFactory.SaveDataOnSensorReceived += _vsxFactory_SaveDataOnSensorReceived;
            _vsxFactory.DisconnectReceived += _vsxFactory_DisconnectReceived;
            _vsxFactory.DeviceStatusDataReceived += _vsxFactory_DeviceStatusDataReceived;
            _vsxFactory.GetConfigDataReceived += _vsxFactory_GetConfigDataReceived;
            _vsxFactory.ErrorReceived += _vsxFactory_ErrorReceived;
        }

        /// <summary>
        /// Parses an enum member name as the device writes it (exact case); a value that names no member throws.
        /// </summary>
        private static T GetEnumFromStringWithException<T>(string value) where T : struct, Enum
        {
            // Enum.TryParse also accepts digit strings, so IsDefined is what rejects a number with
            // no member: if a member has the value 2, "2" returns it, while "99" throws. A null
            // value fails TryParse and throws as well.
            if (Enum.TryParse(value, out T result) && Enum.IsDefined(typeof(T), result))
            {
                return result;
            }

            throw new ArgumentException($"'{value}' is no {typeof(T).Name}");
        }

        /// <summary>
        /// Erstellt die Liste der Geräte im Ethernet. 
        /// Bei dieser Methode werden Broadcast UDP Telegramme ausgesendet. Die vorhandenen Geräte antworten auf dieses Telegramm. Jede IP-Adresse wird 
        /// in der Liste gespeichert. 
        /// </summary>
        public static async Task<(bool state, List<Device> deviceList, Error error)> UdpDeviceList()
        {
            // The broadcast runs through a new factory on a thread-pool thread, so it needs
            // neither a connection nor an instance of this class.
            var (devices, errorMessage) = await Task.Run(() =>
            {
                PFVsxFactoryVC vsxFactory = new PFVsxFactoryVC();
                return vsxFactory.GetUdpDeviceList();
            }).ConfigureAwait(false);

            // Any message other than the empty string, null included, is reported as
            // TASK_CANCELLED; the device list found so far is still returned.
            if (errorMessage != String.Empty)
            {
                return (false, devices, new Error { Id = ErrorId.TASK_CANCELLED, Message = errorMessage });
            }
            else
            {
                return (true, devices, new Error());
            }
        }
        /// <summary>
        /// Only stores the target, and no socket is opened until Connect. TheSensor.Instance is
        /// left as it is, yet Connect picks TCP or serial from its protocol type, so Connect takes
        /// the serial branch if that still reports Serial.
        /// </summary>
        public static VsxProtocolDriver InitTcpDevice(string ipAddress, int port = VSXPORT, string pluginName = "")
        {
            return new VsxProtocolDriver(pluginName)
            {
                CurrentIpAddress = ipAddress,
                _port = port,
                WaitTimeout = DEFAULT_ETHERNET_TIMEOUT_MS,
            };
        }

        private static TheSensor.ConnectionType ConvertConnectionType(SerialConnectionType connectionType)
        {
            // Starts as RS485, so any SerialConnectionType value without a case below maps to
            // RS485.
            var connectionTypeCode = TheSensor.ConnectionType.RS485;
            switch (connectionType)
            {
                case SerialConnectionType.USB_SSI:
                    connectionTypeCode = TheSensor.ConnectionType.USB_SSI;
                    break;
                case SerialConnectionType.PROFIBUS:
                    connectionTypeCode = TheSensor.ConnectionType.PROFIBUS;
                    break;
                case SerialConnectionType.PROFINET:
                    connectionTypeCode = TheSensor.ConnectionType.PROFINET;
                    break;
                case SerialConnectionType.ETHERNET_IP:
                    connectionTypeCode = TheSensor.ConnectionType.ETHERNET_IP;
                    break;
                case SerialConnectionType.RS485:
                    connectionTypeCode = TheSensor.ConnectionType.RS485;
                    break;
                case SerialConnectionType.CANOPEN:
                    connectionTypeCode = TheSensor.ConnectionType.CANOPEN;
                    break;
            }

            return connectionTypeCode;
        }

        public static VsxProtocolDriver InitSerialDevice(string serialPort, int baudrate, string sensorType, SerialConnectionType connectionType, string pluginName = "")
        {
            var driver = new VsxProtocolDriver(pluginName);
            // Sensor type, protocol type and connection type are stored on TheSensor.Instance, not
            // on this driver; Connect later reads the protocol type back from there.
            TheSensor.Instance.Sensortype = sensorType;
            TheSensor.Instance.CurrentProtocolType = TheSensor.ProtocolType.Serial;
            var connectionTypeCode = ConvertConnectionType(connectionType);
            TheSensor.Instance.CurrentConnectionType = connectionTypeCode;

            // Only stores the link settings; the serial link is opened later when Connect calls
            // StartConnection.
            driver._vsxFactory.SetConnectionSettings(sensorType, serialPort, baudrate, "Address 0", connectionTypeCode);
            // Serial links get the longer wait of 15000 ms for each request.
            driver.WaitTimeout = DEFAULT_SERIAL_TIMEOUT_MS;
            return driver;
        }

        private void _vsxFactory_ErrorReceived(string id, string text)
        {
            // Only a pending parameter-file upload reacts to error events. The id is not read, and
            // the text becomes the upload's error message; every other pending request keeps
            // waiting until its own timeout.
            _uploadParameterTcs?.TrySetResult((false, text));
        }

        /// <summary>
        /// aktuelle IP im Falle einer TCP-Verbindung
        /// </summary>
        private string CurrentIpAddress { get; set; }

        /// <summary>
        /// bei einer TPC-Verbindung kann man mit reConnectTcpDevice ein anderes Gerät aus der Liste ansprechen (und Verbindung trennen!)
        /// die zuletzt verbundene IP-Adresse kann man mit der Methode currentIpAddress abfragen
        /// connectionTimeout = (optional) Zeitueberwachung vom Senden des Verbindungswunsches bis zum Erhalt der Bestaetigung (in msec)
        /// </summary>
        public async Task<(bool state, Error error)> Connect(int timeout = CONNECTION_TIMEOUT_MS)
        {
            if (TheSensor.Instance.CurrentProtocolType == TheSensor.ProtocolType.Serial)
            {
                // The blocking StartConnection runs on a thread-pool thread; the timeout argument
                // applies only to the TCP branch.
                var isConnected = await Task.Run(() => { return _vsxFactory.StartConnection(); }).ConfigureAwait(false);
                if (!isConnected)
                {
                    return (false, new Error { Id = ErrorId.TASK_CANCELLED, Message = "Connecting to device failed" });
                }

                // Requests the full parameter set right after connecting without waiting for it;
                // the reply comes through GetAllDataReceived and completes _getAllDataTcs if a
                // request has set it.
                _vsxFactory.GetAllParametersFromSensor();
            }
            else
            {
                // CurrentIpAddress and _port come from InitTcpDevice or ReConnectTcpDevice;
                // timeout is passed to the factory as the connect limit.
                var isConnected = await Task.Run(() => { return _vsxFactory.Connect(CurrentIpAddress, _port, timeout); }).ConfigureAwait(false);
                if (!isConnected)
                {
                    return (false, new Error { Id = ErrorId.TASK_CANCELLED, Message = "Connecting to device failed" });
                }
            }

            return (true, new Error());
        }

        /// <summary>
        /// beendet die Verbindung in jedem Falle
        /// </summary>
        public async Task<(bool state, Error error)> Disconnect()
        {
            // The disconnect is sent only while connected, and success is reported either way, so
            // the result does not show whether a link was closed.
            if (_vsxFactory.Connected)
            {
                await Task.Run(() =>
                {
                    _vsxFactory.Disconnect();
                }).ConfigureAwait(false);
            }

            return (true, new Error());
        }

        /// <summary>
        /// Beendet eine aktuelle Verbindung und baut eine neue mit dem angegebenen Gerät auf.
        /// </summary>
        public async Task<(bool state, Error error)> ReConnectTcpDevice(string ipAddress, int port = VSXPORT)
        {
            var result = await Disconnect();
            if (!result.state)
            {
                return result;
            }

            // Neue Verknüpfung anstossen
            CurrentIpAddress = ipAddress;
            // The new target is stored before connecting, so after a failed connect it remains the
            // target for a later Connect call.
            _port = port;
            // Uses the fixed connect timeout of 1000 ms; call Connect directly to use another
            // value.
            return await Connect(CONNECTION_TIMEOUT_MS);
        }

        /// <summary>
        /// Beendet eine aktuelle Verbindung und baut eine neue mit dem angegebenen Gerät auf.
        /// </summary>
        public async Task<(bool state, Error error)> ReConnectSerialDevice(string serialPort, int baudrate, SerialConnectionType connectionType)
        {
            var result = await Disconnect();
            if (!result.state)
            {
                return result;
            }

            var connectionTypeCode = ConvertConnectionType(connectionType);
            // This overload leaves out the sensor type, so the type given to InitSerialDevice
            // stays in effect; TheSensor.Instance.CurrentConnectionType is not updated here.
            _vsxFactory.SetConnectionSettings(serialPort, baudrate, connectionTypeCode);
            return await Connect(CONNECTION_TIMEOUT_MS);
        }

        #region high level commands 

        public async Task<(bool state, Device device, Error error)> GetDeviceInformation()
        {
            Device dev;
            // The parameter request must succeed first, and its error is passed on unchanged;
            // together with the network request the call can take up to twice WaitTimeout.
            var resultGetParameterList = await GetParameterList().ConfigureAwait(false);
            if (!resultGetParameterList.state)
            {
                return (false, new Device(), resultGetParameterList.error);
            }

            // The source is stored before the command is sent, so a reply that arrives before the
            // await below still completes it.
            _getNetworkDataTcs = new TaskCompletionSource<(string, string, string)>();
            _vsxFactory.GetNetworkSettings();

            // WhenAny returns whichever task finishes first, and IsCompleted then tells a reply
            // from the delay; a reply that comes later only completes a source that no one reads
            // any more.
            await Task.WhenAny(_getNetworkDataTcs.Task, Task.Delay(WaitTimeout)).ConfigureAwait(false);
            if (_getNetworkDataTcs.Task.IsCompleted)
            {
                var (ipAddress, subnetMask, gateway) = _getNetworkDataTcs.Task.Result;
                // Address, mask and gateway come from the reply; the other identity fields are
                // read from the factory's properties, and the port is the VSXPORT constant both as
                // a number and as text.
                dev = new Device(
                    _vsxFactory.PhysicalAddress,
                    VSXPORT,
                    ipAddress,
                    VSXPORT.ToString(),
                    subnetMask,
                    gateway,
                    _vsxFactory.MacAddress,
                    _vsxFactory.SensorName,
                    _vsxFactory.FirmwareVersion,
                    _vsxFactory.SensorType,
                    "VSX"
                    );
            }
            else
            {
                return (false, new Device(), new Error { Id = ErrorId.TASK_CANCELLED, Message = @"No network data received from device." });
            }

            return (true, dev, new Error());
        }

        private void _vsxFactory_GetNetworkReceived(string ipAddress, string networkMask, string gateway)
        {
            // TrySetResult leaves a completed source unchanged, so a repeated network message
            // cannot alter a result that has already been read.
            _getNetworkDataTcs?.TrySetResult((ipAddress, networkMask, gateway));
        }

        public async Task<(bool state, float version, Hashtable featureList, Error error)> GetFeatureList()
        {
            _getFeatureDataTcs = new TaskCompletionSource<(float, Hashtable)>();
            // Version and feature table come back together through VersionReceived.
            _vsxFactory.sendGetVersionMessage();

            await Task.WhenAny(_getFeatureDataTcs.Task, Task.Delay(WaitTimeout)).ConfigureAwait(false);

            if (!_getFeatureDataTcs.Task.IsCompleted)
            {
                // On timeout the version is 0 and the table is empty with capacity 0.
                return (false, 0, new Hashtable(0), new Error { Id = ErrorId.TASK_CANCELLED, Message = @"No feature data received from device." });
            }

            // Item1 is the XML version and Item2 the feature table, which SendFirmware checks for
            // the Features.RescueVersion key.
            return (true, _getFeatureDataTcs.Task.Result.Item1, _getFeatureDataTcs.Task.Result.Item2, new Error());
        }

        private void _vsxFactory_VersionReceived(float xmlVersion, Hashtable featureList)
        {
            _getFeatureDataTcs?.TrySetResult((xmlVersion, featureList));
        }

        public async Task<(bool state, List<Parameter> parameterSet, Error error)> GetParameterList()
        {
            // Sends a plain parameter read; the result is not stored in _parameterList, which only
            // the parameter-id overloads fill.
            return await GetParameterSet(Modifiers.ScopeConfiguration);
        }

        public async Task<(bool state, object value, Error error)> GetSingleParameterValue(Parameter parameter)
        {
            if (parameter == null)
            {
                // Every failure in this family of methods returns the boxed int 0 as its value, so
                // check state rather than the value.
                return (false, 0, new Error { Id = ErrorId.NullParameterError, Message = @"Parameter is NULL" });
            }

            // The four identifiers read from the Parameter are the ones CreateParameter fills from
            // a settings reply.
            return await GetSingleParameterValue(parameter.SettingsVersion, parameter.ConfigVersion, parameter.ConfigId, parameter.ParameterId).ConfigureAwait(false);
        }

        public async Task<(bool state, object value, Error error)> GetSingleParameterValue(string parameterId)
        {
            // The list is loaded only while it is empty; a failed load returns its error and
            // leaves the cache empty, so the next call tries again.
            if (_parameterList.Count == 0)
            {
                var resultGetParameterList = await GetParameterList().ConfigureAwait(false);
                if (resultGetParameterList.state)
                {
                    this._parameterList = resultGetParameterList.parameterSet;
                }
                else
                {
                    return (false, 0, resultGetParameterList.error);
                }
            }

            // One parameter id can appear in more than one configuration, so more than one match
            // is refused; use the Parameter overload to pick one of them.
            var paramList = _parameterList.Where(s => s.ParameterId == parameterId).ToList();
            if (paramList.Count == 0)
            {
                return (false, 0, new Error { Id = ErrorId.NullParameterError, Message = @"Parameter not found" });
            }
            else if (paramList.Count > 1)
            {
                return (false, 0, new Error { Id = ErrorId.NullParameterError, Message = @"More than one parameter with parameter id " + parameterId + " found" });
            }

            return await GetSingleParameterValue(paramList[0]).ConfigureAwait(false);
        }

        public async Task<(bool state, object value, Error error)> GetSingleParameterValue(ushort settingsVersion, ushort configVersion, string configId, string parameterId)
        {
            _getSingleDataTcs = new TaskCompletionSource<XmlNode>();
            // The request names settings version, configuration version, configuration id and
            // parameter id; the reply comes through GetSingleDataReceived.
            _vsxFactory.GetSpecificSingleParameter(settingsVersion, configVersion, configId, parameterId);

            await Task.WhenAny(_getSingleDataTcs.Task, Task.Delay(WaitTimeout)).ConfigureAwait(false);

            if (!_getSingleDataTcs.Task.IsCompleted)
            {
                return (false, 0, new Error { Id = ErrorId.TASK_CANCELLED, Message = @"Did not receive parameter version " + configVersion + " with configId " + configId + " and parameterId " + parameterId });
            }

            XmlNode parameterNode;
            try
            {
                // XPath lookup by id within the returned node. If nothing matches, parameterNode
                // is null and an error is returned below.
                parameterNode = _getSingleDataTcs.Task.Result.SelectSingleNode(string.Format(@"//{0}[@{1}='{2}']", Elements.Parameter, Attributes.Id, parameterId));
            }
            catch (Exception e)
            {
                // A parameter id that contains a single quote makes the XPath expression invalid
                // and ends up here, as does a null reply node. For the id Gain the expression is
                // //Parameter[@Id='Gain'].
                return (false, 0, new Error { Id = ErrorId.NullParameterError, Message = @"Error parsing received parameter value version " + configVersion + " with configId " + configId + " and parameterId " + parameterId + ": " + e.Message });
            }

            if (parameterNode == null)
            {
                return (false, 0, new Error { Id = ErrorId.NullParameterError, Message = @"Received no parameter version " + configVersion + " with configId " + configId + " and parameterId " + parameterId });
            }

            // Format and Value are read outside the try, so a missing attribute, an unknown format
            // name or a value that cannot be converted throws to the caller instead of returning a
            // failure tuple.
            var valueType = GetEnumFromStringWithException<ValueTypes>(parameterNode.Attributes[Attributes.Format.ToString()].Value);
            var value = parameterNode.Attributes[Attributes.Value.ToString()].Value;
            // Example: format Single with value 0.5 gives the boxed float 0.5f; format Boolean
            // with value 1 gives true.
            var valueWithType = SetValueType(valueType, value);
            return (true, valueWithType, new Error());
        }

        private void _vsxFactory_GetSingleDataReceived(XmlNode singleNode)
        {
            _getSingleDataTcs?.TrySetResult(singleNode);
        }

        private void _vsxFactory_GetConfigDataReceived(XmlNode settingConfiguration)
        {
            // Configuration replies go to the single-value write, which parses them as a settings
            // node.
            _setSingleDataTcs?.TrySetResult(settingConfiguration);
        }

        public async Task<(bool state, List<Parameter> parameterSet, Error error)> SetSingleParameterValue(Parameter parameter, object value)
        {
            if (parameter == null)
            {
                return (false, null, new Error { Id = ErrorId.NullParameterError, Message = @"Parameter is NULL" });
            }

            // The value becomes text here, so a bool reaches the versioned overload as True or
            // False and is then mapped to 1 or 0.
            return await SetSingleParameterValue(parameter.SettingsVersion, parameter.ConfigVersion, parameter.ConfigId, parameter.ParameterId, value?.ToString()).ConfigureAwait(false);
        }

        public async Task<(bool state, List<Parameter> parameterSet, Error error)> SetSingleParameterValue(string parameterId, object value)
        {
            // Same cache rule as the getter: loaded once while empty, and a failed load leaves it
            // empty.
            if (_parameterList.Count == 0)
            {
                var resultGetParameterList = await GetParameterList().ConfigureAwait(false);
                if (resultGetParameterList.state)
                {
                    this._parameterList = resultGetParameterList.parameterSet;
                }
                else
                {
                    return (false, null, resultGetParameterList.error);
                }
            }

            var paramList = _parameterList.Where(s => s.ParameterId == parameterId).ToList();
            if (paramList.Count == 0)
            {
                return (false, null, new Error { Id = ErrorId.NullParameterError, Message = @"Parameter not found" });
            }
            else if (paramList.Count > 1)
            {
                return (false, null, new Error { Id = ErrorId.NullParameterError, Message = @"More than one parameter with parameter id " + parameterId + " found" });
            }

            return await SetSingleParameterValue(paramList[0], value).ConfigureAwait(false);
        }

        public async Task<(bool state, List<Parameter> parameterSet, Error error)> SetSingleParameterValue(ushort settingsVersion, ushort configVersion, string configId, string parameterId, object value)
        {
            // Parameter Boolean 1 und 0 statt true und false
            if (value?.ToString() == "true" || value?.ToString() == "True")
            {
                // Only the exact spellings true and True map to 1, and false and False to 0; TRUE
                // is sent unchanged. Example: a bool true arrives as the string True and is sent
                // as 1.
                value = "1";
            }

            if (value?.ToString() == "false" || value?.ToString() == "False")
            {
                value = "0";
            }

            // Any of three replies ends the wait: an accept without data, a configuration message
            // or a full-settings message.
            _setSingleDataTcs = new TaskCompletionSource<XmlNode>();
            _vsxFactory.setSingleData(settingsVersion.ToString(), configVersion.ToString(), configId, parameterId, value?.ToString());

            await Task.WhenAny(_setSingleDataTcs.Task, Task.Delay(WaitTimeout)).ConfigureAwait(false);

            if (!_setSingleDataTcs.Task.IsCompleted)
            {
                return (false, null, new Error { Id = ErrorId.TASK_CANCELLED, Message = $"Set single parameter version {configVersion} with configId {configId} and parameterId {parameterId} failed: no response from device" });
            }

            // A null node means the device only accepted the value; the method then succeeds with
            // an empty list.
            var settingsNode = _setSingleDataTcs.Task.Result;
            List<Parameter> receivedParameterList = new List<Parameter>();
            if (settingsNode != null)
            {
                try
                {
                    // Each child of the settings node is one configuration, and its Parameter
                    // descendants become Parameter objects that carry the configuration id and
                    // both versions.
                    foreach (XmlNode configNode in settingsNode.ChildNodes)
                    {
                        using (XmlReader xmlReader = new XmlNodeReader(configNode))
                        {
                            receivedParameterList.AddRange(XDocument.Load(xmlReader).Descendants(Elements.Parameter.ToString()).Select(r => CreateParameter(settingsNode, configNode, r)).ToList());
                        }
                    }
                }
                catch (Exception e)
                {
                    // Parameters parsed before the failure are returned together with the error.
                    return (false, receivedParameterList, new Error { Id = ErrorId.NullParameterError, Message = e.Message });
                }
            }

            return (true, receivedParameterList, new Error());
        }

        private void _vsxFactory_AcceptDataReceived()
        {
            // An accept completes both the single-value write and the parameter-file upload;
            // TrySetResult and ?. leave a field that is null or already completed unchanged.
            _setSingleDataTcs?.TrySetResult(null);
            _uploadParameterTcs?.TrySetResult((true, string.Empty));
        }

        /// <summary>
        /// new IP-Address: bei Geräten mit W-LAN wird die ferne IP-Adresse als klassische IP-Adress übermittelt (Bytefolge exakt als erhalten, Bytes dabei als Unsigned Integer).
        /// Warnung: die Änderung der IP-Adresse sollten Sie natürlich nicht im W-LAN vornehmen, dort ist eine Verbindung nicht absehbar, jedenfalls nicht aus der Ferne.
        /// Muss an der Lichtschranke manuell und von Hand geändert werden.
        /// </summary>
        /// <param name="ipAddress">the new ip address * e.g. "192.168.0.100" </param>
        /// <param name="networkMask">the new network mask * e.g. "255.255.255.0" </param>
        /// <param name="gateway">the new gateway * e.g. "192.168.0.1" </param>
        public async Task<(bool state, Error error)> SetNetworkSettings(string ipAddress, string networkMask, string gateway)
        {
            // The acknowledgement is the device's disconnect event, which completes this source
            // and also raises OnDisconnect; the error text it carries is not read here.
            _sendNetworkDataTcs = new TaskCompletionSource<string>();
            _vsxFactory.SetNetworkSettings(ipAddress, networkMask, gateway);

            await Task.WhenAny(_sendNetworkDataTcs.Task, Task.Delay(WaitTimeout)).ConfigureAwait(false);

            if (!_sendNetworkDataTcs.Task.IsCompleted)
            {
                return (false, new Error { Id = ErrorId.TASK_CANCELLED, Message = "No ack from device received" });
            }
            else
            {
                return (true, new Error());
            }
        }

        /// <summary>
        /// Sends through a new factory without a connection, and the device is picked by its MAC
        /// address; success is reported as soon as the call returns, without waiting for any reply.
        /// </summary>
        public static async Task<(bool state, Error error)> SetNetworkSettingsViaUdp(string macAddress, string ipAddress, string networkMask, string gateway)
        {
            await Task.Run(() =>
            {
                var vsxFactory = new PFVsxFactoryVC();
                vsxFactory.SetNetworkSettingsUdp(ipAddress, networkMask, gateway, macAddress);
            }).ConfigureAwait(false);

            return (true, new Error());
        }

        private void _vsxFactory_DisconnectReceived(string errorMessage)
        {
            // Completes a pending network-settings request first, then tells subscribers which
            // address was lost.
            _sendNetworkDataTcs?.TrySetResult(errorMessage);
            OnDisconnect?.Invoke(CurrentIpAddress, errorMessage);
        }

        /// <summary>
        /// sends a firmware or appdata file to the device, the progress is reported via FirmwareStateChannelReader
        /// </summary>
        public async Task<(bool state, Error error)> SendFirmware(string filename)
        {
            // Written before the device is asked anything, so a reader sees activity even if the
            // feature request then times out.
            _firmwareStateChannel.Writer.TryWrite(new FirmwareState(0, "Checking device"));
            var resultGetFeaturelist = await GetFeatureList().ConfigureAwait(false);
            if (!resultGetFeaturelist.state)
            {
                return (false, new Error { Id = ErrorId.TASK_CANCELLED, Message = @"No feature data received from device." });
            }

            var rescueVersion = string.Empty;
            // Hashtable.Contains checks the key; without that key the rescue version stays empty
            // and the path without rescue is taken.
            if (resultGetFeaturelist.featureList.Contains(Features.RescueVersion))
            {
                rescueVersion = resultGetFeaturelist.featureList[Features.RescueVersion].ToString();
            }

            // The choice rests only on an exact match with this literal; any other value, an empty
            // one included, goes to SendFirmwareWithoutRescue.
            if (rescueVersion == @"WWWWW")
            {
                return await SendFirmwareWithRescue(filename);
            }

            return await SendFirmwareWithoutRescue(filename);
        }

        private async Task<(bool state, Error error)> SendFirmwareWithRescue(string filename)
        {
            // Times in seconds; each wait loop below ticks once per second, so these are also loop
            // counts.
            var _minBootTimeS = 10;
            var _maxBootTimeS = 180;
            // sensors need more time for flashing required after uploading large files
            var _largeFileOffsetS = 120;

            // Cleared before sending, so an error left from an earlier update cannot stop this
            // one.
            _updateFileCheck = (true, string.Empty);
            _vsxFactory.XmlStatusDataReceived += _vsxFactory_XmlStatusDataReceived;
            // Detached while the file is sent, so an expected drop of the link neither raises
            // OnDisconnect nor completes a network-settings wait; it is attached again after the
            // first wait loop.
            _vsxFactory.DisconnectReceived -= _vsxFactory_DisconnectReceived;

            _firmwareStateChannel.Writer.TryWrite(new FirmwareState(0, "Sending firmware file"));
            // sendFirmwareupdate blocks, so it runs on a thread-pool thread.
            await Task.Run(() =>
              {
                  _vsxFactory.sendFirmwareupdate(filename);
              }).ConfigureAwait(false);

            // sensor can disconnect during flashing
            // wait up to maximum boot time
            var counter = 0;
            // Ends when the link drops, an error status arrives, or 180 passes have run.
            // Task.Delay(1000).Wait() blocks the current thread for each second, here and in every
            // later wait of this method.
            while (Connected && counter < _maxBootTimeS && _updateFileCheck.state)
            {
                Task.Delay(1000).Wait(); counter++;
            }

            _vsxFactory.XmlStatusDataReceived -= _vsxFactory_XmlStatusDataReceived;
            _vsxFactory.DisconnectReceived += _vsxFactory_DisconnectReceived;

            // An error status takes precedence over the other reasons the loop can end.
            if (!_updateFileCheck.state)
            {
                return (false, new Error { Id = ErrorId.UpdateError, Message = _updateFileCheck.errorMessage });
            }

            // The counter equals the limit only when the loop ran all 180 passes without the link
            // dropping earlier.
            if (counter == _maxBootTimeS)
            {
                return (false, new Error { Id = ErrorId.UpdateError, Message = $"Device did not restart within {_maxBootTimeS} seconds." });
            }

            _firmwareStateChannel.Writer.TryWrite(new FirmwareState(0, "Firmware file sent, waiting for device to flash file"));
            // Wait at least min boot time
            Task.Delay(_minBootTimeS * 1000).Wait();

            try
            {
                // sensors need more time for flashing required after uploading large files
                var fileInfo = new FileInfo(filename);
                // Example: a file of 50000 bytes raises the limit from 180 to 300 seconds for the
                // loops below, while one of 10000 bytes or less keeps 180; if the file cannot be
                // read, the limit stays 180.
                if (fileInfo.Length > 10000)
                {
                    _maxBootTimeS += _largeFileOffsetS;
                }
            }
            catch
            {
                // catch exceptions in error handling to prevent error handling code from breaking a functional program
            }

            // Waiting for and evaluating the HTTP messages of the device:
            var vsxHttpClient = ClientFactory.CreateHttpClient() as VsxHttpClient;
            // The as cast gives null for any other client type, which ends the update with an
            // error.
            if (vsxHttpClient == null)
            {
                return (false, new Error { Id = ErrorId.UpdateError, Message = "Client is no HTTP client." });
            }

            (bool state, FirmwareState content, string lastMessage) httpResult = (false, new FirmwareState(), string.Empty);
            counter = 0;
            // Polls once a second up to the limit; the first message with state true is forwarded
            // and ends the loop.
            while (counter++ < _maxBootTimeS)
            {
                Task.Delay(1000).Wait();
                httpResult = vsxHttpClient.GetHttpMessage(CurrentIpAddress);
                if (httpResult.state)
                {
                    _firmwareStateChannel.Writer.TryWrite(new FirmwareState(0, "Flashing file"));
                    _firmwareStateChannel.Writer.TryWrite(httpResult.content);
                    break;
                }
            }

            // only if state is okay (and counter < _maxBootTimeS)
            if (!httpResult.state)
            {
                return (false, new Error { Id = ErrorId.UpdateError, Message = $"HTTP client did not start within {_maxBootTimeS} seconds." });
            }

            // wait for HTTP Client to finish
            while (httpResult.state)
            {
                // Runs until a poll returns state false, and is not bounded by _maxBootTimeS;
                // every message before that is forwarded as progress.
                Task.Delay(1000).Wait();
                httpResult = vsxHttpClient.GetHttpMessage(CurrentIpAddress);
                if (httpResult.state)
                {
                    _firmwareStateChannel.Writer.TryWrite(httpResult.content);
                }
            }
            // HTTP client finished

            _firmwareStateChannel.Writer.TryWrite(new FirmwareState(0, "Flashing file finished, rebooting device"));

            // sensor disconnects for reboot after successfull flashing of firmware
            // wait minimum boot time
            Task.Delay(_minBootTimeS * 1000).Wait();

            // poll every second to reconnect sensor after reboot
            var connectionResult = (state: false, error: new Error());
            for (var i = 0; i < _maxBootTimeS; i++)
            {
                // The delay comes before each attempt, so the first try starts at least 11 seconds
                // after flashing ended, and each attempt waits up to 1000 ms.
                Task.Delay(1000).Wait();

                connectionResult = await Connect(CONNECTION_TIMEOUT_MS);

                if (connectionResult.state)
                {
                    break;
                }
            }

            if (!connectionResult.state)
            {
                return (false, new Error { Id = ErrorId.UpdateError, Message = $"Device did not reboot within {_maxBootTimeS} seconds." });
            }

            // report sucess for update
            _firmwareStateChannel.Writer.TryWrite(new FirmwareState(3, "Firmware update finished", 0, 3));

            // Returns the successful Connect tuple, whose error is a fresh Error.
            return connectionResult;
        }

        private void _vsxFactory_XmlStatusDataReceived(string xmlMessage)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, loading the message does not fetch external resources that it
                // names.
                doc.XmlResolver = null;
                doc.LoadXml(xmlMessage);
                var messageElement = doc.FirstChild as XmlElement;
                // Compares the Category attribute with the name of the Error member; a message
                // without that attribute, or whose first node is not an element, throws and is
                // ignored by the catch.
                if (messageElement.Attributes[Attributes.Category.ToString()].Value == LogMessageTypes.Error.ToString())
                {
                    // The wait loop stops as soon as state is false; a later error message only
                    // replaces the text.
                    _updateFileCheck = (false, errorMessage: messageElement.InnerText);
                }
            }
            catch
            {
                // catch exceptions in error handling to prevent error handling code from breaking a functional program
            }
        }

        private async Task<(bool state, Error error)> SendFirmwareWithoutRescue(string filename)
        {
            // The event handlers queue each status in the channel, and each loop pass takes the
            // next one, so a status that arrives during the send or between two passes waits there.
            statusDataChannel = Channel.CreateUnbounded<string>();
            // A fresh Error for each update, so text from an earlier run is not carried over.
            _firmwareUpdateError = new Error();
            _vsxFactory.XmlStatusDataReceived += _vsxFactory_FwWithoutRescueStatusDataReceived;
            _vsxFactory.InvalidVsxDataReceived += _vsxFactory_InvalidVsxDataReceived;

            // Sent on the calling thread; statuses raised while it runs are already queued in the
            // channel.
            _vsxFactory.sendFirmwareupdate(filename);

            StatusMessage statusMessageObject = null;

            while (true)
            {
                var statusData = statusDataChannel.Reader.ReadAsync().AsTask();
                // Each status must arrive within 300000 ms, five minutes, of the read starting, or
                // the loop ends as a timeout.
                await Task.WhenAny(statusData, Task.Delay(300000)).ConfigureAwait(false);

                if (statusData.IsCompleted)
                {
                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.XmlResolver = null;
                        doc.LoadXml(statusData.Result);
                        var messageElement = doc.FirstChild as XmlElement;
                        // Enum.Parse throws on a State value that is neither a member name nor a
                        // number; the catch then appends the message and the loop goes on.
                        statusMessageObject = new StatusMessage()
                        {
                            Device = messageElement.GetAttribute("Device"),
                            Product = messageElement.GetAttribute("Product"),
                            Version = messageElement.GetAttribute("Version"),
                            Category = messageElement.GetAttribute("Category"),
                            Type = messageElement.GetAttribute("Type"),
                            Progress = messageElement.InnerText,
                            CurrentState = (StatusMessage.State)Enum.Parse(typeof(StatusMessage.State), messageElement.GetAttribute("State"))
                        };

                        // Progress is sent as the numeric state together with the message's inner
                        // text.
                        _firmwareStateChannel.Writer.TryWrite(new FirmwareState((int)statusMessageObject?.CurrentState, statusMessageObject?.Progress));
                    }
                    catch (Exception e)
                    {
                        // After a parse failure statusMessageObject keeps the last status that
                        // parsed, so the exit check below uses that one.
                        _firmwareUpdateError.Message += e.Message;
                    }

                    // Only OK and ERROR end the loop; any other state keeps it reading.
                    if (statusMessageObject?.CurrentState == StatusMessage.State.OK ||
                        statusMessageObject?.CurrentState == StatusMessage.State.ERROR)
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }
            }

            _vsxFactory.XmlStatusDataReceived -= _vsxFactory_FwWithoutRescueStatusDataReceived;
            _vsxFactory.InvalidVsxDataReceived -= _vsxFactory_InvalidVsxDataReceived;
            // Success requires a final OK; ERROR, a timeout, or no status parsed at all returns
            // FileFormatError with whatever text was collected.
            if (statusMessageObject?.CurrentState == StatusMessage.State.OK)
            {
                // Even on success the returned error may carry text appended from invalid data or
                // parse failures.
                return (true, _firmwareUpdateError);
            }
            else
            {
                _firmwareUpdateError.Id = ErrorId.FileFormatError;
                return (false, _firmwareUpdateError);
            }
        }

        /// <summary>
        /// Invalid data is still queued with the raw XML, so the loop can try to parse it.
        /// The error text is appended to the update error.
        /// </summary>
        private void _vsxFactory_InvalidVsxDataReceived(string errorMessage, string xmlData)
        {
            _firmwareUpdateError.Message += errorMessage;
            statusDataChannel?.Writer.TryWrite(xmlData);
        }

        private void _vsxFactory_FwWithoutRescueStatusDataReceived(string xmlMessage)
        {
            // The ?. guard covers events that arrive before the first update without rescue has
            // created the channel.
            statusDataChannel?.Writer.TryWrite(xmlMessage);
        }

        /// <summary>
        /// sendet das gewünschte Test-Kommando an das Gerät
        /// </summary>
        public async Task<(bool state, string command, string outputValue, string status, Error error)> SendTestSystemCommand(string command, string inputValue, int timeout = DEFAULT_ETHERNET_TIMEOUT_MS)
        {
            _sendTestSystemCommandTcs = new TaskCompletionSource<(string command, string outputValue, string status)>();

            _vsxFactory.SetTestSystem(command, inputValue);

            // Uses the timeout argument, not WaitTimeout, so serial drivers also wait 3000 ms here
            // unless the caller passes more.
            await Task.WhenAny(_sendTestSystemCommandTcs.Task, Task.Delay(timeout)).ConfigureAwait(false);

            if (!_sendTestSystemCommandTcs.Task.IsCompleted)
            {
                return (false, string.Empty, string.Empty, string.Empty, new Error { Id = ErrorId.TASK_CANCELLED, Message = "No test system result received within timeout time." });
            }

            // Command and status are returned as the device reported them.
            var (commandResult, outputValue, statusResult) = _sendTestSystemCommandTcs.Task.Result;

            return (true, commandResult, outputValue, statusResult, new Error());
        }

        private void _vsxFactory_TestSystemDataReceived(string command, string outputValue, string status)
        {
            _sendTestSystemCommandTcs?.TrySetResult((command, outputValue, status));
        }

        /// <summary>
        /// saves the restricted parameter set of the device to a file
        /// </summary>
        public async Task<(bool state, Error error)> DownloadParameterSet(string destinationFileName)
        {
            _saveJobTcs = new TaskCompletionSource<bool>();
            // Passes the destination name and the argument 4 to the factory; completion comes from
            // the save-on-disk event.
            _vsxFactory.SaveSettingsRestrictedToFile(destinationFileName, 4);

            await Task.WhenAny(_saveJobTcs.Task, Task.Delay(WaitTimeout)).ConfigureAwait(false);

            if (!_saveJobTcs.Task.IsCompleted)
            {
                // A timeout is the only failure reported, because the event carries no status.
                return (false, new Error { Id = ErrorId.DownloadError, Message = "Save file failed." });
            }

            return (true, new Error());
        }

        private void _vsxFactory_SaveDataOnHddReceived()
        {
            _saveJobTcs?.TrySetResult(true);
        }

        /// <summary>
        /// uploads a parameter set file to the device
        /// </summary>
        public async Task<(bool state, Error error)> UploadParameterSet(string sourceFileName)
        {
            // Stored before SetAllParameters runs, so an accept or error raised during that call
            // still completes it.
            _uploadParameterTcs = new TaskCompletionSource<(bool state, string msg)>();
            // A false return ends the call at once, with the same message as a timeout.
            if (!_vsxFactory.SetAllParameters(sourceFileName))
            {
                return (false, new Error { Id = ErrorId.TASK_CANCELLED, Message = "No accept data received from device." });
            }

            await Task.WhenAny(_uploadParameterTcs.Task, Task.Delay(WaitTimeout)).ConfigureAwait(false);

            var result = _uploadParameterTcs.Task;
            if (!result.IsCompleted)
            {
                return (false, new Error { Id = ErrorId.TASK_CANCELLED, Message = "No accept data received from device." });
            }

            // An error event sets state to false, and its text becomes the message.
            if (result.Result.state)
            {
                return (true, new Error());
            }
            else
            {
                return (false, new Error { Id = ErrorId.TASK_CANCELLED, Message = result.Result.msg });
            }
        }

        /// <summary>
        /// uploads a parameter set on the sensor 
        /// </summary>
        public async Task<(bool state, Error error)> UploadParameterSet(List<Parameter> parameterSet)
        {
            // A null or empty list counts as success and nothing is sent.
            if (parameterSet == null || parameterSet.Count == 0)
            {
                return (true, new Error());
            }

            var resultCreateXml = CreateXmlFromParameterList(parameterSet);
            if (!resultCreateXml.state)
            {
                return (false, resultCreateXml.error);
            }

            _getAllDataTcs = new TaskCompletionSource<(XmlNode, DataModifier)>();
            // The XML is sent as text and then a full parameter read follows; the reply to that
            // read ends the wait, whatever its modifier.
            _vsxFactory.sendXmlCommand(resultCreateXml.parameterListElement.ToString());
            _vsxFactory.GetAllParametersFromSensor();

            await Task.WhenAny(_getAllDataTcs.Task, Task.Delay(WaitTimeout)).ConfigureAwait(false);

            if (!_getAllDataTcs.Task.IsCompleted)
            {
                return (false, new Error { Id = ErrorId.TASK_CANCELLED, Message = "Not all parameter received" });
            }

            // The received settings are neither parsed nor compared with the list that was sent.
            return (true, new Error());
        }

        public async Task<(bool state, Error error)> SaveParameterSetOnDevice()
        {
            _saveOnSensorTcs = new TaskCompletionSource<bool>();
            _vsxFactory.SaveSensorSettings();

            await Task.WhenAny(_saveOnSensorTcs.Task, Task.Delay(WaitTimeout)).ConfigureAwait(false);

            if (!_saveOnSensorTcs.Task.IsCompleted)
            {
                return (false, new Error { Id = ErrorId.TASK_CANCELLED, Message = "Save parameterSet failed." });
            }

            return (true, new Error());
        }

        private void _vsxFactory_SaveDataOnSensorReceived()
        {
            _saveOnSensorTcs?.TrySetResult(true);
        }

        public async Task<(bool state, List<Parameter> parameterSet, Error error)> LoadParameterSetOnDevice()
        {
            // GetParameterSet accepts the reply only when its modifier is LoadSettingsFromSensor.
            return await GetParameterSet(Modifiers.LoadDataOnSensor);
        }

        public async Task<(bool state, List<Parameter> parameterSet, Error error)> LoadDefaultParameterSetOnDevice()
        {
            // GetParameterSet accepts the reply only when its modifier is SetSensorToFactory.
            return await GetParameterSet(Modifiers.LoadFactorySettings);
        }

        /// <summary>
        /// sets the size size of the dynamic container queue, clears it (e.g. warmstart) and sets the strategy 
        /// </summary>
        public void ResetDynamicContainerGrabber(int bufferSize, Strategy strategy = Strategy.PreferNewestMessages)
        {
            // Does nothing while the factory has no container list.
            _vsxFactory.ContainerMessageList?.Reset(bufferSize, strategy);
        }

        public async Task<(bool state, IVsxDynamicContainer container, int missingFrames, Error error)> GetDynamicContainer(int timeoutMs = -1, CancellationTokenSource cts = null)
        {
            if (_vsxFactory.ContainerMessageList == null)
            {
                // The counter reads 0 here, because the list is null.
                return (false, null, MissingContainerFramesCounter, new Error { Id = ErrorId.TASK_CANCELLED, Message = "Not connected with device." });
            }

            // GetElement blocks, so it runs on a thread-pool thread; the default timeout of -1 and
            // the token source are passed through unchanged.
            var resultGetDynamicMessage = await Task.Run(() => _vsxFactory.ContainerMessageList.GetElement(timeoutMs, cts));
            if (resultGetDynamicMessage.state)
            {
                return (true, resultGetDynamicMessage.element, MissingContainerFramesCounter, new Error());
            }
            else
            {
                // Any false from GetElement, whether from its timeout or from the token, is
                // reported as a read timeout.
                return (false, null, MissingContainerFramesCounter, new Error { Id = ErrorId.ReadTimeoutError, Message = "Reader timeout." });
            }
        }

        public IVsxDynamicContainer GetCachedContainer(int pos)
        {
            // Reads the buffer without the null check the other container members use, so it needs
            // a factory that has a container list.
            return _vsxFactory.ContainerMessageList.GetElementAt(pos);
        }

        public void ResetLogMessageGrabber(int bufferSize, int typeMask, Strategy strategy = Strategy.PreferNewestMessages)
        {
            // Does nothing while the factory has no log list.
            _vsxFactory.LogMessageList?.Reset(bufferSize, strategy);
        }

        public async Task<(bool state, VsxLogMessage logMessage, int missingFrames, Error error)> GetLogMessage(int timeoutMs = -1, CancellationTokenSource cts = null)
        {
            if (_vsxFactory.LogMessageList == null)
            {
                return (false, null, MissingLogMessagesCounter, new Error { Id = ErrorId.TASK_CANCELLED, Message = "Not connected with device." });
            }

            // block in seperate thread, GetElement is blocking 
            var resultGetLogMessage = await Task.Run(() => _vsxFactory.LogMessageList.GetElement(timeoutMs, cts));
            if (resultGetLogMessage.state)
            {
                return (true, resultGetLogMessage.element, MissingLogMessagesCounter, new Error());
            }
            else
            {
                return (false, null, MissingLogMessagesCounter, new Error { Id = ErrorId.ReadTimeoutError, Message = "Reader timeout." });
            }
        }

        /// <summary>
        /// Uploads the data of a file to the device.
        /// </summary>
        public async Task<(bool state, Error error)> UploadData(string filename)
        {
            return await Task.Run(() =>
            {
                // The factory's own result tuple is returned as it is.
                return _vsxFactory.UploadData(filename);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Only for debug purposes
        /// Sends an XML message to the device.
        /// </summary>
        public async Task<(bool state, Error error)> SendXmlDataMessage(string xml)
        {
            // Success is reported once the command has been handed over; no reply is awaited.
            await Task.Run(() => { _vsxFactory.sendXmlCommand(xml); }).ConfigureAwait(false);
            return (true, new Error());
        }

        public async Task<(bool state, List<StatusItem> statusItems, Error error)> GetAllDeviceStatusData()
        {
            // Only GetDeviceStatus and SubscribeDeviceStatus pass the command check in
            // GetDeviceStatusItemSet.
            return await GetDeviceStatusItemSet(Modifiers.GetDeviceStatus);
        }

        public async Task<(bool state, Error error)> SubscribeToDeviceStatusData()
        {
            // The first status list that comes with the subscription is dropped; later pushes
            // arrive through OnDeviceStatusReceived.
            var getResult = await GetDeviceStatusItemSet(Modifiers.SubscribeDeviceStatus);
            return (getResult.state, getResult.error);
        }

        public async Task<(bool state, Error error)> UnsubscribeToDeviceStatusData()
        {
            // Uses the shared status source, which the handler completes with an empty list when a
            // message has the UnsubscribeDeviceStatus modifier.
            _getDeviceStatusDataTcs = new TaskCompletionSource<(bool state, List<StatusItem>, Error error)>();
            _vsxFactory.SendDeviceStatus(Modifiers.UnsubscribeDeviceStatus);

            await Task.WhenAny(_getDeviceStatusDataTcs.Task, Task.Delay(WaitTimeout)).ConfigureAwait(false);

            // Only state and error of the reply are returned; a timeout gives UpdateError.
            return _getDeviceStatusDataTcs.Task.IsCompleted ? (_getDeviceStatusDataTcs.Task.Result.state, _getDeviceStatusDataTcs.Task.Result.error) : (false, new Error { Id = ErrorId.UpdateError, Message = "No response from device received" });
        }

        #region static image processing

        /// <summary>
        /// saves a message to a disk file - uses filename extension to distinguish different file formats. 
        /// Possible file formats are: .ply, .xyz, .json, .txt (old SenseLab format) or .vsxz (SenseLab VSX format)
        /// </summary>
        public static (bool state, Error error) SaveData(string filename, IVsxMessage message)
        {
            // The factory method chooses the file format from the extension.
            return PFVsxFactoryVC.SaveMessageToFile(filename, message);
        }

        /// <summary>
        /// Save old SenseLab 3D data in *.xyz format
        /// </summary>
        public static (bool state, Error error) Save3DPointCloudData(string filename, VsxImageData2Message x, VsxImageData2Message y, VsxImageData2Message z)
        {
            return PFVsxFactoryVC.Save3DPointCloudData(filename, x, y, z);
        }

        /// <summary>
        /// Returns the firmware version of an appdata or firmware file
        /// </summary>
        /// <param name="filename">Path to an appdata or firmware file</param>
        public static (bool state, FirmwareVersion version, Error error) GetFirmwareVersion(string filename)
        {
            // Reads the version from the file itself; no device connection is used.
            var resultGetFirmwareVersion = PFVsxFactoryVC.GetFirmwareInformations(filename);

            if (!resultGetFirmwareVersion.state)
            {
                return (false, null, new Error { Id = ErrorId.FileFormatError, Message = resultGetFirmwareVersion.errorMessage });
            }

            var version = new FirmwareVersion()
            {
                Build = resultGetFirmwareVersion.message.VersionBuild,
                Major = resultGetFirmwareVersion.message.VersionMajor,
                Minor = resultGetFirmwareVersion.message.VersionMinor,
                Revision = resultGetFirmwareVersion.message.VersionRevision
            };

            return (true, version, new Error());
        }
        #endregion
        #endregion
        #region private helper methods
        private async Task<(bool state, List<Parameter> parameterSet, Error error)> GetParameterSet(Modifiers command)
        {
            XmlNode settingsNode = null;
            List<Parameter> allParameterList = new List<Parameter>(0);
            // ScopeConfiguration keeps the default DataModifier value, so a plain parameter read
            // succeeds only when the reply carries that zero value.
            var expectedModifier = default(DataModifier);
            // Stored before any command goes out; a full-settings message from elsewhere, such as
            // the read Connect sends on serial links, also completes it if it arrives while the
            // source is pending.
            _getAllDataTcs = new TaskCompletionSource<(XmlNode, DataModifier)>();

            //check wich command
            switch (command)
            {
                case Modifiers.ScopeConfiguration:
                    _vsxFactory.GetAllParametersFromSensor();
                    break;
                case Modifiers.LoadDataOnSensor:
                    expectedModifier = DataModifier.LoadSettingsFromSensor;
                    _vsxFactory.LoadSensorSettings();
                    break;
                case Modifiers.LoadFactorySettings:
                    expectedModifier = DataModifier.SetSensorToFactory;
                    _vsxFactory.ResetSensor();
                    break;
                default:
                    // Any other modifier returns at once without sending; the source stays pending
                    // until the next call replaces it.
                    return (false, allParameterList, new Error { Id = ErrorId.DeviceFunctionNotImplemented, Message = "Invalid command sent" });
            }

            // wait for signal
            await Task.WhenAny(_getAllDataTcs.Task, Task.Delay(WaitTimeout)).ConfigureAwait(false);

            // A reply with another modifier counts as no reply. Example:
            // LoadDefaultParameterSetOnDevice expects SetSensorToFactory, so a
            // LoadSettingsFromSensor reply gives No device data received.
            if (_getAllDataTcs.Task.IsCompleted && _getAllDataTcs.Task.Result.modifier == expectedModifier)
            {
                settingsNode = _getAllDataTcs.Task.Result.settingsNode;

                try
                {
                    // Each child of the settings node is a configuration, and all its Parameter
                    // descendants are added in document order.
                    foreach (XmlNode configNode in settingsNode.ChildNodes)
                    {
                        using (XmlReader xmlReader = new XmlNodeReader(configNode))
                        {
                            allParameterList.AddRange(XDocument.Load(xmlReader).Descendants(Elements.Parameter.ToString()).Select(r => CreateParameter(settingsNode, configNode, r)).ToList());
                        }
                    }
                }
                catch (Exception e)
                {
                    // CreateParameter wraps its failures with the configuration and parameter ids;
                    // that text becomes the message, returned along with the parameters parsed so
                    // far.
                    return (false, allParameterList, new Error { Id = ErrorId.NullParameterError, Message = e.Message });
                }
            }
            else
            {
                return (false, allParameterList, new Error { Id = ErrorId.TASK_CANCELLED, Message = @"No device data received" });
            }

            return (true, allParameterList, new Error());
        }

        /// <summary>
        /// One incoming settings message completes both the full-set request and a pending
        /// single-value write, because a write may be answered with a full settings block.
        /// TrySetResult ignores a source that has already completed. The write is completed first,
        /// because completing the full-set request runs its caller on, which may start a new write.
        /// </summary>
        private void _vsxFactory_GetAllDataReceived(XmlNode structureNode, XmlNode settingsNode, DataModifier modifier)
        {
            _setSingleDataTcs?.TrySetResult(settingsNode);
            _getAllDataTcs?.TrySetResult((settingsNode, modifier));
        }

        /// <summary>
        /// Builds one Parameter from a Parameter element and its enclosing configuration and
        /// settings nodes; any failure is rethrown with the ids read so far.
        /// </summary>
        private Parameter CreateParameter(XmlNode settingsNode, XmlNode configNode, XElement r)
        {
            Parameter param = new Parameter();
            try
            {
                param.ConfigId = configNode.Attributes[Attributes.Id.ToString()].Value;
                param.ParameterId = (string)r.Attribute(Attributes.Id.ToString());
                // A missing SetId attribute gives version 1, while a present value that is not a
                // number makes ushort.Parse throw. Example: a configuration with SetId 3 inside
                // settings without SetId gives ConfigVersion 3 and SettingsVersion 1.
                param.SettingsVersion = settingsNode.Attributes[Attributes.SetId.ToString()] != null ? ushort.Parse(settingsNode.Attributes[Attributes.SetId.ToString()].Value) : (ushort)1;
                param.ConfigVersion = configNode.Attributes[Attributes.SetId.ToString()] != null ? ushort.Parse(configNode.Attributes[Attributes.SetId.ToString()].Value) : (ushort)1;
                param.Name = (string)r.Attribute(Attributes.Name.ToString());

                // The device type name RadioButtons has no enum member of its own and is shown as
                // a grouped drop-down list.
                if ((string)r.Attribute(Attributes.Type.ToString()) == @"RadioButtons")
                {
                    param.Type = ParameterTypes.DropDownListGrouped;
                }
                else
                {
                    param.Type = GetEnumFromStringWithException<ParameterTypes>((string)r.Attribute(Attributes.Type.ToString()));
                }

                // ValueType is set before the value attributes below, because each of them is
                // converted with it.
                param.ValueType = GetEnumFromStringWithException<ValueTypes>((string)r.Attribute(Attributes.Format.ToString()));
                // Only the exact text 1 sets these flags; a missing attribute gives false.
                param.Enable = (string)r.Attribute(Attributes.Refreshable.ToString()) == @"1";
                param.Visible = (string)r.Attribute(Attributes.Visible.ToString()) == @"1";
                // A missing attribute comes back from SetValueType as null, which the Step default
                // below relies on.
                param.Min = SetValueType(param.ValueType, (string)r.Attribute(Attributes.MinValue.ToString()));
                param.Max = SetValueType(param.ValueType, (string)r.Attribute(Attributes.MaxValue.ToString()));
                param.Step = SetValueType(param.ValueType, (string)r.Attribute(Attributes.Step.ToString()));
                param.Value = SetValueType(param.ValueType, (string)r.Attribute(Attributes.Value.ToString()));
                param.DefaultValue = SetValueType(param.ValueType, (string)r.Attribute(Attributes.Default.ToString()));
                param.UserLevel = (string)r.Attribute(Attributes.Level.ToString());
                param.Unit = (string)r.Attribute(Attributes.Unit.ToString());
                param.Items = new List<ItemTuple>();

                if (param.Type == ParameterTypes.DropDownList || param.Type == ParameterTypes.DropDownListGrouped || param.Type == ParameterTypes.DropDownListResponsive)
                {
                    // Here every Item element needs both Id and Name; a missing one throws and
                    // fails the whole parameter.
                    param.Items.AddRange(r.Descendants(Elements.Item.ToString()).Select(s => new ItemTuple
                    {
                        Id = s.Attribute(Attributes.Id.ToString()).Value,
                        Name = s.Attribute(Attributes.Name.ToString()).Value
                    }).ToList());
                }

                if (param.Type == ParameterTypes.IntegerField || param.Type == ParameterTypes.RealField)
                {
                    // The default applies only when there was no Step attribute; an empty one
                    // leaves Step as an empty string. Example: a RealField with format Double and
                    // no Step gets 0.1f, and an IntegerField with format Integer32 gets 1.
                    if (param.Step == null)
                    {
                        if (param.ValueType == ValueTypes.Single || param.ValueType == ValueTypes.Double)
                        {
                            param.Step = 0.1f;
                        }
                        else
                        {
                            param.Step = 1;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Ids read before the failure appear in the message, and ids not yet read appear
                // as empty text; the underlying exception is kept as the inner exception.
                throw new Exception(@"Error parsing parameter with configID " + param.ConfigId + " and paramID " + param.ParameterId + ": " + e.Message, e);
            }

            return param;
        }

        /// <summary>
        /// Sends a get or subscribe status request and waits for the status handler to complete the
        /// shared source; the handler's tuple is returned as it is.
        /// </summary>
        private async Task<(bool state, List<StatusItem> statusItems, Error error)> GetDeviceStatusItemSet(Modifiers command)
        {
            List<StatusItem> allStatusItemsList = new List<StatusItem>(0);
            _getDeviceStatusDataTcs = new TaskCompletionSource<(bool state, List<StatusItem>, Error error)>();

            //check if valid command
            switch (command)
            {
                case Modifiers.GetDeviceStatus:
                case Modifiers.SubscribeDeviceStatus:
                    _vsxFactory.SendDeviceStatus(command);
                    break;
                default:
                    return (false, allStatusItemsList, new Error { Id = ErrorId.DeviceFunctionNotImplemented, Message = "Invalid command sent" });
            }

            // wait for signal
            await Task.WhenAny(_getDeviceStatusDataTcs.Task, Task.Delay(WaitTimeout)).ConfigureAwait(false);

            // return always valid list, empty if command was not successful at some point
            return _getDeviceStatusDataTcs.Task.IsCompleted ? _getDeviceStatusDataTcs.Task.Result : (false, allStatusItemsList, new Error { Id = ErrorId.TASK_CANCELLED, Message = @"No device data received" });
        }

        /// <summary>
        /// Parses status messages and decides from the request modifier and the reply modifier
        /// whether to complete the pending status request, raise OnDeviceStatusReceived, or both.
        /// </summary>
        private void _vsxFactory_DeviceStatusDataReceived(XmlNode settingsNode, Modifiers modifier, Modifiers reply, ulong sensorTime)
        {
            List<StatusItem> allStatusItemsList = new List<StatusItem>(0);
            try
            {
                // A full status reply and a single-item message are parsed the same way: the
                // StatusItem descendants of each configuration child become StatusItem objects
                // stamped with the sensor time.
                if (modifier == Modifiers.GetDeviceStatus ||
                    modifier == Modifiers.DeviceStatusGetItem)
                {
                    foreach (XmlNode configNode in settingsNode.ChildNodes)
                    {
                        using (XmlReader xmlReader = new XmlNodeReader(configNode))
                        {
                            allStatusItemsList.AddRange(XDocument.Load(xmlReader).Descendants(Elements.StatusItem.ToString()).Select(r => CreateStatusItem(settingsNode, configNode, r, sensorTime)).ToList());
                        }
                    }

                    // use reply to distinguish empty or actual information
                    if (reply == Modifiers.SubscribeDeviceStatus)
                    {
                        // A subscription reply both ends the wait in SubscribeToDeviceStatusData
                        // and goes to event listeners.
                        _getDeviceStatusDataTcs?.TrySetResult((true, allStatusItemsList, new Error()));
                        OnDeviceStatusReceived?.Invoke(modifier == Modifiers.GetDeviceStatus ? DeviceStatusScope.Get : DeviceStatusScope.Subscribe, allStatusItemsList);
                    }
                    else if (reply == Modifiers.DeviceStatusNewItems)
                    {
                        // Pushed new items reach only the listeners; no pending request is
                        // completed.
                        OnDeviceStatusReceived?.Invoke(modifier == Modifiers.GetDeviceStatus ? DeviceStatusScope.Get : DeviceStatusScope.Subscribe, allStatusItemsList);
                    }
                    else
                    {
                        // Any other reply, such as one to a plain get, completes the request
                        // without raising the event.
                        _getDeviceStatusDataTcs?.TrySetResult((true, allStatusItemsList, new Error()));
                    }
                }
                else if (modifier == Modifiers.UnsubscribeDeviceStatus)
                {
                    // An unsubscribe reply completes the request with an empty list.
                    _getDeviceStatusDataTcs?.TrySetResult((true, allStatusItemsList, new Error()));
                }
            }
            catch (Exception e)
            {
                // A parse failure still reports state true; the NullParameterError id and the
                // message carry the failure, so callers have to check the error too. Messages with
                // any other modifier are ignored, and the request then times out.
                _getDeviceStatusDataTcs?.TrySetResult((true, allStatusItemsList, new Error { Id = ErrorId.NullParameterError, Message = "Error parsing status data: " + e.Message }));
            }
        }

        /// <summary>
        /// Builds one StatusItem; identity fields are read only when the configuration node has
        /// attributes, while name, format and value are read in every case.
        /// </summary>
        private StatusItem CreateStatusItem(XmlNode settingsNode, XmlNode configNode, XElement r, ulong sensorTime)
        {
            StatusItem statusItem = new StatusItem();
            try
            {
                statusItem.SensorTime = sensorTime;
                // could be null in unsubscribe case
                if (configNode.Attributes != null)
                {
                    // XmlNode.Attributes is null for nodes that are not elements, and only then
                    // are the identity fields skipped.
                    statusItem.ConfigurationClass = configNode.Attributes[Attributes.Class.ToString()].Value;
                    statusItem.StatusItemId = (string)r.Attribute(Attributes.Id.ToString());
                    // The explicit conversion to ulong throws when the Time attribute is missing
                    // or not a number, which fails the item.
                    statusItem.Time = (ulong)r.Attribute(Attributes.Time.ToString());
                    // The settings node's attribute collection is checked as well; both versions
                    // default to 1, as in CreateParameter.
                    statusItem.SettingsVersion = (settingsNode.Attributes != null && settingsNode.Attributes[Attributes.SetId.ToString()] != null) ? ushort.Parse(settingsNode.Attributes[Attributes.SetId.ToString()].Value) : (ushort)1;
                    statusItem.ConfigVersion = configNode.Attributes[Attributes.SetId.ToString()] != null ? ushort.Parse(configNode.Attributes[Attributes.SetId.ToString()].Value) : (ushort)1;
                }

                statusItem.Name = (string)r.Attribute(Attributes.Name.ToString());
                statusItem.ValueType = GetEnumFromStringWithException<ValueTypes>((string)r.Attribute(Attributes.Format.ToString()));
                statusItem.Value = SetValueType(statusItem.ValueType, (string)r.Attribute(Attributes.Value.ToString()));
                statusItem.Items = new List<ItemTuple>();

                if (statusItem.ValueType == ValueTypes.Enumeration)
                {
                    // Unlike CreateParameter, this keeps items whose Id or Name is missing, with
                    // null fields.
                    statusItem.Items.AddRange(r.Descendants(Elements.Item.ToString()).Select(s => new ItemTuple
                    {
                        Id = s.Attribute(Attributes.Id.ToString())?.Value,
                        Name = s.Attribute(Attributes.Name.ToString())?.Value
                    }).ToList());
                }
            }
            catch (Exception e)
            {
                // Wraps the failure with the class and id read so far, keeping the underlying
                // exception as inner exception.
                throw new Exception(@"Error parsing status item with configuration class " + statusItem.ConfigurationClass + " and status item id " + statusItem.StatusItemId + ": " + e.Message, e);
            }

            return statusItem;
        }

        /// <summary>
        /// Converts attribute text into a boxed value of the given format; null or empty text comes
        /// back unchanged, so callers may get null or an empty string instead of a typed value.
        /// </summary>
        private object SetValueType(ValueTypes valueType, string valueString)
        {
            if (string.IsNullOrEmpty(valueString))
            {
                return valueString;
            }

            try
            {
                switch (valueType)
                {
                    case ValueTypes.Boolean:
                        // Any text other than 1 or TRUE in any letter case gives false, and this
                        // format never throws. Example: True and 1 give true; 0 and yes give
                        // false.
                        return valueString == @"1" || valueString.ToUpper(CultureInfo.InvariantCulture) == @"TRUE";
                    case ValueTypes.Integer32:
                        // The integer formats parse with the current culture and throw on text
                        // outside their range, such as 40000 for Integer16.
                        return int.Parse(valueString);
                    case ValueTypes.Integer64:
                        return long.Parse(valueString);
                    case ValueTypes.Unsigned32:
                        return uint.Parse(valueString);
                    case ValueTypes.Integer16:
                        return short.Parse(valueString);
                    case ValueTypes.Single:
                        // The floating formats parse with the invariant culture, so 0.5 is read
                        // the same on every system; NaN in any letter case gives the NaN value.
                        return valueString.ToUpper(CultureInfo.InvariantCulture) == @"NAN" ? float.NaN : float.Parse(valueString, CultureInfo.InvariantCulture);
                    case ValueTypes.Double:
                        return valueString.ToUpper(CultureInfo.InvariantCulture) == @"NAN" ? double.NaN : double.Parse(valueString, CultureInfo.InvariantCulture);
                    default:
                        // Other formats, such as Enumeration, are returned as text.
                        return valueString;
                }
            }
            catch (Exception e)
            {
                // Parse failures are rethrown naming the value and the format, with the underlying
                // exception as inner exception.
                throw new Exception($"Cannot convert value {valueString} to value type {valueType}", e);
            }
        }

        /// <summary>
        /// Groups the parameters by configuration id into Configuration elements under one Settings
        /// element, and wraps these in a VSX element that asks the device to set the values.
        /// </summary>
        private (bool state, XElement parameterListElement, Error error) CreateXmlFromParameterList(List<Parameter> parameterList)
        {
            XElement parameter;
            try
            {
                XElement eSettings = new XElement(Elements.Settings.ToString());
                for (var i = 0; i < parameterList.Count; i++)
                {
                    // Looks for an existing Configuration with this id. The first parameter of
                    // each id creates it with its own ConfigVersion, and later ones only add
                    // children. Example: A and C in configuration 1 and B in configuration 2 give
                    // configuration 1 holding A then C, and configuration 2 holding B.
                    var eConfiguration = eSettings.Elements(Elements.Configuration.ToString()).Where(item => item.Attribute(Attributes.Id.ToString()).Value == parameterList[i].ConfigId);
                    if (eConfiguration.Any())
                    {
                        parameter = eConfiguration.First();
                    }
                    else
                    {
                        parameter = new XElement(Elements.Configuration.ToString(), new XAttribute(Attributes.Id.ToString(), parameterList[i].ConfigId), new XAttribute(Attributes.SetId.ToString(), parameterList[i].ConfigVersion));
                        eSettings.Add(parameter);
                    }

                    // Each parameter becomes an element with its id and value; a null value makes
                    // XAttribute throw, which is returned as an error.
                    parameter.Add(new XElement(Elements.Parameter.ToString(), new XAttribute(Attributes.Id.ToString(), parameterList[i].ParameterId), new XAttribute(Attributes.Value.ToString(), parameterList[i].Value)));
                }

                // Device type and name come from the factory, and the settings version from the
                // first parameter only; the caller makes sure the list is not empty.
                parameter = new XElement(Elements.VSX.ToString(), new XAttribute(FunctionAttributes.Command.ToString(), Modifiers.SetParametersOnSensor.ToString()), new XAttribute(FunctionAttributes.Operator.ToString(), ConstantValues.Constant.ToString()), new XAttribute(FunctionAttributes.Result.ToString(), ConstantValues.Accept.ToString()), new XElement(Elements.Device.ToString(), new XAttribute(Attributes.Type.ToString(), _vsxFactory.SensorType), new XAttribute(Attributes.Name.ToString(), _vsxFactory.SensorName), eSettings, new XAttribute(Attributes.SetId.ToString(), parameterList[0].SettingsVersion)));
            }
            catch (Exception e)
            {
                return (false, null, new Error { Id = ErrorId.NullParameterError, Message = "Error parsing parameter list: " + e.Message });
            }

            return (true, parameter, new Error());
        }

        #endregion
        #region IDisposable
        public void Dispose()
        {
            // Runs the async Disconnect to completion on the calling thread before the handlers
            // are removed, so replies during the disconnect can still reach them.
            VsxProtocolDriverSync.AsyncUtil.RunSync(Disconnect);
            // Removes the twelve handlers the constructor added; SendFirmwareWithRescue
            // re-attaches the disconnect handler when its first wait loop ends.
            _vsxFactory.GetAllDataReceived -= _vsxFactory_GetAllDataReceived;
            _vsxFactory.GetSingleDataReceived -= _vsxFactory_GetSingleDataReceived;
            _vsxFactory.AcceptDataReceived -= _vsxFactory_AcceptDataReceived;
            _vsxFactory.GetNetworkReceived -= _vsxFactory_GetNetworkReceived;
            _vsxFactory.VersionReceived -= _vsxFactory_VersionReceived;
            _vsxFactory.TestSystemDataReceived -= _vsxFactory_TestSystemDataReceived;
            _vsxFactory.SaveDataOnHddReceived -= _vsxFactory_SaveDataOnHddReceived;
            _vsxFactory.SaveDataOnSensorReceived -= _vsxFactory_SaveDataOnSensorReceived;
            _vsxFactory.DisconnectReceived -= _vsxFactory_DisconnectReceived;
            _vsxFactory.DeviceStatusDataReceived -= _vsxFactory_DeviceStatusDataReceived;
            _vsxFactory.GetConfigDataReceived -= _vsxFactory_GetConfigDataReceived;
            _vsxFactory.ErrorReceived -= _vsxFactory_ErrorReceived;
        }
        #endregion
    }
}
