namespace LORVINOR.VsxDriver
{
    using LORVINOR.Foundation.Communication.Vsx.Message;
    using LORVINOR.Foundation.Communication.Vsx;
    using LORVINOR.Types;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Threading;
    using System.Threading.Channels;

    /// <summary>
    /// The values are pinned explicitly, so reordering or inserting members does not change the
    /// numbers 0 and 1 of FULL and MULTI. This type is the first argument of
    /// OnDeviceStatusReceived.
    /// </summary>
    public enum DeviceStatusScope
    {
        FULL = 0,
        MULTI = 1,
        Get = FULL,
        Subscribe = MULTI,
    }

    /// <summary>
    /// Disposal is part of the contract. Holders of an implementation are expected to dispose it to
    /// release the connection.
    /// </summary>
    public interface IVsxProtocolDriver : IDisposable
    {
        /// <summary>
        /// A ChannelReader hands each item to one read only. All consumers of this reader share one
        /// stream of firmware states; they do not each see every state.
        /// </summary>
        ChannelReader<FirmwareState> FirmwareStateChannelReader { get; }
        int WaitTimeout { get; set; }
        /// <summary>
        /// These counters and queue sizes are read-only here. Per the summary of
        /// ResetDynamicContainerGrabber, that reset clears the missing-frames counter and the
        /// maximum queue size.
        /// </summary>
        int MissingContainerFramesCounter { get; }
        int MissingLogMessagesCounter { get; }
        int DynamicContainerQueueSize { get; }
        int NumberOfCachedContainers { get; }
        int LogMessageQueueSize { get; }
        Strategy ContainerGrabberStrategy { get; }
        Strategy LogGrabberStrategy { get; }
        bool Connected { get; }
               
        // Register for fail safe callback mechanism.
        event Action<string, string> OnDisconnect;
        event Action<DeviceStatusScope, List<StatusItem>> OnDeviceStatusReceived;

        /// <summary>
        /// Sets up the communication channel with the device and loads all parameters.
        /// This method is used instead of the constructor, to be able to return error values.
        /// Establishes a connection and loads parameters from the sensor. If you want to load a setting from a file you need to call LoadParameterSetOnDevice() after successfully calling ConnectDevice().
        /// </summary>
        /// <returns>Returns (true, null) on success, (false,error) otherwise.</returns>
        Task<(bool state, Error error)> Connect(int timeout = 3000);

        /// <summary>
        /// Disconnect a normal connection from the driver.
        /// Any pending containers or log messages can be accessed afterwards.
        /// </summary>
        Task<(bool state, Error error)> Disconnect();

        /// <summary>
        /// No default for port here. The blocking wrapper supplies 50005 when the caller omits it.
        /// </summary>
        Task<(bool state, Error error)> ReConnectTcpDevice(string ipAddress, int port);

        /// <summary>
        /// Takes no sensorType, unlike InitSerialDevice. Only the link settings are given again.
        /// </summary>
        Task<(bool state, Error error)> ReConnectSerialDevice(string serialPort, int baudrate, SerialConnectionType connectionType);

        Task<(bool state, Device device, Error error)> GetDeviceInformation();

        Task<(bool state, float version, Hashtable featureList, Error error)> GetFeatureList();

        Task<(bool state, List<Parameter> parameterSet, Error error)> GetParameterList();

        /// <summary>
        /// Retrieves the value from the device for the parameter that is given as argument.
        /// </summary>
        /// <param name="parameter">Parameter whose value should be loaded from the device</param>
        /// <returns>Returns (true, value),(false,null), if there was a problem finding the value</returns>
        Task<(bool state, object value, Error error)> GetSingleParameterValue(Parameter parameter);

        /// <summary>
        /// Retrieves the value from the device for the parameter that is given as argument.
        /// </summary>
        /// <param name="parameterId">ID of the parameter whose value should be loaded from the device</param>
        /// <returns>Returns the value found ror the given paramter ID</returns>
        Task<(bool state, object value, Error error)> GetSingleParameterValue(string parameterId);

        /// <summary>
        /// Same lookup, addressed by explicit settings and config versions plus a config id. Being
        /// ushort, both versions are limited to 0 through 65535.
        /// </summary>
        Task<(bool state, object value, Error error)> GetSingleParameterValue(ushort settingsVersion, ushort configVersion, string configId, string parameterId);

        /// <summary>
        /// Sets the device parameter given as argument to the corresponding value and returns the updated parameter list on success. Returns an error otherwise.
        /// </summary>
        /// <param name="parameter">Parameter whose value should be set on the device and in the local cache.</param>
        /// <param name="value">Value that should be set in the paraemter and on the device</param>
        /// <returns>Returns a vailid list of Parameters (true,List<Parameters>) for successfully updated device parameter, (false, new List<Parameters>) otherwise.</returns>
        Task<(bool state, List<Parameter> parameterSet, Error error)> SetSingleParameterValue(Parameter parameter, object value);

        Task<(bool state, List<Parameter> parameterSet, Error error)> SetSingleParameterValue(string parameterId, object value);

        /// <summary>
        /// Versions are ushort here too, so each is limited to 0 through 65535.
        /// </summary>
        Task<(bool state, List<Parameter> parameterSet, Error error)> SetSingleParameterValue(ushort settingsVersion, ushort configVersion, string configId, string parameterId, object value);

        /// <summary>
        /// Per the summary on the blocking wrapper, only one firmware update can be actuated or
        /// processed at a time.
        /// </summary>
        Task<(bool state, Error error)> SendFirmware(string filename);

        Task<(bool state, Error error)> SetNetworkSettings(string ipAddress, string networkMask, string gateway);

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
        Task<(bool state, string command, string outputValue, string status, Error error)> SendTestSystemCommand(string command, string inputValue, int timeout = 3000);

        /// <summary>
        /// Replaces the parameter configuration of the device with one read from the given file. The file must be XML formatted and must contain the list of parameters expected by the device
        /// </summary>
        /// <param name="destinationFileName">Name of ecisting XML file that contain the parameter configuration</param>
        /// <returns>Returns (true, null) on success, (false, error) otherwise.</returns>
        Task<(bool state, Error error)> DownloadParameterSet(string destinationFileName);

        /// <summary>
        /// Replaces the parameter configuration of the device with one read from the given file. The file must be XML formatted and must matches the device settings version
        /// </summary>
        /// <param name="sourceFileName">Name of ecisting XML file that contain the parameter configuration</param>
        /// <returns>Returns (true, null) on success, otherwise (false,error) is returned.</returns>
        Task<(bool state, Error error)> UploadParameterSet(string sourceFileName);

        /// <summary>
        /// Overload taking a parameter set already in memory instead of an XML file.
        /// </summary>
        Task<(bool state, Error error)> UploadParameterSet(List<Parameter> parameterSet);

        Task<(bool state, Error error)> SaveParameterSetOnDevice();

        /// <summary>
        /// Returns the parameter list after loading, so callers can replace any copy they hold.
        /// </summary>
        Task<(bool state, List<Parameter> parameterSet, Error error)> LoadParameterSetOnDevice();
        
        /// <summary>
        /// Also returns the resulting parameter list, as LoadParameterSetOnDevice does.
        /// </summary>
        Task<(bool state, List<Parameter> parameterSet, Error error)> LoadDefaultParameterSetOnDevice();

        /// <summary>
        /// Reset the dynamic container grabber and associated container buffer.
        /// It is recommended to call this method with the initial call of the grabber.
        /// Internal variables like missing container frames counter or max queue size will be reset as well.
        /// Optionally the strategy for the dynamic container grabber can be set to 
        /// SAVE (container frames with missing data will be dropped) or 
        /// REALTIME (incomplete container frames will be forwarded)
        /// </summary>
        void ResetDynamicContainerGrabber(int bufferSize, Strategy strategy = Strategy.SaveStrategy);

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
        /// <param name="timeoutMs"> Timeout in miliseconds (-1 to wait infinitly)</param>
        /// <returns> Returns
        ///  - true if a new container is available in the container queue, false on timeout,
        ///  - the next available container or null if no container is available
        ///  - number of remaining containers in the container queue or -1 if no container is available
        ///  - Error or null
        /// </returns>
        Task<(bool state, IVsxDynamicContainer container, int missingFrames, Error error)> GetDynamicContainer(int timeoutMs = -1, CancellationTokenSource cts = null);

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
        IVsxDynamicContainer GetCachedContainer(int pos);

        /// <summary>
        /// Synchronous, like ResetDynamicContainerGrabber, and its strategy likewise defaults to
        /// SaveStrategy.
        /// </summary>
        void ResetLogMessageGrabber(int bufferSize, int typeMask, Strategy strategy = Strategy.SaveStrategy);

        /// <summary>
        /// The return shape matches GetDynamicContainer: a success flag, the item, an int count and
        /// an Error. The timeoutMs default of -1 is the same.
        /// </summary>
        Task<(bool state, VsxLogMessage logMessage, int missingFrames, Error error)> GetLogMessage(int timeoutMs = -1, CancellationTokenSource cts = null);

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
        Task<(bool state, Error error)> UploadData(string filename);

        Task<(bool state, Error error)> SendXmlDataMessage(string xml);

        /// <summary>
        /// Polls data for all known status variables via a StatusRequestContainer. 
        /// The results are stored explicitly in a list of key-value pairs 
        /// and only returned if allStatusVariables is set to true. This is to avoid 
        /// redundant storage of the status data in the driver.
        /// The optional argument **timeout ** can be used to define the timeout for the requests 
        /// and return false in case of a communication error, i.e. timeout.       
        /// </summary> 
        Task<(bool state, List<StatusItem> statusItems, Error error)> GetAllDeviceStatusData();

        /// <summary>
        /// Subscribes to all status variables of the device and pushes the result as dedicated vsx messages 
        /// to the driver. For each status a separate data message is created. The callback event OnDeviceStatusChanged then returns a
        /// Key:Value pairs of all changed status variables.   
        /// </summary>
        Task<(bool state, Error error)> SubscribeToDeviceStatusData();

        /// <summary>
        /// Unsubscribes from the device status..
        /// </summary>
        Task<(bool state, Error error)> UnsubscribeToDeviceStatusData();
    }
}
