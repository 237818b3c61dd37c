/*
 * Presents one DeviceModel to the device overview as a bindable item, exposing its values through
 * read-only pass-through properties and two async commands. The constructor subscribes to the
 * model's PropertyChanged, so each model change is re-raised from this view model, along with
 * derived notifications for Image and the select command's enabled state. Removing hands the model
 * to the device manager service. Selecting connects it through the device service, guarded by
 * IsBusy against overlapping runs.
 */
using JALTETOR.Model.Models;
using JALTETOR.Model.Models.Device;
using JALTETOR.Model.Services;
using JALTETOR.Utils.Commanding;
using JALTETOR.Utils.UnitNS;
using JALTETOR.ViewModels;
using Microsoft.Extensions.Logging;
using System.ComponentModel;
using System.Threading.Tasks;
using IAsyncCommand = JALTETOR.Utils.Commanding.IAsyncCommand;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace JALTETOR.Pages.DeviceOverview.Controls
{
    public class DeviceViewModel : BaseViewModel
    {
        #region Fields

        private readonly IDeviceManagerService _deviceManagerService;
        private readonly IDeviceService _deviceService;
        private readonly ILogger<DeviceViewModel> _logger;
        private readonly IRouter _router;
        private readonly IUserService _userService;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// The logger defaults to null, so every log call below goes through the null-conditional
        /// operator.
        /// </summary>
        public DeviceViewModel(IDeviceService deviceService, IDeviceManagerService deviceManagerService, IRouter router, IUserService userService,
            DeviceModel deviceModel, ILogger<DeviceViewModel> logger = null)
        {
            _deviceManagerService = deviceManagerService;
            _deviceService = deviceService;
            _router = router;
            _userService = userService;
            Model = deviceModel;
            // Model has to be assigned before this subscription, since HandlePropertyChanged only
            // forwards events whose sender is Model.
            Model.PropertyChanged += HandlePropertyChanged;
            _logger = logger;

            // Commands
            RemoveDeviceCommand = new AsyncCommand(RemoveDeviceCommandExecute);
            // Only select gets a can-execute predicate, tied to IsReachable below; remove is built
            // without one.
            SelectDeviceCommand = new AsyncCommand(SelectDeviceCommandExecute, SelectDeviceCommandCanExecute);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Picks a bundled picture by sensor type. For example, SR3D_TOF gives "sr3d_tof.png", and
        /// any other type yields an empty string.
        /// </summary>
        public string Image => Model.Type switch
        {
            DeviceModel.Sensortype.SR3D_STEREO => "sr3d_stereo.png",
            DeviceModel.Sensortype.SR3D_TOF => "sr3d_tof.png",
            _ => string.Empty
        };

        public DeviceModel Model { get; }

        #endregion Properties

        #region Commands And Handlers

        public string IpAddress => Model.IpAddress;

        public string MacAddress => Model.MacAddress;

        public IAsyncCommand RemoveDeviceCommand { get; }

        public IAsyncCommand SelectDeviceCommand { get; }

        public string Name => Model.Name;

        public DeviceStatus Status => Model.Status;

        public string StatusDescription => Model.StatusDescription;

        public DeviceModel.Sensortype Type => Model.Type;
        public bool IsManuallyAdded => Model.IsManuallyAdded;
        public bool IsReachable => Model.IsReachable;

        private bool SelectDeviceCommandCanExecute() => IsReachable;

        private async Task<Unit> RemoveDeviceCommandExecute()
        {
            // Removal is left entirely to the device manager service. Unit.Default only fills the
            // command's Task<Unit> result.
            await _deviceManagerService.RemoveDevice(Model);
            return Unit.Default;
        }

        private void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender == Model)
            {
                // Every model property is forwarded under its own name, which works because the
                // wrapper properties here share the model's names.
                OnPropertyChanged(e.PropertyName);
                // A change to Type also re-raises Image; select is allowed only for a reachable
                // device, so a reachability change has the command check again.
                if (e.PropertyName == nameof(DeviceModel.Type))
                    OnPropertyChanged(nameof(Image));
                else if (e.PropertyName == nameof(DeviceModel.IsReachable))
                    SelectDeviceCommand.RaiseCanExecuteChanged();
            }
        }

        private async Task<Unit> SelectDeviceCommandExecute()
        {
            // The doubled braces leave a literal {_function_} placeholder in the message template,
            // which the logger fills with the method name.
            _logger?.LogDebug($"[{{_function_}}] - Enter", nameof(SelectDeviceCommandExecute));

            // Drops a second select while a connect is running; IsBusy is reset even if
            // ConnectDevice throws, so later selects are taken again.
            if (IsBusy)
                return Unit.Default;

            // The flag is set before the await, so a select that arrives while the connection is
            // pending sees it.
            IsBusy = true;

            try
            {
                await _deviceService.ConnectDevice(Model);
            }
            finally
            {
                IsBusy = false;
            }

            // This line is reached only when ConnectDevice finishes without throwing. An exception
            // leaves the method right after the finally block resets IsBusy.
            _logger?.LogDebug($"[{{_function_}}] - Exit", nameof(SelectDeviceCommandExecute));

            return Unit.Default;
        }

        #endregion Commands And Handlers
    }
}
