/*
 * Keeps a page's collection of device view models in step with the device manager's shared device
 * list, and offers commands to refresh that list, open the add-device page and switch between grid
 * and list layouts. The constructor subscribes DevicesChanged to the manager's DeviceList, so each
 * change event on that list, whatever caused it, is turned here into adds, removes or a clear of
 * DeviceViewModels. A refresh, started by OnAppearing or by the refresh command, goes through
 * UpdateDeviceViewModels. That method asks the manager to reload its list and does not fill
 * DeviceViewModels itself. The layout state lives in one field, and IsListViewActive is always its
 * inverse.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using JALTETOR.Model.Models.Device;
using JALTETOR.Model.Services;
using JALTETOR.Pages.Base;
using JALTETOR.Pages.DeviceOverview.Controls;
using JALTETOR.Utils.Commanding;
using JALTETOR.Utils.UnitNS;
using Microsoft.Extensions.Logging;

namespace JALTETOR.Pages.DeviceOverview
{
    //=======================================================================================================
    public class DeviceOverviewPageViewModel : BasePageViewModel
    {
        //=======================================================================================================
        private readonly IDeviceManagerService _deviceManagerService;

        //=======================================================================================================
        private readonly IDeviceService _deviceService;

        //=======================================================================================================
        private readonly Func<DeviceModel, DeviceViewModel> _deviceViewModelFactory;

        //=======================================================================================================
        private readonly IRouter _router;

        //=======================================================================================================
        private readonly IUserService _userService;

        //=======================================================================================================
        public IAsyncCommand GoToAddDeviceViewCommand { get; }

        //=======================================================================================================
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private bool _isGridViewActive = true;

        //=======================================================================================================
        public bool IsGridViewActive
        {
            get => _isGridViewActive;
            set
            {
                // Returning early on an unchanged value means a toggle command that repeats the
                // current layout sends the view no change notifications.
                if (_isGridViewActive == value) return;
                _isGridViewActive = value;
                // Both property names are raised because IsListViewActive is computed from this
                // field and has no setter of its own to notify. Without this line, a view bound to
                // it would not update when the layout switches.
                OnPropertyChanged(nameof(IsListViewActive));
                OnPropertyChanged(nameof(IsGridViewActive));
            }
        }

        //=======================================================================================================
        public bool IsListViewActive => !IsGridViewActive;

        //=======================================================================================================
        public IAsyncCommand RefreshDeviceListCommand { get; }

        //=======================================================================================================
        public IAsyncCommand ToggleGridViewCommand { get; }

        //=======================================================================================================
        public IAsyncCommand ToggleListViewCommand { get; }

        //=======================================================================================================
        public ObservableCollection<DeviceViewModel> DeviceViewModels { get; } =
            new ObservableCollection<DeviceViewModel>();

        //=======================================================================================================
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceOverviewPageViewModel"/> class.
        /// </summary>
        //=======================================================================================================
        public DeviceOverviewPageViewModel(IDeviceManagerService deviceManagerService
                                         , IDeviceService deviceService
                                         , IRouter router
                                         , IUserService userService
                                         , Func<DeviceModel, DeviceViewModel> deviceViewModelFactory
                                         , BasePageVMDependencies basePageVmDependencies
                                         , ILogger<DeviceOverviewPageViewModel> logger = null) : base(basePageVmDependencies
                                                                                                    , false
                                                                                                    , logger)
        {
            // The services are stored as given. The device manager is used at once below, so it
            // must be non-null when this page model is constructed.
            _deviceManagerService = deviceManagerService;
            _deviceService = deviceService;
            _router = router;
            _userService = userService;
            _deviceViewModelFactory = deviceViewModelFactory;

            // The subscription is made in the constructor, before any refresh can run, so the
            // change events raised by the first UpdateDeviceList reach DevicesChanged. Devices
            // already in DeviceList at construction time are not copied into DeviceViewModels
            // here.
            _deviceManagerService.DeviceList.CollectionChanged += DevicesChanged;
            // Each command wraps a method returning Task<Unit>. The commands that await nothing,
            // the two toggles, hand back an already completed task made with Task.FromResult.
            RefreshDeviceListCommand = new AsyncCommand(RefreshDeviceListCommandExecute);
            GoToAddDeviceViewCommand = new AsyncCommand(GoToAddDeviceViewCommandExecute);
            // Both toggle commands only set IsGridViewActive to a fixed value. Running the command
            // that matches the current layout therefore changes nothing and raises no
            // notifications.
            ToggleGridViewCommand = new AsyncCommand(ToggleGridViewCommandExecute);
            ToggleListViewCommand = new AsyncCommand(ToggleListViewCommandExecute);
        }

        //=======================================================================================================
        public override void OnAppearing()
        {
            // The base class's appearing handling runs before the device list refresh is started.
            base.OnAppearing();
            _logger?.LogDebug("[{_function_}] - Enter", nameof(OnAppearing));
            // The returned task is not awaited, so OnAppearing returns and logs its exit while the
            // reload may still be in progress. A refresh command issued during that time is turned
            // away by the IsBusy check inside UpdateDeviceViewModels.
            UpdateDeviceViewModels();
            _logger?.LogDebug("[{_function_}] - Exit", nameof(OnAppearing));
        }

        //=======================================================================================================
        private void DevicesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            //---------------------------------------------------------------------------------------
            _logger?.LogDebug("[{_function_}] - Enter", nameof(DevicesChanged));
            //---------------------------------------------------------------------------------------

            //---------------------------------------------------------------------------------------
            if (e.Action == NotifyCollectionChangedAction.Reset) DeviceViewModels.Clear();
            //---------------------------------------------------------------------------------------

            //---------------------------------------------------------------------------------------
            if (e.NewItems != null)
                foreach (DeviceModel device in e.NewItems)
                {
                    // A Reset clears the whole collection before NewItems are looked at, so any
                    // items an event carries are added after the clear. Each device is wrapped by
                    // the injected factory. If the factory or the Add throws, the exception is
                    // caught, that device is skipped and the rest of the batch is still processed.
                    try
                    {
                        // One view model is created per device in the event. For a Replace event
                        // the new device arrives here and the old one arrives in OldItems below,
                        // so the replacement's view model is added before the old one is searched
                        // for.
                        DeviceViewModel deviceViewModel = _deviceViewModelFactory.Invoke(device);
                        DeviceViewModels.Add(deviceViewModel);
                    }
                    catch (Exception)
                    {
                    }
                }
            //---------------------------------------------------------------------------------------

            //---------------------------------------------------------------------------------------
            if (e.OldItems != null)
                foreach (DeviceModel device in e.OldItems)
                {
                    try
                    {
                        // Removal matches by MacAddress, not by object identity, and looks only
                        // among view models whose IsManuallyAdded is true. Single throws when no
                        // view model matches or when two match, and the catch then leaves
                        // DeviceViewModels unchanged for that device. Example: if the removed
                        // device has MAC X and the collection holds one manually added view model
                        // with MAC X, that view model is removed. If that view model's
                        // IsManuallyAdded is false, nothing is removed.
                        var deviceToRemove = DeviceViewModels.Single(d =>
                                                                         d.MacAddress == device.MacAddress &&
                                                                         d.IsManuallyAdded);
                        // Remove runs only after Single has found exactly one match, so each
                        // removed device takes out at most one view model.
                        DeviceViewModels.Remove(deviceToRemove);
                    }
                    catch (Exception)
                    {
                    }
                }
            //---------------------------------------------------------------------------------------

            //---------------------------------------------------------------------------------------
            _logger?.LogDebug("[{_function_}] - Exit", nameof(DevicesChanged));
            //---------------------------------------------------------------------------------------
        }

        //=======================================================================================================
        private async Task<Unit> GoToAddDeviceViewCommandExecute()
        {
            //--------------------------------------------------------------------------------
            _logger?.LogDebug("[{_function_}] - Enter", nameof(GoToAddDeviceViewCommandExecute));
            //--------------------------------------------------------------------------------

            //--------------------------------------------------------------------------------
            await _router.GoPageDown(eTaskId.AddDevice);
            //--------------------------------------------------------------------------------

            //--------------------------------------------------------------------------------
            _logger?.LogDebug("[{_function_}] - Exit", nameof(GoToAddDeviceViewCommandExecute));
            //--------------------------------------------------------------------------------

            return Unit.Default;
        }

        //=======================================================================================================
        private async Task<Unit> RefreshDeviceListCommandExecute()
        {
            //--------------------------------------------------------------------------------
            _logger?.LogDebug("[{_function_}] - Enter", nameof(RefreshDeviceListCommandExecute));
            //--------------------------------------------------------------------------------

            //--------------------------------------------------------------------------------
            await UpdateDeviceViewModels();
            //--------------------------------------------------------------------------------

            //--------------------------------------------------------------------------------
            _logger?.LogDebug("[{_function_}] - Exit", nameof(RefreshDeviceListCommandExecute));
            //--------------------------------------------------------------------------------

            return Unit.Default;
        }

        //=======================================================================================================
        private Task<Unit> ToggleGridViewCommandExecute()
        {
            //-------------------------------------------------------------------
            _logger?.LogDebug("[{_function_}] - Enter", nameof(ToggleGridViewCommandExecute));
            //-------------------------------------------------------------------

            //-------------------------------------------------------------------
            IsGridViewActive = true;
            //-------------------------------------------------------------------

            //-------------------------------------------------------------------
            _logger?.LogDebug("[{_function_}] - Exit", nameof(ToggleGridViewCommandExecute));
            //-------------------------------------------------------------------

            return Task.FromResult(Unit.Default);
        }

        //=======================================================================================================
        private Task<Unit> ToggleListViewCommandExecute()
        {
            //-------------------------------------------------------------------
            _logger?.LogDebug("[{_function_}] - Enter", nameof(ToggleListViewCommandExecute));
            //-------------------------------------------------------------------

            //-------------------------------------------------------------------
            IsGridViewActive = false;
            //-------------------------------------------------------------------

            //-------------------------------------------------------------------
            _logger?.LogDebug("[{_function_}] - Exit", nameof(ToggleListViewCommandExecute));
            //-------------------------------------------------------------------

            return Task.FromResult(Unit.Default);
        }

        //=======================================================================================================
        private async Task<Unit> UpdateDeviceViewModels()
        {
            //--------------------------------------------------------------------------------
            _logger?.LogDebug("[{_function_}] - Enter", nameof(UpdateDeviceViewModels));
            //--------------------------------------------------------------------------------

            //--------------------------------------------------------------------------------
            if (IsBusy) return Unit.Default;
            // IsBusy is set before the await. A second call made while the reload runs, from
            // OnAppearing or the refresh command, then returns at the check above instead of
            // starting a parallel UpdateDeviceList.
            IsBusy = true;
            // The registry update is awaited here, so IsBusy is cleared only after it completes,
            // or fails. Any list changes it makes reach this page through DevicesChanged.
            try
            {
                // If UpdateDeviceList throws, the exception reaches the caller after the finally
                // block has run, and the Exit log below is not written. When this call came from
                // OnAppearing, the exception stays in the unawaited task.
                await _deviceManagerService.UpdateDeviceList();
            }
            finally
            {
                // Clearing the flag in finally lets a later refresh run even after a failed one.
                // Otherwise the check above would turn away every later call.
                IsBusy = false;
            }
            //--------------------------------------------------------------------------------

            //--------------------------------------------------------------------------------
            _logger?.LogDebug("[{_function_}] - Exit", nameof(UpdateDeviceViewModels));
            //--------------------------------------------------------------------------------

            return Unit.Default;
        }
    }
}
