/*
 * Hosts an image viewer whose view model builds four child view models from injected factories,
 * forwards page lifecycle calls to them and exposes navigation state read from the router.
 * OnAppearing subscribes to the device manager's change events and OnDisappearing removes that
 * subscription, so the two calls must stay paired to avoid duplicate handlers or leaks. The
 * computed router properties raise no notifications of their own, so OnReappearing re-raises them
 * when the page becomes visible again. The view's Dispose releases the canvas and image bar child
 * views.
 */
using System;
using System.Threading.Tasks;
using JALTETOR.Controls.ImageViewer.Controls.Canvas;
using JALTETOR.Controls.ImageViewer.Controls.ControlBar;
using JALTETOR.Controls.ImageViewer.Controls.ImageBar;
using JALTETOR.Controls.ImageViewer.Controls.Sidebar;
using JALTETOR.Model.Services;
using JALTETOR.ViewModels;
using JALTETOR.Utils.Commanding;
using JALTETOR.Utils.UnitNS;
using Microsoft.Extensions.Logging;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Controls.ImageViewer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageViewerView : ContentView, IDisposable
    {
        public ImageViewerView()
        {
            InitializeComponent();
        }
        
        public void Dispose()
        {
            // CanvasView and ImageBarView are named elements created by InitializeComponent, so
            // Dispose relies on the constructor having completed.
            CanvasView.Dispose();
            
            ImageBarView.Dispose();
        }
    }

    /// <summary>
    /// The constructor creates the child view models, and the lifecycle methods keep them and this
    /// view model in step with the page.
    /// </summary>
    public class ImageViewerViewModel: BaseViewModel
    {
        #region Private Attributes
        
        private bool _hideImageBar;
        private bool _hideSidebar;

        private readonly IDeviceManagerService _deviceManagerService;
        private readonly ILogger<ImageViewerViewModel> _logger;
        private readonly IParameterService _parameterService;
        private readonly IRouter _router;
        private readonly ImageDataViewModel _imageDataViewModel;

        #endregion

        #region Properties

        public CanvasViewModel CanvasViewModel { get; }
        public ControlBarViewModel ControlBarViewModel { get; }
        public ImageBarViewModel ImageBarViewModel { get; }
        public bool HideImageBar
        {
            get => _hideImageBar;
            set
            {
                // Assigning the current value returns early, so bound views are not refreshed
                // needlessly.
                if (_hideImageBar == value) return;
                
                _hideImageBar = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Device reads through to the service on every access and is cached nowhere. Bindings
        /// learn of a new device only through OnAppPropertyChanged, which runs only between
        /// OnAppearing and OnDisappearing.
        /// </summary>
        public Model.Models.Device.DeviceModel Device => _deviceManagerService.CurrentDevice;
        public bool HideSidebar
        {
            get => _hideSidebar;
            set
            {
                if (_hideSidebar == value) return;
                
                _hideSidebar = value;
                OnPropertyChanged();
            }
        }
        public SidebarViewModel SidebarViewModel { get; }
        /// <summary>
        /// A null parent page makes the comparison false, so pagination shows only inside a
        /// Measurement parent.
        /// </summary>
        public bool IsPaginationVisible => _router.CurrentParentPage?.Id == eTaskId.Measurement;
        public bool HasNextPage => _router.CurrentPageHasNextElement;
        public bool HasPreviousPage => _router.CurrentPageHasPreviousElement;
        /// <summary>
        /// For example, on the last page of a Measurement sequence that has a previous page, the
        /// values are true, false and true, so the save button shows. A single page with no
        /// previous page shows no save button.
        /// </summary>
        public bool HasSaveButton => IsPaginationVisible && !HasNextPage && HasPreviousPage;
        public IAsyncCommand GoToNextPageCommand { get; }
        public IAsyncCommand GoToPreviousPageCommand { get; }
        public IAsyncCommand SaveParametersCommand { get; }

        #endregion

        /// <summary>
        /// Each factory is called exactly once, here, so the child view models live as long as this
        /// instance. The logger may be null, and every log call uses ?. to allow this.
        /// </summary>
        public ImageViewerViewModel( 
            IDeviceManagerService                    deviceManagerService,
            IParameterService                        parameterService,
            IRouter                                  router,
            Func<CanvasViewModel>                    canvasViewModelFactory,
            Func<ControlBarViewModel>                controlBarViewModelFactory,
            Func<SidebarViewModel>                   sidebarViewModelFactory,
            Func<ImageBarViewModel>                  imageBarViewModelFactory,
            ImageDataViewModel                       imageDataViewModel,
            ILogger<ImageViewerViewModel>            logger = null)
        {
            _deviceManagerService              = deviceManagerService;
            _parameterService                  = parameterService;
            _router                            = router;
            _imageDataViewModel                = imageDataViewModel;
            _logger                            = logger;
            
            // Children are created in this order, but they are started in a different order in
            // OnAppearing.
            CanvasViewModel = canvasViewModelFactory();
            ControlBarViewModel = controlBarViewModelFactory();
            ImageBarViewModel = imageBarViewModelFactory();
            SidebarViewModel = sidebarViewModelFactory();
            
            GoToPreviousPageCommand = new AsyncCommand(GoToPreviousPageCommandExecute);
            GoToNextPageCommand = new AsyncCommand(GoToNextPageCommandExecute);
            SaveParametersCommand = new AsyncCommand(SaveParametersCommandExecute);
        }
        
        public void OnAppearing()
        {
            _logger?.LogDebug("[{_function_}] - Enter", nameof(OnAppearing));
            
            // EventHandle.
            _deviceManagerService.PropertyChanged += OnAppPropertyChanged;
            
            // Child ViewModels.
            ControlBarViewModel.OnAppearing();
            // Children start after the device subscription is attached, so a device change raised
            // while they start still refreshes Device.
            SidebarViewModel.OnAppearing();
            ImageBarViewModel.OnAppearing();
            CanvasViewModel.OnAppearing();

            _logger?.LogDebug("[{_function_}] - Exit", nameof(OnAppearing));
        }
        
        public void OnDisappearing()
        {
            _logger?.LogDebug("[{_function_}] - Enter", nameof(OnDisappearing));
            
            // Child ViewModels.
            CanvasViewModel.OnDisappearing();
            // The device handler is detached only after all four children have been stopped.
            SidebarViewModel.OnDisappearing();
            ControlBarViewModel.OnDisappearing();
            ImageBarViewModel.OnDisappearing();
            
            // EventHandle.
            _deviceManagerService.PropertyChanged -= OnAppPropertyChanged;
            
            _logger?.LogDebug("[{_function_}] - Exit", nameof(OnDisappearing));
        }
        
        public void OnReappearing()
        {
            // These four properties are computed from the router without notifying, so bindings
            // would show stale pagination after returning from another page unless they are raised
            // here.
            RaisePropertyChanged(() => IsPaginationVisible);
            RaisePropertyChanged(() => HasNextPage);
            RaisePropertyChanged(() => HasPreviousPage);
            RaisePropertyChanged(() => HasSaveButton);
        }
        
        private async Task<Unit> GoToNextPageCommandExecute()
        {
            _logger?.LogDebug("[{_function_}] - Enter", nameof(GoToNextPageCommandExecute));
            
            // The router's result is discarded, and Unit.Default exists only to satisfy the
            // command's Task<Unit> signature.
            _ = await _router.MovePageForward();

            _logger?.LogDebug("[{_function_}] - Exit", nameof(GoToNextPageCommandExecute));
            return Unit.Default;
        }

        private async Task<Unit> GoToPreviousPageCommandExecute()
        {
            _logger?.LogDebug("[{_function_}] - Enter", nameof(GoToPreviousPageCommandExecute));
            
            _ = await _router.MovePageBackward();

            _logger?.LogDebug("[{_function_}] - Exit", nameof(GoToPreviousPageCommandExecute));
            return Unit.Default;
        }

        private async Task<Unit> SaveParametersCommandExecute()
        {
            _logger?.LogDebug("[{_function_}] - Enter", nameof(SaveParametersCommandExecute));
            
            // The only action of this command is the GoPageUp call with true. Neither
            // _parameterService nor _imageDataViewModel is used here.
            _ = await _router.GoPageUp(true);
            
            _logger?.LogDebug("[{_function_}] - Exit", nameof(SaveParametersCommandExecute));
            return Unit.Default;
        }
        
        private void OnAppPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            _logger?.LogDebug("[{_function_}] - Enter", nameof(OnAppPropertyChanged));
            
            // nameof yields "CurrentDevice", so all other property changes on the service are
            // ignored.
            if (args.PropertyName == nameof(_deviceManagerService.CurrentDevice))
                RaisePropertyChanged(() => Device);
            
            _logger?.LogDebug("[{_function_}] - Exit", nameof(OnAppPropertyChanged));
        }
    }
}
