/*
 * Wraps one VSX protocol driver connection to a device as a session object. The static Connect
 * opens a TCP link through _Connect, reads the device information and builds an ApiWrapper whose
 * DeviceModel describes the device. Most instance methods forward to the driver and turn its error
 * object into a message string, returning tuples with a success flag instead of throwing. Job,
 * template and user methods read or write the shared static MockData instead of the device. The
 * driver's disconnect event is relayed as OnDisconnect with the current model, and
 * SetNetworkSettings drops the link and reconnects at the new address, replacing Info and Model.
 */
using Microsoft.Extensions.Logging;

using LORVINOR.Foundation.Communication.Vsx.Message;
using LORVINOR.Types;
using LORVINOR.VsxDriver;

using Serilog;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace JALTETOR.Model.Api
{
    using Device = LORVINOR.Types.Device;

    /// <summary>
    /// Owns its driver connection. Dispose disconnects and disposes it, and SetNetworkSettings may
    /// swap it for a new one or leave it null.
    /// </summary>
    public class ApiWrapper : IDisposable
    {
        /// <summary>
        /// Null after Dispose, and after a successful SetNetworkSettings until a reconnect
        /// succeeds. It stays null for good when autoReconnect is false.
        /// </summary>
        private VsxProtocolDriver _connection;

        private ILogger<ApiWrapper> _logger;

        // The logger is also kept in a static field, for the static methods.
        private static ILogger<ApiWrapper>? _slogger;

        /// <summary>
        /// Cache for GetParameters. It stays null until the first successful fetch, and a failed
        /// fetch leaves it unchanged.
        /// </summary>
        private List<Parameter> _parameters;

        /// <summary>
        /// An empty ipAddress falls back to the address reported in device_info. Connect passes the
        /// address it dialled, so the model carries that address.
        /// </summary>
        private ApiWrapper(VsxProtocolDriver connection, Device device_info, string ipAddress = "", ILogger<ApiWrapper> logger = null)
        {
            _connection = connection;
            Info = device_info;
            _logger = logger;
            // Subscribing here ties the lifetime of the relay to this connection. Dispose and
            // SetNetworkSettings undo it before they drop the link.
            _connection.OnDisconnect += OnDisconnectWrapper;

            Model = CreateDeviceModel(device_info, ipAddress == "" ? device_info.IpAddress : ipAddress);
        }

        /// <summary>
        /// Carries the current Model and an error text. It comes from the driver's disconnect
        /// event, or from SetNetworkSettings when reconnecting fails.
        /// </summary>
        public event Action<Models.Device.DeviceModel, string> OnDisconnect;

        /// <summary>
        /// Raised only after a reconnect in SetNetworkSettings has replaced Model with a new
        /// object. Subscribers holding the old model should switch to the one passed here.
        /// </summary>
        public event Action<Models.Device.DeviceModel> OnModelUpdated;

        public Device Info { get; private set; }

        public Models.Device.DeviceModel Model { get; private set; }

        /// <summary>
        /// False whenever the connection has been dropped or disposed, not only when the link is
        /// down.
        /// </summary>
        public bool IsConnected => _connection?.Connected ?? false;

        public static async Task<(bool success, ApiWrapper device, string error)> Connect(string ipAddress, ILoggerFactory loggerFactory)
        {
            // ??= keeps the first factory's logger for all static logging. Loggers from factories
            // passed to later calls are used only for the new instance.
            _slogger ??= loggerFactory.CreateLogger<ApiWrapper>();
            _slogger?.LogDebug("[{_function_}] - Enter", nameof(Connect));

            (bool success, VsxProtocolDriver connection, Device deviceInfo, string error) = await _Connect(ipAddress);
            // On failure _Connect has already disposed its driver, so nothing needs cleaning up
            // here.
            if (!success)
            {
                return (false, null, error);
            }

            var device = new ApiWrapper(connection, deviceInfo, ipAddress, loggerFactory.CreateLogger<ApiWrapper>());
            _slogger?.LogDebug("[{_function_}] - Exit", nameof(Connect));

            return (true, device, string.Empty);
        }

        public Task<(bool success, string error)> CreateJob(string name, object template)
        {
            _logger.LogDebug("[{_function_}] - Enter", nameof(CreateJob));
            _logger.LogDebug("[{_function_}] - Exit", nameof(CreateJob));

            return Task.FromResult((true, string.Empty));
        }

        public Task<(bool success, string error)> DeleteJob(object job)
        {
            _logger.LogDebug("[{_function_}] - Enter", nameof(DeleteJob));
            _logger.LogDebug("[{_function_}] - Exit", nameof(DeleteJob));

            return Task.FromResult((true, string.Empty));
        }

        public void Dispose()
        {
            // The relay is removed before Disconnect, so a disconnect event raised while closing
            // no longer reaches OnDisconnect subscribers.
            if (_connection != null)
            {
                _connection.OnDisconnect -= OnDisconnectWrapper;
            }

            // Wait blocks the calling thread until the driver has finished disconnecting, and only
            // then is it disposed.
            _connection?.Disconnect().Wait();
            _connection?.Dispose();

            // Clearing the events and references releases subscribers, and makes IsConnected
            // report false afterwards.
            OnDisconnect = null;
            OnModelUpdated = null;
            _connection = null;
            _logger = null;
        }

        public Task<(bool success, string error)> DuplicateJob(object job)
        {
            _logger.LogDebug("[{_function_}] - Enter", nameof(DuplicateJob));
            _logger.LogDebug("[{_function_}] - Exit", nameof(DuplicateJob));

            return Task.FromResult((true, string.Empty));
        }

        public Task<(bool success, object job, string error)> GetCurrentJob()
        {
            _logger.LogDebug("[{_function_}] - Enter", nameof(GetCurrentJob));

            // Success only reports whether a current job has been set through SetCurrentJob. The
            // job is returned even when it is null.
            bool success = (MockData.CurrentJob != null);

            _logger.LogDebug("[{_function_}] - Exit", nameof(GetCurrentJob));

            return Task.FromResult((success, MockData.CurrentJob, string.Empty));
        }

        public (bool success, object user, string error) GetCurrentUser()
        {
            bool success = (MockData.CurrentUser != null);

            return (success, MockData.CurrentUser, string.Empty);
        }

        public async Task<(bool success, IVsxDynamicContainer container, int missingFrames, string error)> GetDynamicContainer(
            int timeoutMs = -1)
        {
            // timeoutMs is passed to the driver unchanged. missingFrames comes from the driver's
            // result as is.
            var res = await _connection.GetDynamicContainer(timeoutMs);
            return (res.state, res.container, res.missingFrames, res.error.Message);
        }

        public async Task<(bool success, string msg, string error)> GetFirmwareUpdateState(CancellationToken cancellationToken)
        {
            var reader = _connection.FirmwareStateChannelReader;
            // Without a reader no call is made, and the failure carries a fixed message instead of
            // a driver error.
            if (reader == null)
            {
                return (false, string.Empty, "No FirmwareStateMessageChannelReader found.");
            }
            // Waits for the next firmware state message, or until cancellationToken is cancelled.
            var state = await reader.ReadAsync(cancellationToken);

            return (true, state.Msg, string.Empty);
        }

        public Task<(bool success, List<object> jobs, string error)> GetJobs()
        {
            _logger.LogDebug("[{_function_}] - Enter", nameof(GetJobs));

            _logger.LogDebug("[{_function_}] - Exit", nameof(GetJobs));

            return Task.FromResult((true, MockData.Jobs, string.Empty));
        }

        public async Task<(bool success, List<Parameter> parameters, string error)> GetParameters(bool force_update)
        {
            _logger.LogDebug("[{_function_}] - Enter", nameof(GetParameters));
            try
            {
                // The device is queried only when forced or when nothing is cached yet. For
                // example, a first call with false fetches the list, and a second call with false
                // returns the same list with no round trip.
                if (force_update || _parameters == null)
                {
                    var (success, parameters, error) = await _connection.GetParameterList();
                    if (!success)
                    {
                        // Failures go to the static Serilog Log, not to _logger. The error text is
                        // passed as the message template.
                        Log.Error(error.Message, "{_function_}", nameof(GetParameters));
                    }
                    else
                    {
                        _parameters = parameters;
                    }

                    // On failure this returns the earlier cached list, which is null if no fetch
                    // has ever succeeded.
                    return (success, _parameters, error.Message);
                }
                else
                {
                    return (true, _parameters, "");
                }
            }
            finally
            {
                _logger.LogDebug("[{_function_}] - Exit", nameof(GetParameters));
            }
        }

        public async Task<(bool success, object value, string error)> GetParameterValue(string id)
        {
            _logger.LogDebug("[{_function_}] - Enter", nameof(GetParameterValue));

            var (success, value, error) = await _connection.GetSingleParameterValue(id);

            if (!success)
            {
                Log.Error(error.Message, "{_function_}", nameof(GetParameterValue));
            }

            _logger.LogDebug("[{_function_}] - Exit", nameof(GetParameterValue));

            return (success, value, error.Message);
        }

        public Task<(bool success, object template, string error)> GetTemplate(string id)
        {
            _logger.LogDebug("[{_function_}] - Enter", nameof(GetTemplate));

            // A null id gives no template and a failed result. Any other id must match exactly one
            // template, because Single throws when zero or several match.
            object template = (id == null) ? null : MockData.Templates.Single(t => t.Id == id);

            _logger.LogDebug("[{_function_}] - Exit", nameof(GetTemplate));

            var success = (template != null);

            return Task.FromResult((success, template, string.Empty));
        }

        public Task<(bool success, List<object> templates, string error)> GetTemplates()
        {
            _logger.LogDebug("[{_function_}] - Enter", nameof(GetTemplates));

            _logger.LogDebug("[{_function_}] - Exit", nameof(GetTemplates));

            return Task.FromResult((true, MockData.Templates, string.Empty));
        }

        public Task<(bool success, string error)> RenameJob(object job, string name)
        {
            _logger.LogDebug("[{_function_}] - Enter", nameof(RenameJob));

            _logger.LogDebug("[{_function_}] - Exit", nameof(RenameJob));

            return Task.FromResult((true, string.Empty));
        }

        public async Task<(bool success, string error)> SaveParameters()
        {
            _logger.LogDebug("[{_function_}] - Enter", nameof(SaveParameters));

            // Asks the device to store its current parameter set. This wrapper does not touch the
            // local _parameters cache.
            var (success, error) = await _connection.SaveParameterSetOnDevice();

            _logger.LogDebug("[{_function_}] - Exit", nameof(SaveParameters));

            return (success, error.Message);
        }

        public async Task<(bool success, string error)> SendFirmware(string filePath)
        {
            _logger.LogDebug("[{_function_}] - Enter", nameof(SendFirmware));

            var (success, error) = await _connection.SendFirmware(filePath);

            _logger.LogDebug("[{_function_}] - Exit", nameof(SendFirmware));

            return (success, error.Message);
        }

        public (bool success, int major, int minor) GetFirmwareVersion(string filePath)
        {
            // Reads the version from the file itself through the static driver call, so no open
            // connection is needed.
            var (success, version, _) = VsxProtocolDriver.GetFirmwareVersion(filePath);
            // A file that is no update has no version.
            return success ? (true, version.Major, version.Minor) : (false, 0, 0);
        }

        public Task<(bool success, string error)> SetCurrentJob(object job)
        {
            _logger.LogDebug("[{_function_}] - Enter", nameof(SetCurrentJob));

            // Stores the job in the shared MockData, so every wrapper instance sees the change.
            MockData.CurrentJob = job;

            _logger.LogDebug("[{_function_}] - Exit", nameof(SetCurrentJob));

            return Task.FromResult((true, string.Empty));
        }

        public Task<(bool success, string error)> SetCurrentUser(string username)
        {
            _logger.LogDebug("[{_function_}] - Enter", nameof(SetCurrentUser));

            // A null username clears the current user. Any other name must match one user, or the
            // login is refused and the current user stays.
            var found = (username == null) ? null : MockData.Users.SingleOrDefault(user => user.Name == username);
            if (username != null && found == null)
                return Task.FromResult((false, $"Unknown user {username}"));
            MockData.CurrentUser = found;

            _logger.LogDebug("[{_function_}] - Exit", nameof(SetCurrentUser));

            return Task.FromResult((true, string.Empty));
        }

        public async Task<(bool success, string error)> SetNetworkSettings(
            string ipAddress,
            string networkMask,
            string gateway,
            bool autoReconnect = true,
            int reconnectTimeout = 60 * 1000)
        {
            _logger.LogDebug("[{_function_}] - Enter", nameof(SetNetworkSettings));

            // Changing the address drops the link on purpose. Unsubscribing first keeps that
            // expected drop from being reported through OnDisconnect.
            _connection.OnDisconnect -= OnDisconnectWrapper;

            // An empty or null gateway is sent as 0.0.0.0.
            if (string.IsNullOrEmpty(gateway))
            {
                gateway = "0.0.0.0";
            }
            var (success, error) = await _connection.SetNetworkSettings(ipAddress, networkMask, gateway);
            if (!success)
            {
                // Refused: the link stays, so its disconnects are reported again.
                _connection.OnDisconnect += OnDisconnectWrapper;
                return (success, error.Message);
            }

            // Once the device has accepted the settings, the old link is closed, disposed and
            // cleared before any reconnect.
            await _connection.Disconnect();

            _connection.Dispose();
            _connection = null;

            // Without auto-reconnect _connection stays null. IsConnected then reports false, and
            // RefreshFirmwareVersion returns its no-connection error.
            if (!autoReconnect)
            {
                return (true, "");
            }

            try
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();
                // Elapsed time is checked only before each attempt. With the default 60000 ms, an
                // attempt that starts at 59999 ms still runs in full. The 1000 ms delay after each
                // failure spaces out the retries.
                while (sw.ElapsedMilliseconds <= reconnectTimeout)
                {
                    (bool reconnectSuccess, VsxProtocolDriver connection, Device deviceInfo, string reconnectError) = await _Connect(ipAddress);

                    // The new connection, device information and model fully replace the old ones
                    // before OnModelUpdated is raised. The event therefore carries the new model.
                    if (reconnectSuccess)
                    {
                        _connection = connection;
                        _connection.OnDisconnect += OnDisconnectWrapper;

                        Info = deviceInfo;
                        Model = CreateDeviceModel(deviceInfo, ipAddress);

                        OnModelUpdated?.Invoke(Model);

                        return (true, "");
                    }

                    await Task.Delay(1000);
                }
            }
            catch (Exception)
            {
                // ignore
            }

            // Reached when the time runs out or any exception ends the loop. Subscribers get the
            // last model with a fixed reconnect error.
            OnDisconnect?.Invoke(Model, "Network settings change: Reconnect error!");

            _logger.LogDebug("[{_function_}] - Exit", nameof(SetNetworkSettings));

            return (false, "Network settings change: Reconnect error!");
        }

        public async Task<(bool success, List<Parameter> dependentParameters, string error)> SetParameter(Parameter parameter, object value)
        {
            // dependentParameters is whatever the driver returns for this change. The
            // GetParameters cache is not updated here.
            var (success, dependentParameters, error) = await _connection.SetSingleParameterValue(parameter, value);
            return (success, dependentParameters, error.Message);
        }

        public async Task<(bool success, List<Parameter> dependentParameters, string error)> SetParameter(string id, object value)
        {
            var (success, dependentParameters, error) = await _connection.SetSingleParameterValue(id, value);
            return (success, dependentParameters, error.Message);
        }

        public (bool success, List<Parameter> dependentParameters, string error) SetParameterSync(Parameter parameter, object value)
        {
            // These defaults are replaced inside the lambda, which assigns the captured locals
            // before Wait returns.
            bool success = false;
            Error error = new();
            List<Parameter> dependentParameters = new();
            // The async driver call runs on the thread pool while this thread blocks in Wait, so
            // callers stay synchronous. A driver exception comes out of Wait wrapped in an
            // AggregateException.
            Task.Run(async () =>
            {
                (success, dependentParameters, error) = await _connection.SetSingleParameterValue(parameter, value);
                return (success, dependentParameters, error);
            }).Wait();

            return (success, dependentParameters, error.Message);
        }

        public (bool success, List<Parameter> dependentParameters, string error) SetParameterSync(string id, object value)
        {
            bool success = false;
            Error error = new();
            List<Parameter> dependentParameters = new();
            // Same blocking pattern as the Parameter overload, but the parameter is addressed by
            // its id.
            Task.Run(async () =>
            {
                (success, dependentParameters, error) = await _connection.SetSingleParameterValue(id, value);
                return (success, dependentParameters, error);
            }).Wait();

            return (success, dependentParameters, error.Message);
        }

        public async Task<(bool success, string error)> DownloadParameterSet(string destinationFileName)
        {
            var (success, error) = await _connection.DownloadParameterSet(destinationFileName);
            return (success, error.Message);
        }

        public async Task<(bool success, List<Parameter> parameters, string error)> LoadDefaultParameterSetOnDevice()
        {
            // The returned list comes straight from the driver. It is not stored in _parameters,
            // so a later GetParameters(false) can still return the older cached list.
            var (success, parameters, error) = await _connection.LoadDefaultParameterSetOnDevice();
            if (!success)
            {
                Log.Error(error.Message, "{_function_}", nameof(LoadDefaultParameterSetOnDevice));
            }

            return (success, parameters, error.Message);
        }

        public async Task<(bool success, string error)> UploadParameterSet(string sourceFileName)
        {
            var (success, error) = await _connection.UploadParameterSet(sourceFileName);
            return (success, error.Message);
        }

        public async Task<(bool success, string error)> UploadParameterSet(List<Parameter> parameterList)
        {
            var (success, error) = await _connection.UploadParameterSet(parameterList);
            return (success, error.Message);
        }

        public async Task<(bool success, string error)> RefreshFirmwareVersion()
        {
            // This is the one instance method here that checks for a missing connection before
            // using it.
            if (_connection == null)
            {
                return (false, "No connection available");
            }

            var res = await _connection.GetDeviceInformation();
            if (res.state)
            {
                // Updates the existing Model in place without raising OnModelUpdated. A null
                // device sets the version to null.
                Model.FirmwareVersion = res.device?.FirmwareVersion;
            }

            return (res.state, res.error.Message);
        }

        /// <summary>
        /// Static, and needs no connection. It writes a received message to a file through the
        /// driver.
        /// </summary>
        public static (bool success, string error) SaveData(string filename, IVsxMessage message)
        {
            var (success, error) = VsxProtocolDriver.SaveData(filename, message);
            return (success, error.Message);
        }

        public static (bool success, string error) Save3DPointCloudData(
    string filename,
    VsxImageData2Message x,
    VsxImageData2Message y,
    VsxImageData2Message z)
        {
            // Saves the x, y and z image messages together as one point cloud file through the
            // static driver call.
            var (success, error) = VsxProtocolDriver.Save3DPointCloudData(filename, x, y, z);
            return (success, error.Message);
        }



        /// <summary>
        /// Resets with the driver's current queue size, which clears queued containers. The result
        /// is always true.
        /// </summary>
        public bool ResetGrabber()
        {
            _connection.ResetDynamicContainerGrabber(_connection.DynamicContainerQueueSize);
            return true;
        }

        /// <summary>
        /// Shared by Connect and by the reconnect loop in SetNetworkSettings. It uses the static
        /// logger, so Connect must have set _slogger before this runs.
        /// </summary>
        private static async Task<(bool success, VsxProtocolDriver connection, Device deviceInfo, string error)> _Connect(string ipAddress)
        {
            _slogger.LogDebug("[{_function_}] - Enter", nameof(Connect));

            // Always connects on TCP port 50005 and allows 6000 ms for replies. The connect
            // attempt itself is limited to 1000 ms.
            var connection = VsxProtocolDriver.InitTcpDevice(ipAddress, 50005, "");
            connection.WaitTimeout = 6000;
            var (isConnected, connectionError) = await connection.Connect(1000);

            if (!isConnected)
            {
                _slogger?.LogError(
                    connectionError.Message,
                    "{_function_} - failed to connect with ipAddress = {IpAddress}",
                    nameof(Connect),
                    ipAddress);
                // A driver that fails to connect or report its information is disposed here, so
                // callers only ever receive a live connection.
                connection.Dispose();
                return (false, null, null, connectionError.Message);
            }
            var (isSuccess, deviceInfo, informationError) = await connection.GetDeviceInformation();

            if (!isSuccess)
            {
                _slogger?.LogError(informationError.Message, "{_function_}", "Connect");
                connection.Dispose();
                return (false, null, null, informationError.Message);
            }

            // Both grabbers are reset before the connection is handed out, using the driver's
            // queue sizes.
            connection.ResetDynamicContainerGrabber(connection.DynamicContainerQueueSize);
            connection.ResetLogMessageGrabber(connection.LogMessageQueueSize, -1);

            return (true, connection, deviceInfo, "");
        }

        private static Models.Device.DeviceModel CreateDeviceModel(Device device, string ipAddress)
        {
            // Every new model starts with status Ok and the text "No errors detected", whatever
            // state the device is actually in.
            return new Models.Device.DeviceModel(
                device.Identifier,
                device.SensorType,
                Models.DeviceStatus.Ok,
                "No errors detected",
                device.FirmwareVersion,
                device.MacAddress,
                ipAddress,
                device.NetworkMask,
                device.Gateway);
        }

        private void OnDisconnectWrapper(string ip, string error)
        {
            // The ip argument is dropped. Subscribers get the current Model instead, which is the
            // new one after a reconnect.
            OnDisconnect?.Invoke(Model, error);
        }
    }
}
