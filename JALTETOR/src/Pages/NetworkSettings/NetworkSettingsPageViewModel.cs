/*
 * Validates the current device's IP address and network mask on request and sends them, together
 * with the gateway, through the device service. Validation results are three-state so the view can
 * tell "not checked" from "invalid". Saving always validates again first, and it is skipped while
 * a save is still running. OnAppearing clears the results of an earlier visit.
 */
using System.Net;
using System.Threading.Tasks;
using JALTETOR.Model.Models.Device;
using JALTETOR.Model.Services;
using JALTETOR.Pages.Base;
using JALTETOR.Utils.Commanding;
using JALTETOR.Utils.UnitNS;
using Microsoft.Extensions.Logging;

namespace JALTETOR.Pages.NetworkSettings
{
    /// <summary>
    /// Edits the network settings of the current device and sends them to it.
    /// </summary>
    public class NetworkSettingsPageViewModel : BasePageViewModel
    {
        private readonly IDeviceService _deviceService;
        /// <summary>
        /// null means not checked yet, false invalid, true valid.
        /// </summary>
        private bool? _isIpAddressValid;
        private bool? _isNetworkMaskValid;
        private bool _isSaveSuccess;

        public NetworkSettingsPageViewModel(IDeviceService deviceService, BasePageVMDependencies basePageVmDependencies,
            ILogger<NetworkSettingsPageViewModel> logger = null) : base(basePageVmDependencies, true, logger)
        {
            _deviceService = deviceService;
            ValidateIpAddressCommand = new AsyncCommand(ValidateIpAddressCommandExecute);
            ValidateNetworkMaskCommand = new AsyncCommand(ValidateNetworkMaskCommandExecute);
            SaveCommand = new AsyncCommand(SaveCommandExecute);
        }

        public DeviceModel Device => _deviceService.DeviceModel;

        public IAsyncCommand ValidateIpAddressCommand { get; }
        public IAsyncCommand ValidateNetworkMaskCommand { get; }
        public IAsyncCommand SaveCommand { get; }

        public bool? IsIpAddressValid
        {
            get => _isIpAddressValid;
            set
            {
                if (_isIpAddressValid == value) return;
                _isIpAddressValid = value;
                OnPropertyChanged();
            }
        }

        public bool? IsNetworkMaskValid
        {
            get => _isNetworkMaskValid;
            set
            {
                if (_isNetworkMaskValid == value) return;
                _isNetworkMaskValid = value;
                OnPropertyChanged();
            }
        }

        public bool IsSaveSuccess
        {
            get => _isSaveSuccess;
            set
            {
                if (_isSaveSuccess == value) return;
                _isSaveSuccess = value;
                OnPropertyChanged();
            }
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            // Each visit shows the current device without the result of an earlier visit.
            IsIpAddressValid = null;
            IsNetworkMaskValid = null;
            IsSaveSuccess = false;
            OnPropertyChanged(nameof(Device));
        }

        private Task<Unit> ValidateIpAddressCommandExecute()
        {
            IsIpAddressValid = IsIpV4Address(Device?.IpAddress);
            return Task.FromResult(Unit.Default);
        }

        private Task<Unit> ValidateNetworkMaskCommandExecute()
        {
            IsNetworkMaskValid = IsNetworkMask(Device?.NetworkMask);
            return Task.FromResult(Unit.Default);
        }

        /// <summary>
        /// Sends nothing while the address or the mask is not valid.
        /// </summary>
        private async Task<Unit> SaveCommandExecute()
        {
            _logger?.LogDebug("[{_function_}] - Enter", nameof(SaveCommandExecute));
            // Both checks run again on the current values, so a valid flag from before an edit is
            // never reused.
            await ValidateIpAddressCommandExecute();
            await ValidateNetworkMaskCommandExecute();
            // While a save is running, IsBusy makes a second save return at once.
            if (IsBusy || IsIpAddressValid != true || IsNetworkMaskValid != true) return Unit.Default;

            IsBusy = true;
            IsSaveSuccess = false;
            var (success, message) = await _deviceService.SetNetworkSettings(Device.IpAddress, Device.NetworkMask, Device.Gateway);
            // Reflects only the result of the latest send.
            IsSaveSuccess = success;
            IsBusy = false;
            if (!success)
                _logger?.LogWarning("[{_function_}] - {Message}", nameof(SaveCommandExecute), message);

            _logger?.LogDebug("[{_function_}] - Exit", nameof(SaveCommandExecute));
            return Unit.Default;
        }

        /// <summary>
        /// The count of four parts is needed because IPAddress.TryParse also accepts short forms
        /// such as "10.1" and IPv6 text. A null text gives a null length, which is not 4, so the
        /// result is false.
        /// </summary>
        private static bool IsIpV4Address(string text)
            => text?.Split('.').Length == 4 && IPAddress.TryParse(text, out _);

        /// <summary>
        /// A mask is a run of one bits followed only by zero bits, e.g. 255.255.255.0.
        /// </summary>
        private static bool IsNetworkMask(string text)
        {
            if (!IsIpV4Address(text)) return false;
            var bytes = IPAddress.Parse(text).GetAddressBytes();
            var hostBits = ~(uint)(bytes[0] << 24 | bytes[1] << 16 | bytes[2] << 8 | bytes[3]);
            return (hostBits & (hostBits + 1)) == 0;
        }
    }
}
