using LORVINOR.Types;
using LORVINOR.Foundation.Communication.Vsx;
using LORVINOR.Foundation.Communication.Vsx.Message;
using System;
using System.Collections;
using LORVINOR.Foundation.Protocol.Xml;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Channels;

namespace LORVINOR.VsxDriver
{
    // Asynchronous methods are invoked by async/await to ensure API compatibility for the clients.
    // https://msdn.microsoft.com/en-us/magazine/mt238404.aspx

    public class VsxProtocolDriverSync : IVsxProtocolDriverSync
    {
        /// <summary>
        /// Every member forwards to this instance. It is not readonly because InitTcpDevice and
        /// InitSerialDevice replace the one built by the constructor before they return the
        /// wrapper.
        /// </summary>
        private VsxProtocolDriver _asyncProtocolDriver;

        public bool Connected
        {
            get { return _asyncProtocolDriver.Connected; }
        }

        /// <summary>
        /// Reading consumes items, because a channel hands each item to one read only. Two
        /// consumers of this reader, or one here and one on the wrapped driver, split the firmware
        /// states between them rather than each seeing all of them.
        /// </summary>
        public ChannelReader<FirmwareState> FirmwareStateChannelReader
        {
            get { return _asyncProtocolDriver.FirmwareStateChannelReader; }
        }

        public int WaitTimeout
        {
            get { return _asyncProtocolDriver.WaitTimeout; }
            set { _asyncProtocolDriver.WaitTimeout = value; }
        }

        /// <summary>
        /// This counter and the queue sizes below are read live from the wrapped driver on each
        /// access. While the grabbers run, two reads in a row may return different values.
        /// </summary>
        public int MissingContainerFramesCounter
        {
            get { return _asyncProtocolDriver.MissingContainerFramesCounter; }
        }

        public int MissingLogMessagesCounter
        {
            get { return _asyncProtocolDriver.MissingLogMessagesCounter; }
        }

        public int DynamicContainerQueueSize 
        {
            get { return _asyncProtocolDriver.DynamicContainerQueueSize; }
        }

        public int NumberOfCachedContainers
        {
            get { return _asyncProtocolDriver.NumberOfCachedContainers; }
        }

        public int LogMessageQueueSize 
        {
            get { return _asyncProtocolDriver.LogMessageQueueSize; }
        }

        public Strategy ContainerGrabberStrategy
        {
            get { return _asyncProtocolDriver.ContainerGrabberStrategy; }
        }

        public Strategy LogGrabberStrategy
        {
            get { return _asyncProtocolDriver.LogGrabberStrategy; }
        }

        /// <summary>
        /// Event called if the connection gets lost with a descriptive string as parameter.
        /// </summary>
        public event Action<string, string> OnDisconnect
        {
            // Handlers are stored on the wrapped driver, not on this object. Replacing
            // _asyncProtocolDriver after a subscription would leave the handler on the old
            // instance. The factories swap the driver in before the wrapper is returned, so a
            // client cannot subscribe to the replaced one.
            add { _asyncProtocolDriver.OnDisconnect += value; }
            remove { _asyncProtocolDriver.OnDisconnect -= value; }
        }

        public event Action<DeviceStatusScope, List<StatusItem>> OnDeviceStatusReceived
        {
            add { _asyncProtocolDriver.OnDeviceStatusReceived += value; }
            remove { _asyncProtocolDriver.OnDeviceStatusReceived -= value; }
        }

        public static (bool, List<Device>, Error) UdpDeviceList()
        {
            // Static, so it needs neither a driver instance nor a connection. It still blocks the
            // calling thread until the UDP scan's task completes.
            return AsyncUtil.RunSync(() => VsxProtocolDriver.UdpDeviceList());
        }

        /// <summary>
        /// deviceType defaults to the empty string and is passed on as it is. InitTcpDevice and
        /// InitSerialDevice call this constructor and then overwrite the driver it creates with one
        /// from the static VsxProtocolDriver factories.
        /// </summary>
        internal VsxProtocolDriverSync(string deviceType = "")
        {
            _asyncProtocolDriver = new VsxProtocolDriver(deviceType);
        }

        #region Initialize

        /// <summary>
        /// Initialize ProtocolDriver for TCP Connections.
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="port"></param>
        public static VsxProtocolDriverSync InitTcpDevice(string ipAddress, int port = VsxProtocolDriver.VSXPORT, string pluginName = "")
        {
            // pluginName goes both to the constructor and to the static factory below. The driver
            // built by the constructor is the one that gets replaced.
            var driver = new VsxProtocolDriverSync(pluginName);
            // The connection itself is not initialized until calling Task<(bool, Error)> Connect(int timeout = 3000)!
            driver._asyncProtocolDriver = VsxProtocolDriver.InitTcpDevice(ipAddress, port, pluginName);
            return driver;
        }

        /// <summary>
        /// Initialize ProtocolDriver for serial connections.
        /// </summary>
        public static VsxProtocolDriverSync InitSerialDevice(string serialPort, int baudrate, string sensorType, SerialConnectionType connectionType, string pluginName = "")
        {
            var driver = new VsxProtocolDriverSync(pluginName);
            // The connection itself is not initialized until calling Task<(bool, Error)> Connect(int timeout = 3000)!
            driver._asyncProtocolDriver = VsxProtocolDriver.InitSerialDevice(serialPort, baudrate, sensorType, connectionType, pluginName);
            return driver;
        }

        /// <summary>
        /// Sets up the communication channel with the device and loads all parameters.
        /// This method is used instead of the constructor, to be able to return error values.
        /// Establishes a connection and loads parameters from the sensor. If you want to load a setting from a file you need to call LoadParameterSetOnDevice() after successfully calling ConnectDevice().
        /// </summary>
        /// <returns>Returns (true, null) on success, (false,error) otherwise.</returns>
        public (bool, Error) Connect(int timeout = VsxProtocolDriver.CONNECTION_TIMEOUT_MS)
        {
            // When the caller omits timeout, the wrapped driver receives this default of 1000. The
            // async interface's own default of 3000 applies only to callers of VsxProtocolDriver
            // directly.
            return AsyncUtil.RunSync(() => _asyncProtocolDriver.Connect(timeout));
        }
     

        #endregion

        #region Dispose

        public (bool, Error) Disconnect()
        {
            // Per the interface, pending containers and log messages stay readable after
            // Disconnect. GetDynamicContainer and GetLogMessage can still drain the queues
            // afterwards.
            return AsyncUtil.RunSync(() => _asyncProtocolDriver.Disconnect());
        }

        #endregion

        #region General Update

        public (bool, Error) ReConnectTcpDevice(string ipAddress, int port = VsxProtocolDriver.VSXPORT)
        {
            // Port defaults to 50005 here, the same default InitTcpDevice uses. The async
            // interface method takes no default.
            return AsyncUtil.RunSync(() => _asyncProtocolDriver.ReConnectTcpDevice(ipAddress, port));
        }

        public (bool, Error) ReConnectSerialDevice(string serialPort, int baudrate, SerialConnectionType connectionType)
        {
            return AsyncUtil.RunSync(() => _asyncProtocolDriver.ReConnectSerialDevice(serialPort, baudrate, connectionType));
        }

        public (bool, Device, Error) GetDeviceInformation()
        {
            return AsyncUtil.RunSync(() => _asyncProtocolDriver.GetDeviceInformation());
        }

        public (bool, float, Hashtable, Error) GetFeatureList()
        {
            return AsyncUtil.RunSync(() => _asyncProtocolDriver.GetFeatureList());
        }

        public (bool, List<Parameter>, Error) GetParameterList()
        {
            return AsyncUtil.RunSync(() => _asyncProtocolDriver.GetParameterList());
        }

        /// <summary>
        /// Retrieves the value from the device for the parameter that is given as argument.
        /// </summary>
        /// <param name="parameter">Parameter whose value should be loaded from the device</param>
        /// <returns>Returns (true, value),(false,null), if there was a problem finding the value</returns>
        public (bool, object, Error) GetSingleParameterValue(Parameter parameter)
        {
            return AsyncUtil.RunSync(() => _asyncProtocolDriver.GetSingleParameterValue(parameter));
        }

        /// <summary>
        /// Retrieves the value from the device for the parameter that is given as argument.
        /// </summary>
        /// <param name="parameterId">ID of the parameter whose value should be loaded from the device</param>
        /// <returns>Returns the value found ror the given paramter ID</returns>
        public (bool, object, Error) GetSingleParameterValue(string parameterId)
        {
            return AsyncUtil.RunSync(() => _asyncProtocolDriver.GetSingleParameterValue(parameterId));
        }

        public (bool, object, Error) GetSingleParameterValue(ushort settingsVersion, ushort configVersion, string configId, string parameterId)
        {
            return AsyncUtil.RunSync(() => _asyncProtocolDriver.GetSingleParameterValue(settingsVersion, configVersion, configId, parameterId));
        }

        /// <summary>
        /// Sets the device parameter given as argument to the corresponding value and returns the updated parameter list on success. Returns an error otherwise.
        /// </summary>
        /// <param name="parameter">Parameter whose value should be set on the device and in the local cache.</param>
        /// <param name="value">Value that should be set in the paraemter and on the device</param>
        /// <returns>Returns (true,null) on success, (false, Error) otherwise.</returns>
        public (bool, List<Parameter>, Error) SetSingleParameterValue(Parameter parameter, object value)
        {
            return AsyncUtil.RunSync(() => _asyncProtocolDriver.SetSingleParameterValue(parameter, value));
        }

        public (bool, List<Parameter>, Error) SetSingleParameterValue(string parameterId, object value)
        {
            return AsyncUtil.RunSync(() => _asyncProtocolDriver.SetSingleParameterValue(parameterId, value));
        }

        public (bool, List<Parameter>, Error) SetSingleParameterValue(ushort settingsVersion, ushort configVersion, string configId, string parameterId, object value)
        {
            return AsyncUtil.RunSync(() => _asyncProtocolDriver.SetSingleParameterValue(settingsVersion, configVersion, configId, parameterId, value));
        }

        /// <summary>
        /// Set network settings.
        /// </summary>
        /// <param name="ipAddress">New IP address.</param>
        /// <param name="networkMask">New network mask.</param>
        /// <param name="gateway">New gateway.</param>
        public (bool, Error) SetNetworkSettings(string ipAddress, string networkMask, string gateway)
        {
            return AsyncUtil.RunSync(() => _asyncProtocolDriver.SetNetworkSettings(ipAddress, networkMask, gateway));
        }

        /// <summary>
        /// Set network settings via UDP.
        /// </summary>
        /// <param name="macAddress">MAC address identifying the sensor.</param>
        /// <param name="ipAddress">New IP address.</param>
        /// <param name="networkMask">New network mask.</param>
        /// <param name="gateway">New gateway.</param>
        public static (bool, Error) SetNetworkSettingsViaUdp(string macAddress, string ipAddress, string networkMask, string gateway)
        {
            // Static like UdpDeviceList, so it can be called without creating or connecting a
            // driver.
            return AsyncUtil.RunSync(() => VsxProtocolDriver.SetNetworkSettingsViaUdp(macAddress, ipAddress, networkMask, gateway));
        }

        /// <summary>
        /// Sends a firmware file to the device.
        /// File could be a normal firmware file (usually "*.raucb") or a recovery firmware file (usually "*.mender").
        /// The file must contain the used and allowed firmware version for the device.
        /// Only one firmware update can be actuated or processed at the same time.
        /// Returns true on success, false otherwise.
        /// </summary>
        /// <param name="filename">Firmware file.</param>
        public (bool, Error) SendFirmware(string filename)
        {
            return AsyncUtil.RunSync(() => _asyncProtocolDriver.SendFirmware(filename));
        }

        #endregion

        #region Testsystem

        /// <summary>
        /// Send a command to the sensor. A input_value can be be passed after the command.
        /// This is useful for commands like 'echo'. Some commands will report back
        /// with results at a later point in time, if so the optional argument timeout
        /// can be used to specifiy a timeout for the command. If set to a value >0 the
        /// resulting stdout and stderr output will be returned, otherwise it is ignored.
        /// Returns true on success, false otherwise.
        /// </summary>
        /// <param name="command">Command.</param>
        /// <param name="inputValue">Optional input after command.</param>
        /// <param name="timeout">Timeout in seconds.</param>
        public (bool, string, string, string, Error) SendTestSystemCommand(string command, string inputValue, int timeout = VsxProtocolDriver.DEFAULT_ETHERNET_TIMEOUT_MS)
        {
            // timeout is passed through unchanged, and its default of 3000 matches the async
            // interface.
            return AsyncUtil.RunSync(() => _asyncProtocolDriver.SendTestSystemCommand(command, inputValue, timeout));
        }

        #endregion

        /// <summary>
        /// Replaces the parameter configuration of the device with one read from the given file. The file must be XML formatted and must contain the list of parameters expected by the device
        /// </summary>
        /// <param name="destinationFileName">Name of ecisting XML file that contain the parameter configuration</param>
        /// <returns>Returns (true, null) on success, (false, error) otherwise.</returns>
        public (bool, Error) DownloadParameterSet(string destinationFileName)
        {
            return AsyncUtil.RunSync(() => _asyncProtocolDriver.DownloadParameterSet(destinationFileName));
        }

        /// <summary>
        /// Replaces the parameter configuration of the device with one read from the given file. The file must be XML formatted and must matches the device settings version
        /// </summary>
        /// <param name="sourceFileName">Name of ecisting XML file that contain the parameter configuration</param>
        /// <returns>Returns (true, null) on success, otherwise (false,error) is returned.</returns>
        public (bool, Error) UploadParameterSet(string sourceFileName)
        {
            return AsyncUtil.RunSync(() => _asyncProtocolDriver.UploadParameterSet(sourceFileName));
        }

        public (bool, Error) UploadParameterSet(List<Parameter> parameterSet)
        {
            return AsyncUtil.RunSync(() => _asyncProtocolDriver.UploadParameterSet(parameterSet));
        }

        public (bool, Error) SaveParameterSetOnDevice()
        {
            return AsyncUtil.RunSync(() => _asyncProtocolDriver.SaveParameterSetOnDevice());
        }

        public (bool, List<Parameter>, Error) LoadParameterSetOnDevice()
        {
            return AsyncUtil.RunSync(() => _asyncProtocolDriver.LoadParameterSetOnDevice());
        }

        public (bool, List<Parameter>, Error) LoadDefaultParameterSetOnDevice()
        {
            return AsyncUtil.RunSync(() => _asyncProtocolDriver.LoadDefaultParameterSetOnDevice());
        }

        /// <summary>
        /// Reset the dynamic container grabber and associated container buffer.
        /// It is recommended to call this method with the initial call of the grabber.
        /// Internal variables like missing container frames counter or max queue size will be reset as well.
        /// Optionally the strategy for the dynamic container grabber can be set to 
        /// SAVE (container frames with missing data will be dropped) or 
        /// REALTIME (incomplete container frames will be forwarded)
        /// </summary>
        public void ResetDynamicContainerGrabber(int numberOfItems, Strategy strategy = Strategy.SaveStrategy)
        {
            // Called directly instead of through RunSync, because the wrapped method is
            // synchronous and returns void.
            _asyncProtocolDriver.ResetDynamicContainerGrabber(numberOfItems, strategy);
        }

        /// <summary>
        /// Returns the next available container from the sensor. 
        /// This method can be invoked without any constraints regarding the timeout parameter as all 
        /// computational intensive tasks are handled by internal, independent jobs. 
        /// Therefore timeout is not especially required but may occur in case of communication issues. 
        /// The grabbing of containers from the sensor is therefore handled independently in order to get a 
        /// interationless communication. This means losing the connection to the sensor will not crash the driver, 
        /// but will prevent of adding further containers to the internal container queue. 
        /// Calls to this method are furthermore required as it returns containers
        /// from the sensor in FIFO order.
        /// 
        /// Important hints:
        /// - Too short timeouts will lead to null pointer returns although containers are available in the queue.
        /// - Too long timeouts blocks the internal execution and may lead to losing containers from other queue.
        /// </summary>
        /// <param name="timeoutMs"> Timeout in miliseconds</param>
        /// <param name="cts"></param>
        /// <returns> Returns
        ///  - true if a new container is available in the container queue, false on timeout,
        ///  - the next available container or null if no container is available
        ///  - number of remaining containers in the container queue or -1 if no container is available
        ///  - Error or null
        /// </returns>
        public (bool, IVsxDynamicContainer, int, Error) GetDynamicContainer(int timeoutMs = -1, CancellationTokenSource cts = null)
        {
            // With the default timeoutMs of -1 the wrapped call waits without limit, per the
            // interface, and RunSync keeps the calling thread blocked the whole time. cts is
            // handed to the wrapped driver unchanged. Any cancel has to come from another thread,
            // since this one is blocked.
            return AsyncUtil.RunSync(() => _asyncProtocolDriver.GetDynamicContainer(timeoutMs, cts));
        }
        
        /// <summary>
        /// Returns the container on position pos from the internal cache. 
        /// Positive values are interpreted as ascending order while negative values are interpreted as descending order.
        /// Hence a values of 1 returns to the first element in the cache in FIFO order. 
        /// A values of -1 returns to the last element in the cache in FIFO order. 
        /// The internal cache is updated by calls to the GetDynamicContainer method.
        /// The number of container available in the cache depends 
        /// on the chosen cacheSize in the InitDynamicContainerGrabber method
        /// i.e. the range is limited to -cacheSize to +cacheSize.
        /// </summary>
        public IVsxDynamicContainer GetCachedContainer(int pos)
        {
            // The wrapped method is synchronous as well, so no RunSync is used.
            return _asyncProtocolDriver.GetCachedContainer(pos);
        }

        public void ResetLogMessageGrabber(int bufferSize, int typeMask, Strategy strategy = Strategy.SaveStrategy)
        {
             // Synchronous on the wrapped driver, like ResetDynamicContainerGrabber, so it is
             // called directly.
             _asyncProtocolDriver.ResetLogMessageGrabber(bufferSize, typeMask, strategy);
        }

        public (bool, VsxLogMessage, int, Error) GetLogMessage(int timeoutMs = -1, CancellationTokenSource cts = null)
        {
            // Same blocking rules as GetDynamicContainer: the default of -1 waits without limit,
            // and cts can only be cancelled from another thread.
            return AsyncUtil.RunSync(() => _asyncProtocolDriver.GetLogMessage(timeoutMs, cts));
        }

        /// <summary>
        /// Reads a VSX data container from file and sets it as next available message in the
        /// internal container queue. 
        /// To fetch the container simply call the method GetDynamicContainer.
        /// Reading containers from file is handled the same way as reading live data from the sensor.
        /// The method above therefore has to be called periodically - even without any internal actuator.
        /// e.g. calling the method UploadData below does not 
        /// load the container from the disk, but calling the method GetDynamicContainer 
        /// retrieves the containers in the internal queue
        /// 
        /// Reading data from a file is especially useful for debugging and testing.
        /// </summary>
        public (bool, Error) UploadData(string filename)
        {
            // Per the summary, a successful return only means the file was handed to the driver.
            // The container itself is obtained by a later GetDynamicContainer call.
            return AsyncUtil.RunSync(() => _asyncProtocolDriver.UploadData(filename));
        }

        /// <summary>
        /// Saves the given (protocol) message to a di-file. Supported message types are:
        /// - VsxDynamicContainer 
        /// - VsxImageData2Message 
        /// - VsxMessageArray2d
        /// - All other supported and known VSX protocol data types - especially for debugging and test purposes.
        /// </summary>
        /// <param name="filename">Name of destination file</param>
        /// <param name="message"> message to store in file.</param>
        public static (bool, Error) SaveData(string filename, IVsxMessage message)
        {
            // The wrapped static method is synchronous and returns the tuple directly, so no
            // RunSync is needed.
            return VsxProtocolDriver.SaveData(filename, message);
        }

        public (bool, Error) SendXmlDataMessage(string xml)
        {
            return AsyncUtil.RunSync(() => _asyncProtocolDriver.SendXmlDataMessage(xml));
        }

        /// <summary>
        /// Polls data for all known status variables via a StatusRequestContainer. 
        /// The results are stored explicitly in a list of key-value pairs 
        /// and only returned if allStatusVariables is set to true. This is to avoid 
        /// redundant storage of the status data in the driver.
        /// The optional argument **timeout ** can be used to define the timeout for the requests 
        /// and return false in case of a communication error, i.e. timeout.       
        /// </summary> 
        public (bool, List<StatusItem>, Error) GetAllDeviceStatusData()
        {
            return AsyncUtil.RunSync(() => _asyncProtocolDriver.GetAllDeviceStatusData());
        }

        /// <summary>
        /// Subscribes to all status variables of the device and pushes the result as dedicated vsx messages 
        /// to the driver. For each status a separate data message is created. The callback event OnDeviceStatusChanged then returns a
        /// Key:Value pairs of all changed status variables.   
        /// </summary>
        public (bool, Error) SubscribeToDeviceStatusData()
        {
            return AsyncUtil.RunSync(() => _asyncProtocolDriver.SubscribeToDeviceStatusData());
        }

        /// <summary>
        /// Unsubscribes from the device status..
        /// </summary>
        public (bool, Error) UnsubscribeToDeviceStatusData()
        {
            return AsyncUtil.RunSync(() => _asyncProtocolDriver.UnsubscribeToDeviceStatusData());
        }

        public static (bool, Error) Save3DPointCloudData(string filename, VsxImageData2Message x, VsxImageData2Message y, VsxImageData2Message z)
        {
            // Synchronous static call, returned directly without RunSync.
            return VsxProtocolDriver.Save3DPointCloudData(filename, x, y, z);
        }

        public static (bool, FirmwareVersion, Error) GetFirmwareVersion(string filename)
        {
            // Reads from the file only and needs no driver instance, so it is static and
            // synchronous.
            return VsxProtocolDriver.GetFirmwareVersion(filename);
        }

        /// <summary>
        /// Clean up all resources and disconnect from device.
        /// </summary>
        public void Dispose()
        {
            // Only the wrapped driver is disposed. This wrapper holds no other resource.
            _asyncProtocolDriver.Dispose();
        }

        /// <summary>
        /// Runs an async driver call on the thread pool and blocks until it completes. Because of
        /// this, the blocking API can be called from threads with a SynchronizationContext, such as
        /// UI threads, without the driver's awaits trying to resume on the blocked thread.
        /// </summary>
        internal static class AsyncUtil
        {
            /// <summary>
            /// TaskScheduler.Default puts the delegate on the thread pool, where no
            /// SynchronizationContext is current, so the driver's awaits resume on pool threads.
            /// CancellationToken.None means the wrapper task is never cancelled from here.
            /// Cancellation can come only through a cts handed to the driver.
            /// </summary>
            private static readonly TaskFactory _taskFactory = new TaskFactory(CancellationToken.None, TaskCreationOptions.None, TaskContinuationOptions.None, TaskScheduler.Default);

            /// <summary>
            /// Executes an async function synchronously.
            /// </summary>
            /// <typeparam name="TResult">Type of function result</typeparam>
            /// <param name="task">Function</param>
            /// <returns>Result</returns>
            public static TResult RunSync<TResult>(Func<Task<TResult>> task)
            {
                // StartNew with an async delegate yields a Task of a Task, and its outer task
                // completes as soon as the delegate returns its first incomplete task. Unwrap
                // waits for the inner task, which carries the real result.
                // GetAwaiter().GetResult() rethrows the original exception instead of wrapping it
                // in an AggregateException as .Result would.
                return _taskFactory
                    .StartNew(task)
                    .Unwrap()
                    .GetAwaiter()
                    .GetResult();
            }

            /// <summary>
            /// Executes an async function synchronously.
            /// </summary>
            /// <param name="task">Function</param>
            public static void RunSync(Func<Task> task)
            {
                // Same chain for delegates without a result. An exception thrown by the driver
                // reaches the caller unwrapped.
                _taskFactory
                    .StartNew(task)
                    .Unwrap()
                    .GetAwaiter()
                    .GetResult();
            }
        }
    }
}
