/*
 * Tracks open device connections keyed by MAC address, a persisted list of manually added devices
 * and a current device, and merges UDP discovery results with the added list into DeviceList.
 * Connect opens an ApiWrapper, initialises a ParameterCache from the injected factory, and only
 * then registers the pair and subscribes to its events; Disconnect undoes those steps and clears
 * the current device if it was the one closed. CheckConnection probes reachability by connecting
 * and then disconnecting, unless a connection to that IP is already open. Added devices and the
 * current device are written to app state under fixed keys, and Init loads the added list back.
 */
using JALTETOR.Model.Api;
using JALTETOR.Model.Models;
using JALTETOR.Model.Models.Device;
using JALTETOR.Model.Models.Parameter;
using JALTETOR.Model.Services;
using JALTETOR.Utils.AppState;
using JALTETOR.Utils.UnitNS;
using Microsoft.Extensions.Logging;
using LORVINOR.Types;
using LORVINOR.VsxDriver;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace JALTETOR.Model.Device
{
    /// <summary>
    /// Device Manager
    /// </summary>
    public class DeviceManager : IDeviceManagerService, INotifyPropertyChanged
    {
        private readonly Microsoft.Extensions.Logging.ILogger<DeviceManager> _logger = null;
        private readonly ILoggerFactory _loggerFactory = null;

        private readonly IRouter _router;
        private readonly IAppState _appState;
        /// <summary>
        /// Called once per Connect, after the wrapper opens and before it is registered.
        /// </summary>
        private readonly Func<ApiWrapper, ParameterCache> _parameterCacheCreator;

        internal class DeviceData
        {
            public ApiWrapper apiWrapper;
            public ParameterCache parameterCache;
        }
        /// <summary>
        /// A MAC address can hold only one entry; Connect relies on TryAdd failing for a duplicate.
        /// </summary>
        private Dictionary<string, DeviceData> _connections = new Dictionary<string, DeviceData>();
        /// <summary>
        /// Emptied and refilled by each successful UpdateUdpDevices run and handed out by reference
        /// through GetUdpDevices, so holders see the refill.
        /// </summary>
        private readonly ObservableCollection<DeviceModel> _udpDevices = new ObservableCollection<DeviceModel>();

        /// <summary>
        /// Rebuilt from empty by every UpdateDeviceList call.
        /// </summary>
        public ObservableCollection<DeviceModel> DeviceList { get; } = new ObservableCollection<DeviceModel>();

        /// <summary>
        /// Null when there is no current device or when its MAC has no open connection.
        /// </summary>
        internal DeviceData CurrentDeviceData
        {
            get
            {
                if (_model.CurrentDevice == null)
                    return null;

                if (_connections.TryGetValue(_model.CurrentDevice?.MacAddress, out DeviceData data))
                    return data;

                return null;
            }
        }

        private DeviceManagerModel _model = new DeviceManagerModel();
        public DeviceModel CurrentDevice => _model.CurrentDevice;
        public ObservableCollection<DeviceModel> AddedDevices => _model.AddedDevices;
        public event PropertyChangedEventHandler PropertyChanged;

        public DeviceManager(IRouter router, IAppState appState, Func<ApiWrapper, ParameterCache> parameterCacheCreator,
            Microsoft.Extensions.Logging.ILogger<DeviceManager> logger, ILoggerFactory loggerFactory)
        {
            _router = router;
            _appState = appState;
            _parameterCacheCreator = parameterCacheCreator;
            // Any change raised by the inner model is re-raised by this manager with the same
            // event args.
            _model.PropertyChanged += OnModelPropertyChanged;

            _logger = logger;
            _loggerFactory = loggerFactory;
        }
        public void OnModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(this, args);
        }

        /// <summary>
        /// A reachable device that was not already open ends with no connection held. If the
        /// disconnect step fails, the call reports failure even though the connect worked.
        /// </summary>
        public async Task<(bool success, DeviceModel device, string error)> CheckConnection(string ipAddress)
        {
            _logger?.LogDebug("[{_function_}] - Enter", nameof(CheckConnection));
            // A device already open here is reachable; probing it again would be refused as already connected.
            var open = _connections.Values.FirstOrDefault(a => a.apiWrapper.Model.IpAddress == ipAddress)?.apiWrapper;
            if (open != null)
                return (true, open.Model, string.Empty);
            (bool success, DeviceModel deviceModel, string error) = await Connect(ipAddress);
            if (!success)
                return (success, null, error);

            (bool disconnectSuccess, string disconnectError) = await Disconnect(deviceModel);
            if (!disconnectSuccess)
                return (false, null, disconnectError);

            _logger?.LogDebug("[{_function_}] - Exit", nameof(CheckConnection));
            return (true, deviceModel, string.Empty);
        }

        public async Task<(bool success, DeviceModel device, string error)> Connect(string ipAddress)
        {
            _logger?.LogDebug("[{_function_}] - Enter", nameof(Connect));
            (bool success, ApiWrapper device, string error) = await ApiWrapper.Connect(ipAddress, _loggerFactory);
            if (!success)
                return (success, null, error);

            // If Init fails, the wrapper is disposed before any handler is attached, so nothing is
            // left registered.
            var parameterCache = _parameterCacheCreator(device);
            (success, error) = await parameterCache.Init();
            if (!success)
            {
                device?.Dispose();
                return (success, null, error);
            }

            // Handlers are attached before registration; the duplicate path disposes the wrapper,
            // so both paths leave no live subscription to an unregistered wrapper.
            device.OnDisconnect += OnDisconnect;
            device.OnModelUpdated += OnModelUpdated;
            // A MAC address that is already connected keeps its connection; the new wrapper is
            // disposed (which drops its handlers) and the connect fails.
            if (!_connections.TryAdd(device.Model.MacAddress, new DeviceData { apiWrapper = device, parameterCache = parameterCache }))
            {
                device.Dispose();
                return (false, null, "Device already connected");
            }
            _logger?.LogDebug("[{_function_}] - Exit", nameof(Connect));
            return (true, device.Model, string.Empty);
        }

        /// <summary>
        /// Only open connections are searched and the first IP match wins; an unknown IP fails
        /// without touching anything.
        /// </summary>
        public async Task<(bool success, string error)> Disconnect(string ip)
        {
            var device = _connections.Values.FirstOrDefault(a => a.apiWrapper.Model.IpAddress == ip)?.apiWrapper;
            if (device != null)
                return await Disconnect(device.Model);
            return (false, "Device not found");
        }
        public async Task<(bool success, string error)> Disconnect(DeviceModel device)
        {
            _logger?.LogDebug("[{_function_}] - Enter", nameof(Disconnect));
            bool success = true;
            string error = "";
            // The lookup is by MAC, so any model object carrying the right MAC closes the
            // connection.
            if (device != null && _connections.TryGetValue(device.MacAddress, out DeviceData deviceData))
            {
                var connection = deviceData.apiWrapper;
                // Detached before SetCurrentUser and Dispose, so events raised during teardown no
                // longer reach OnDisconnect or OnModelUpdated.
                connection.OnDisconnect -= OnDisconnect;
                connection.OnModelUpdated -= OnModelUpdated;
                // Clears the user on the device while the connection is still open.
                await connection.SetCurrentUser(null);
                connection.Dispose();
                _connections.Remove(device.MacAddress);

                // Reference comparison: the current device is cleared only when the same object
                // was passed, not merely one with the same MAC.
                if (CurrentDevice == device)
                {
                    await UnsetCurrentDevice();
                }
            }
            else
            {
                success = false;
                error = "Device not in device list";
            }
            _logger?.LogDebug("[{_function_}] - Exit", nameof(Disconnect));
            return (success, error);
        }

        /// <summary>
        /// Only disposes and forgets each wrapper; it does not detach handlers, clear the current
        /// user or unset the current device.
        /// </summary>
        public Task<Unit> DisconnectAll()
        {
            _logger?.LogDebug("[{_function_}] - Enter", nameof(DisconnectAll));
            foreach (var pair in _connections)
            {
                pair.Value.apiWrapper.Dispose();
            }
            _connections.Clear();
            _logger?.LogDebug("[{_function_}] - Exit", nameof(DisconnectAll));
            return Task.FromResult(Unit.Default);
        }

        public async Task<Unit> AddDevice(DeviceModel device)
        {
            _logger?.LogDebug("[{_function_}] - Enter", nameof(AddDevice));
            // ToList snapshots the list so entries can be removed while iterating. Adding a device
            // whose MAC is already stored drops the old entry and appends the new one at the end.
            foreach (var d in _model.AddedDevices.ToList().Where(d => d.MacAddress == device.MacAddress))
                _model.AddedDevices.Remove(d);
            _model.AddedDevices.Add(device);
            _logger?.LogDebug("[{_function_}] - Exit", nameof(AddDevice));
            // The whole added list is persisted after every change.
            return await _appState.PutObject(ToAppStateKey(Keys.AddedDevices), _model.AddedDevices);
        }
        public async Task<Unit> RemoveDevice(DeviceModel device)
        {
            _logger?.LogDebug("[{_function_}] - Enter", nameof(RemoveDevice));
            var added_device = _model.AddedDevices.FirstOrDefault(d => d.MacAddress == device.MacAddress);
            if (added_device != null)
                _model.AddedDevices.Remove(added_device);

            // The same MAC is then looked up in the merged display list.
            added_device = DeviceList.FirstOrDefault(d => d.MacAddress == device.MacAddress);
            if (added_device != null)
            {
                // Removed while still flagged: the overview drops only a manually added entry.
                if (!added_device.IsReachable)
                    DeviceList.Remove(added_device);
                // Cleared whether or not the entry stays in the display list.
                added_device.IsManuallyAdded = false;
            }

            _logger?.LogDebug("[{_function_}] - Exit", nameof(RemoveDevice));
            return await _appState.PutObject(ToAppStateKey(Keys.AddedDevices), _model.AddedDevices);
        }

        /// <summary>
        /// device must not be null: the model is set first and then device.Type is read. Use
        /// UnsetCurrentDevice to clear.
        /// </summary>
        public async Task<Unit> SetCurrentDevice(DeviceModel device)
        {
            _logger?.LogDebug("[{_function_}] - Enter", nameof(SetCurrentDevice));
            _model.CurrentDevice = device;

            // The router is told the sensor type of the new current device.
            _router.CurrentSensortype = device.Type;
            _logger?.LogDebug("[{_function_}] - Exit", nameof(SetCurrentDevice));
            return await _appState.PutObject(ToAppStateKey(Keys.CurrentDevice), _model.CurrentDevice);
        }

        public async Task<Unit> UnsetCurrentDevice()
        {
            _logger?.LogDebug("[{_function_}] - Enter", nameof(UnsetCurrentDevice));
            _model.CurrentDevice = null;
            _logger?.LogDebug("[{_function_}] - Exit", nameof(UnsetCurrentDevice));
            // The stored entry is invalidated rather than overwritten with null.
            return await _appState.InvalidateObject<DeviceModel>(ToAppStateKey(Keys.CurrentDevice));
        }
        /// <summary>
        /// Only the added list is loaded here; the stored current device is not read back. With
        /// nothing stored, the existing empty collection is kept.
        /// </summary>
        public async Task<Unit> Init()
        {
            _logger?.LogDebug("[{_function_}] - Enter", nameof(Init));
            var res = await _appState.GetObject<ObservableCollection<DeviceModel>>(ToAppStateKey(Keys.AddedDevices));
            // Replaces the collection instance, so anyone still holding the earlier AddedDevices
            // reference keeps the old one.
            if (res != null) _model.AddedDevices = res;
            _logger?.LogDebug("[{_function_}] - Exit", nameof(Init));
            return Unit.Default;
        }

        public ObservableCollection<DeviceModel> GetUdpDevices() => _udpDevices;

        /// <summary>
        /// Fails only when discovery itself fails. Each found device is then probed in turn, and
        /// the model returned by the probe, not the discovery entry, is what gets stored; failed
        /// probes are logged and skipped.
        /// </summary>
        public async Task<(bool success, string error)> UpdateUdpDevices()
        {
            _logger?.LogDebug("[{_function_}] - Enter", nameof(UpdateUdpDevices));
            var (udpSuccess, udpDevices, udpError) = await VsxProtocolDriver.UdpDeviceList();
            if (!udpSuccess)
                return (false, udpError.Message);

            // Cleared only after discovery succeeds, so a failed discovery leaves the previous
            // results in place.
            _udpDevices.Clear();
            if (udpDevices.Count > 0)
            {
                foreach (var udpDevice in udpDevices)
                {
                    var (success, deviceModel, error) = await CheckConnection(udpDevice.IpAddress);
                    if (success)
                        _udpDevices.Add(deviceModel);
                    else _logger?.LogError(error, "{_function_}", nameof(UpdateUdpDevices));
                }
            }
            _logger?.LogDebug("[{_function_}] - Exit", nameof(UpdateUdpDevices));
            return (true, string.Empty);
        }

        public async Task<Unit> UpdateDeviceList()
        {
            DeviceList.Clear();
            // The result is ignored; after a failed discovery the previous _udpDevices are merged
            // again.
            await UpdateUdpDevices();
            foreach (var device in _udpDevices)
            {
                var added_device = AddedDevices.FirstOrDefault(d => d.MacAddress == device.MacAddress);
                if (added_device != null)
                {
                    // Marks the discovered object, not the stored entry, as manually added.
                    device.IsManuallyAdded = true;
                }
                device.IsReachable = true;
                // Devices of unknown type are left out of DeviceList but stay in _udpDevices.
                if(CheckDeviceTypeValid(device))
                    DeviceList.Add(device);
            }
            foreach (var device in AddedDevices)
            {
                // Flags are set before the duplicate check, so a stored entry is marked even when
                // the discovered object is the one shown.
                device.IsReachable = false;
                device.IsManuallyAdded = true;
                // Ignore if device is already in DeviceList
                if (DeviceList.FirstOrDefault(d => d.MacAddress == device.MacAddress) != null)
                    continue;

                if (CheckDeviceTypeValid(device))
                    DeviceList.Add(device);

                // Probed even when the type check kept the entry out of the list.
                var (success, deviceModel, error) = await CheckConnection(device.IpAddress);
                // The short-circuit avoids reading deviceModel when the probe failed. The MAC
                // check makes a stored entry whose IP now answers with a different MAC count as
                // unreachable.
                device.IsReachable = success && device.MacAddress == deviceModel.MacAddress;
            }

            return Unit.Default;
        }

        /// <summary>
        /// Runs when a wrapper reports a disconnect; navigation to the root page happens only if
        /// the connection was still registered.
        /// </summary>
        private async void OnDisconnect(DeviceModel model, string msg)
        {
            _logger?.LogDebug("[{_function_}] - Enter", nameof(OnDisconnect));
            var (success, error) = await Disconnect(model);
            if (success)
                await _router.GoToRootPage();
            _logger?.LogDebug("[{_function_}] - Exit", nameof(OnDisconnect));
        }

        /// <summary>
        /// Updates for other devices are ignored; for the current one, SetCurrentDevice swaps in
        /// the updated object and persists it.
        /// </summary>
        private async void OnModelUpdated(DeviceModel model)
        {
            if (model.MacAddress == _model.CurrentDevice?.MacAddress)
            {
                await SetCurrentDevice(model);
            }
        }

        /// <summary>
        /// Names become part of the stored key through ToAppStateKey.
        /// </summary>
        private enum Keys
        {
            CurrentDevice,
            AddedDevices,
        }

        /// <summary>
        /// Example: Keys.AddedDevices gives "PribeRo_AppState_AddedDevices".
        /// </summary>
        private string ToAppStateKey(Keys key) => string.Format("PribeRo_AppState_{0}", key);

        /// <summary>
        /// Null and UNKNOWN are rejected.
        /// </summary>
        private bool CheckDeviceTypeValid(DeviceModel device)
        {
            return device != null && device.Type != DeviceModel.Sensortype.UNKNOWN;
        }
    }
}
