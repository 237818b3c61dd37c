/*
 * A page view model for adding a device by address. The user types an address, and the check
 * command asks the device manager service to test the connection. The returned device is kept only
 * when it is a known sensor type, and the outcome sets a three-state validity flag that gates the
 * add command. Adding registers the device with the manager service and then navigates one page
 * up. Editing the address or showing the page again resets the flag to null, so a new check is
 * needed before adding.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using JALTETOR.Model.Services;
using JALTETOR.Pages.Base;
using JALTETOR.Utils.Commanding;
using JALTETOR.Utils.UnitNS;
using Microsoft.Extensions.Logging;

namespace JALTETOR.Pages.AddDevice
{
    public class AddDevicePageViewModel : BasePageViewModel
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private Model.Models.Device.DeviceModel _device;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private string _ipValidErrorDescription;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private bool? _isIpAddressValid;

        private readonly IDeviceManagerService _deviceManagerService;
        private readonly IDeviceService _deviceService;
        private readonly IRouter _router;
        /// <summary>
        /// This starting value is overwritten with an empty string whenever OnAppearing runs.
        /// </summary>
        private string _ipAddress = "192.168.2.4";

        public AddDevicePageViewModel(IDeviceManagerService deviceManagerService, IDeviceService deviceService,
            IRouter router, BasePageVMDependencies basePageVmDependencies, ILogger<AddDevicePageViewModel> logger = null) : base(
            basePageVmDependencies, false, logger)
        {
            _deviceManagerService = deviceManagerService;
            _deviceService = deviceService;
            _router = router;
            // No can-execute predicate is passed here, so blank text is handled inside
            // CheckIpAddressCommandExecute instead.
            CheckIpAddressCommand = new AsyncCommand(CheckIpAddressCommandExecute);
            AddDeviceToDeviceOverviewCommand = new AsyncCommand(AddDeviceToDeviceOverviewCommandExecute,
                AddDeviceToDeviceOverviewCommandCanExecute);
        }

        public IAsyncCommand AddDeviceToDeviceOverviewCommand { get; }
        public IAsyncCommand CheckIpAddressCommand { get; }

        public Model.Models.Device.DeviceModel Device
        {
            get => _device;
            set
            {
                if (Equals(_device, value))
                {
                    return;
                }

                _device = value;
                OnPropertyChanged();
            }
        }

        public string IpAddress
        {
            get => _ipAddress;
            set
            {
                if (string.Equals(_ipAddress, value, StringComparison.Ordinal))
                {
                    return;
                }

                _ipAddress = value;
                OnPropertyChanged();
                // Any real edit invalidates the previous check. Null means not checked, which
                // makes the add command's can-execute false until the check runs again.
                IsIpAddressValid = null;
            }
        }

        public string IpValidErrorDescription
        {
            get => _ipValidErrorDescription;
            set
            {
                if (string.Equals(_ipValidErrorDescription, value, StringComparison.Ordinal))
                {
                    return;
                }

                _ipValidErrorDescription = value;
                OnPropertyChanged();
            }
        }

        public bool? IsIpAddressValid
        {
            get => _isIpAddressValid;
            set
            {
                // Nullable comparison treats null == null as equal, so setting null twice raises
                // no notifications.
                if (IsIpAddressValid == value)
                {
                    return;
                }

                _isIpAddressValid = value;
                // Notifies about the command property and then calls RaiseCanExecuteChanged, so
                // bound controls re-query whether adding is allowed.
                OnPropertyChanged(nameof(AddDeviceToDeviceOverviewCommand));
                OnIsIpAddressValidChanged();
                OnPropertyChanged();
            }
        }
        
        public override void OnAppearing()
        {
            base.OnAppearing();
            _logger?.LogDebug($"[{{_function_}}] - Enter", nameof(OnAppearing));

            // Clears state left from an earlier visit. IsIpAddressValid is reset explicitly
            // because the IpAddress setter only resets it when the text changes, which it does not
            // if the text was already empty.
            Device = null;
            IpAddress = string.Empty;
            IsIpAddressValid = null;

            _logger?.LogDebug($"[{{_function_}}] - Exit", nameof(OnAppearing));
        }

        public void OnIsIpAddressValidChanged()
        {
            AddDeviceToDeviceOverviewCommand.RaiseCanExecuteChanged();
        }

        private bool AddDeviceToDeviceOverviewCommandCanExecute()
        {
            // Only an explicit true passes; both null (unchecked) and false block adding.
            return IsIpAddressValid == true;
        }

        private async Task<Unit> AddDeviceToDeviceOverviewCommandExecute()
        {
            _logger?.LogDebug($"[{{_function_}}] - Enter", nameof(AddDeviceToDeviceOverviewCommandExecute));
            // If Device is null, nothing is added, but the page still navigates up.
            if (Device != null)
                await _deviceManagerService.AddDevice(Device);
            // Navigation is awaited after the add, so the device is registered before the page
            // leaves.
            await _router.GoPageUp(false);
            _logger?.LogDebug($"[{{_function_}}] - Exit", nameof(AddDeviceToDeviceOverviewCommandExecute));
            return Unit.Default;
        }

        private async Task<Unit> CheckIpAddressCommandExecute()
        {
            _logger?.LogDebug($"[{{_function_}}] - Enter", nameof(CheckIpAddressCommandExecute));

            // IsNullOrWhiteSpace already covers the empty case; "" and "   " both give false here.
            var isIpValid = !string.IsNullOrEmpty(IpAddress) && !string.IsNullOrWhiteSpace(IpAddress);
            // The connection check runs even when the text is blank; its tuple gives validity, the
            // device and an error message.
            var (isDeviceValid, device, errorMessage) = await _deviceManagerService.CheckConnection(IpAddress);

            // A device that answers but is of no known sensor type is dropped here, so Device stays
            // null and the add command cannot run.
            Device = isDeviceValid
                ? device is {Type: not Model.Models.Device.DeviceModel.Sensortype.UNKNOWN}
                    ? device
                    : null
                : null;
            // Valid only when the text is non-blank, the connection check passed and the device is
            // a supported sensor; any other result disables the add command.
            IsIpAddressValid = isIpValid && isDeviceValid && Device != null;
            // When the connection succeeded but the device was rejected, the service's message is
            // replaced with fixed unsupported-device text. Otherwise the service's own message is
            // shown as is.
            if (isDeviceValid && Device == null) errorMessage = "Device not supported by PribeRo";
            IpValidErrorDescription = errorMessage;

            _logger?.LogDebug($"[{{_function_}}] - Exit", nameof(CheckIpAddressCommandExecute));
            return Unit.Default;
        }
    }
}
