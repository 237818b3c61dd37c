/*
 * Backs the dashboard page: when the page appears it subscribes to device manager changes, loads
 * the current user and rebuilds the main and sub task lists from the router. For each task it sets
 * an image name from the connected sensor type and the task id, and it enables or disables the
 * task from the user's permissions. The user is assigned before the task loops because the
 * permission check reads it. When the page disappears it unsubscribes, and the logout command
 * closes the device through the device service.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;
using JALTETOR.Model.Models.Device;
using JALTETOR.Model.Models.User;
using JALTETOR.Model.Services;
using JALTETOR.Pages.Base;
using JALTETOR.Utils.Commanding;
using JALTETOR.Utils.UnitNS;
using Microsoft.Extensions.Logging;

namespace JALTETOR.Pages.Dashboard
{
    public class DashboardPageViewModel : BasePageViewModel
    {
        #region PrivateProperties

        /// <summary>
        /// Hidden from debugger variable windows.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private UserModel _user;
        
        private readonly IDeviceManagerService _deviceManagerService;
        private readonly IDeviceService _deviceService;
        private readonly IRouter _router;
        private readonly IUserService _userService;

        private List<IRouterElement> _mainTasks;
        private List<IRouterElement> _subTasks;

        #endregion

        #region PublicProperties

        /// <summary>
        /// Read live from the device service on every access, so no copy is kept; views learn of
        /// changes through OnAppPropertyChanged.
        /// </summary>
        public DeviceModel Device => _deviceService.DeviceModel;

        public List<IRouterElement> MainTasks
        {
            get => _mainTasks;
            set
            {
                // List does not override Equals, so this is a reference check: assigning the same
                // list instance raises no notification, but a different instance does even with
                // identical contents.
                if (Equals(MainTasks, value)) return;
                _mainTasks = value;
                RaisePropertyChanged(() => MainTasks);
                OnPropertyChanged(nameof(MainTasks));
            }
        }
        
        public List<IRouterElement> SubTasks
        {
            get => _subTasks;
            set
            {
                if (Equals(SubTasks, value)) return;
                _subTasks = value;
                RaisePropertyChanged(() => SubTasks);
                OnPropertyChanged(nameof(SubTasks));
            }
        }

        public UserModel User
        {
            get => _user;
            set
            {
                if (Equals(_user, value)) return;
                _user = value;
                // Username is derived from User, so it is notified alongside it.
                OnPropertyChanged(nameof(Username));
                OnPropertyChanged(nameof(User));
            }
        }

        /// <summary>
        /// Null when no user is set.
        /// </summary>
        public string Username => User?.Name;

        public IAsyncCommand LogoutCommand { get; }

        #endregion

        public DashboardPageViewModel(IDeviceManagerService deviceManagerService,
                                      IRouter router,
                                      IDeviceService deviceService,
                                      IUserService userService,
                                      BasePageVMDependencies basePageVmDependencies,
                                      ILogger<DashboardPageViewModel> logger = null)
            : base(basePageVmDependencies, false, logger)
        {
            _deviceManagerService = deviceManagerService;
            _router = router;
            _deviceService = deviceService;
            _userService = userService;

            LogoutCommand = new AsyncCommand(LogoutCommandExecute);
        }

        #region Overrides

        public override void OnAppearing()
        {
            base.OnAppearing();
            
            _logger?.LogDebug("[{_function_}] - Enter", nameof(OnAppearing));

            // Paired with the removal in OnDisappearing; without it, each appearance would add
            // another handler and duplicate Device notifications.
            _deviceManagerService.PropertyChanged += OnAppPropertyChanged;

            // Get current user
            (var success, UserModel userModel, string message ) = _userService.GetCurrentUser();
            // Must precede the task loops, since SetPermissionOnTask reads User.
            User = userModel;

            // Filter menus depending on user permissions and device capabilities
            MainTasks = new List<IRouterElement>();
            SubTasks = new List<IRouterElement>();
            var tasks = _router.MainTaskList;
            foreach (var element in tasks)
            {
                // The image name is built in two steps: sensor type first, then a task prefix. For
                // example, a stereo sensor with a Monitor task gives "monitor_sr3d_stereo.png".
                // With no device or another sensor type, Monitor gives "monitor_". Other task ids
                // keep the bare sensor name.
                var image = String.Empty;
                if (Device != null)
                {
                    switch (Device.Type)
                    {
                        case DeviceModel.Sensortype.SR3D_STEREO: // 3D stereo
                            image = "sr3d_stereo.png";
                            break;
                        case DeviceModel.Sensortype.SR3D_TOF: // 3D toF
                            image = "sr3d_tof.png";
                            break;
                    }
                }
                switch (element.Id)
                {
                    case eTaskId.Monitor:
                        image = $"monitor_{image}";
                        break;
                    
                    case eTaskId.Maintain:
                        image = $"maintain_{image}";
                        break;
                }

                // Router elements are changed in place, and the same objects are then exposed
                // through the lists.
                element.Image = image;
                SetPermissionOnTask(element);
            }

            // Exposes the router's own list instance, which differs from the empty list set above,
            // so a change notification fires.
            MainTasks = tasks;

            tasks = _router.SubTaskList;
            foreach (var element in tasks)
            {
                SetPermissionOnTask(element);
            }

            SubTasks = tasks;

	        _logger?.LogDebug("[{_function_}] - Exit", nameof(OnAppearing));
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            _deviceManagerService.PropertyChanged -= OnAppPropertyChanged;
        }

        #endregion
        
        #region AsyncCommands
        
        private async Task<Unit> LogoutCommandExecute()
        {
	        _logger?.LogDebug("[{_function_}] - Enter", nameof(LogoutCommandExecute));

	        // Logout does only this call; the page's data is not cleared here.
	        await _deviceService.CloseDevice(true);
            
            _logger?.LogDebug("[{_function_}] - Exit", nameof(LogoutCommandExecute));

            // The command yields no value, so the Unit placeholder is returned.
            return Unit.Default;
        }
        
        #endregion
        
        private void OnAppPropertyChanged(Object sender, PropertyChangedEventArgs args)
        {
	        _logger?.LogDebug("[{_function_}] - Enter", nameof(OnAppPropertyChanged));

            // Only a CurrentDevice change refreshes Device; other property changes are ignored.
            if ( args.PropertyName == nameof(IDeviceManagerService.CurrentDevice) )
                RaisePropertyChanged(() => Device);

	        _logger?.LogDebug("[{_function_}] - Exit", nameof(OnAppPropertyChanged));
        }

        /// <summary>
        /// Leaves a task enabled only if a user is set, its id maps to a permission, and the user
        /// holds that permission. A task with no mapped permission stays disabled.
        /// </summary>
        private void SetPermissionOnTask( IRouterElement task )
        {
            // Disable by default
            task.IsEnabled = false;
            
            if (User == null) return;
            // Enable if role is not restricted
            if (UserModel.TaskToPermission(task.Id, out var permission))
                task.IsEnabled = User.Permissions.Contains(permission);
        }
    }
}
