/*
 * Exposes the current device from the device service and coordinates two child view models and a
 * viewer control service across the page's lifecycle. Appearing and disappearing are forwarded to
 * the children, while reappearing and leaving apply or reset viewer settings for the task id and
 * device type. The next-page command and the pagination flags defer to the router.
 */
using System;
using System.ComponentModel;
using JALTETOR.Controls.IdentificationTags;
using JALTETOR.Utils.Commanding;
using System.Threading.Tasks;
using JALTETOR.Model.Models.Device;
using JALTETOR.Model.Services;
using JALTETOR.Pages.Base;
using JALTETOR.Utils.UnitNS;
using JALTETOR.ViewModels;
using Microsoft.Extensions.Logging;

namespace JALTETOR.Pages.DeviceInformation
{
    public class DeviceInformationPageViewModel : BasePageViewModel
    {
        /// <summary>
        /// Read from the device service on each access rather than stored; the lifecycle methods
        /// below guard against it being null.
        /// </summary>
        public DeviceModel Device => _deviceService.DeviceModel;

        public IAsyncCommand GoToNextPageCommand { get; }

        public IdentificationTagsViewModel IdentificationTagsViewModel { get; }

        private readonly IViewerControlService _viewerControlService;
        private readonly IDeviceService _deviceService;
        private readonly IRouter _router;
        private ImageDataViewModel skiaViewModel;

        public ImageDataViewModel SkiaViewModel
        {
            get => skiaViewModel;
            set
            {
                // Skips the assignment and the notification when the new value equals the current
                // one, so bindings are not refreshed needlessly.
                if (Equals(skiaViewModel, value)) return;
                skiaViewModel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// False when there is no parent page, and for any task other than SetUp.
        /// </summary>
        public bool IsPaginationVisible => _router.CurrentParentPage?.Id == eTaskId.SetUp;
        /// <summary>
        /// Delegates to the router, which decides whether the current page has a following element.
        /// </summary>
        public bool HasNextPage => _router.CurrentPageHasNextElement;

        public DeviceInformationPageViewModel(
            IDeviceService deviceService,
            IRouter router,
            Func<IdentificationTagsViewModel> identificationTagsViewModelFactory,
            Func<ImageDataViewModel> skiaViewModelFactory,
            Func<IViewerControlService> viewerControlService,
            BasePageVMDependencies basePageVmDependencies,
            ILogger<DeviceInformationPageViewModel> logger = null)
            : base(basePageVmDependencies, true, logger)
        {
            _deviceService = deviceService;
            _router = router;

            // Each factory is invoked once here, so the page keeps one child of each kind for its
            // lifetime; the viewer control service is also resolved once through its factory.
            IdentificationTagsViewModel = identificationTagsViewModelFactory();
            SkiaViewModel = skiaViewModelFactory();
            _viewerControlService = viewerControlService();

            GoToNextPageCommand = new AsyncCommand(GoToNextPageCommandExecute);
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            _logger?.LogDebug("[{_function_}] - Enter", nameof(OnAppearing));
            IdentificationTagsViewModel.OnAppearing();
            SkiaViewModel.OnAppearing();
            _logger?.LogDebug("[{_function_}] - Exit", nameof(OnAppearing));
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            _logger?.LogDebug("[{_function_}] - Enter", nameof(OnDisappearing));
            SkiaViewModel.OnDisappearing();
            _logger?.LogDebug("[{_function_}] - Exit", nameof(OnDisappearing));
        }

        public override void OnReappearing(eTaskId id)
        {
            base.OnReappearing(id);
            // Without a device there is no type to key the settings on, so nothing is applied.
            if (Device == null) return;
            _viewerControlService.SetPageSpecificSettings(id, Device.Type);
        }
      
        public override void OnLeaving(eTaskId id)
        {
            base.OnLeaving(id);
            // Same guard as in OnReappearing; settings are reset using the id of the task being
            // left and the device type.
            if (Device == null) return;
            _viewerControlService.ResetPageSpecificSettings(id, Device.Type);
        }

        private async Task<Unit> GoToNextPageCommandExecute()
        {
            _logger?.LogDebug("[{_function_}] - Enter", nameof(GoToNextPageCommandExecute));
            // Navigation is left to the router; this command only awaits it and returns
            // Unit.Default as its result.
            await _router.MovePageForward();
            _logger?.LogDebug("[{_function_}] - Exit", nameof(GoToNextPageCommandExecute));
            return Unit.Default;
        }

        private void OnAppPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            _logger?.LogDebug("[{_function_}] - Enter", nameof(OnAppPropertyChanged));
            // Only a CurrentDevice change is relayed, as a change of Device, so bindings re-read
            // it from the service.
            if (args.PropertyName == "CurrentDevice")
                RaisePropertyChanged(() => Device);
            _logger?.LogDebug("[{_function_}] - Exit", nameof(OnAppPropertyChanged));
        }
    }
}
