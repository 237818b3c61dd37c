/*
 * Base view model for pages, tying the page to a shared menu model, a header, main navigation and
 * optional sub navigation view models, a router, a device service and a 3D image view model. The
 * constructor pulls every collaborator from a single dependency bundle and builds the header and
 * navigation view models by calling their factories. Shell appearing hooks change handlers on the
 * menu model and header, and shell disappearing unhooks them, so the two calls must come in pairs.
 * Menu and header changes re-raise the derived properties and switch the 3D view on or off. The
 * back command hides the menu, may close the device, then moves up one page.
 */
using System;
using System.Threading.Tasks;
using JALTETOR.ViewModels;
using System.ComponentModel;
using JALTETOR.Controls.Header;
using JALTETOR.Controls.MainNavigation;
using JALTETOR.Controls.SubNavigation;
using JALTETOR.Model.Models.Menu;
using JALTETOR.Model.Services;
using JALTETOR.Utils.Commanding;
using JALTETOR.Utils.UnitNS;
using Microsoft.Extensions.Logging;

namespace JALTETOR.Pages.Base
{
    public class BasePageViewModel : BaseViewModel
    {
        /// <summary>
        /// The logger may be null, because every logging call goes through the null-conditional
        /// operator.
        /// </summary>
        public BasePageViewModel(BasePageVMDependencies dependencies,
                                 bool hasSubNavigation,
                                 ILogger<BasePageViewModel> logger = null)
        {
            Router = dependencies.Router;
            _deviceService = dependencies.DeviceService;
            _logger = logger;
            _menuModel = dependencies.MenuModel;
            HeaderViewModel = dependencies.HeaderViewModelFactory();
            MainNavigationViewModel = dependencies.MainNavigationViewModelFactory();
            ImageDataViewModel = dependencies.ImageDataViewModel;
            ParameterService = dependencies.ParameterService;
            HasSubNavigation = hasSubNavigation;

            // Without sub navigation, SubNavigationViewModel stays null, which is why
            // OnReappearing and OnLeaving reach it through ?.
            if (HasSubNavigation)
                SubNavigationViewModel = dependencies.SubNavigationViewModelFactory();

            GoToParentPageCommand = new AsyncCommand(GoToParentPageCommandExecute);

            // Pages without sub navigation force the complete main menu on small screens.
            // OnAppearingShell sets the flag again, so it follows this page each time the page is
            // shown.
            _menuModel.ForceShowCompleteMainMenuOnSmallScreens = !HasSubNavigation;
        }

        bool _hasSubNavigation;
        public bool HasSubNavigation
        {
            get => _hasSubNavigation;
            set
            {
                // Returning early on an equal value keeps PropertyChanged from firing when nothing
                // changed.
                if (_hasSubNavigation == value)
                    return;

                _hasSubNavigation = value;
                OnPropertyChanged(nameof(HasSubNavigation));
            }
        }

        /// <summary>
        /// Header ViewModel.
        /// </summary>
        public HeaderViewModel HeaderViewModel { get; }

        /// <summary>
        /// MainNavigation ViewModel.
        /// </summary>
        public MainNavigationViewModel MainNavigationViewModel { get; }

        /// <summary>
        /// SubNavigation ViewModel.
        /// </summary>
        public SubNavigationViewModel SubNavigationViewModel { get; }

        /// <summary>
        /// These values are read live from the menu model and raise no change events of their own.
        /// MenuModelOnPropertyChanged re-raises them when MenuIsVisible changes.
        /// </summary>
        public bool ShowNavigation => _menuModel.MenuIsVisible;
        public bool IsSmallScreenSize => _menuModel.IsSmallScreenSize;
        /// <summary>
        /// This is true only when the screen is small and the menu is visible. For example, a
        /// visible menu on a large screen gives false.
        /// </summary>
        public bool ShowMainNavigationControls => _menuModel.IsSmallScreenSize && _menuModel.MenuIsVisible;
        public bool ShowBackButton => Router.CurrentPageHasNavigationParentPage;
        public IAsyncCommand<bool> ShowMenuCommand => _menuModel.ShowMenuCommand;
        public IAsyncCommand GoToParentPageCommand { get; }
        /// <summary>
        /// This is null when the current page has no navigation parent.
        /// </summary>
        public string ParentTitle => Router.CurrentNavigationParentPage?.TranslateKey;
        public ImageDataViewModel ImageDataViewModel { get; }

        /// <summary>
        /// Handles back button behavior.
        /// </summary>
        async Task<Unit> GoToParentPageCommandExecute()
        {
            _logger?.LogDebug("[{_function_}] - Enter", nameof(GoToParentPageCommandExecute));

            // The menu is hidden before any awaits, so it is already closed while the device
            // closes and the page changes.
            _menuModel.HideMenu();

            // The parent is read before GoPageUp, since the navigation changes it; the device is
            // closed only when leaving into the device overview.
            if (Router.CurrentNavigationParentPage?.Id == eTaskId.DeviceOverview)
                await _deviceService.CloseDevice(false);

            await Router.GoPageUp(false);

            _logger?.LogDebug("[{_function_}] - Exit", nameof(GoToParentPageCommandExecute));
            // Unit.Default stands in for a result, because the command has no value to return.
            return Unit.Default;
        }

        public IParameterService ParameterService { get; }

        public IRouter Router { get; }

        /// <summary>
        /// This methode will be called when the specified page will be displayed.
        /// </summary>
        public virtual void OnAppearing()
        {
        }

        /// <summary>
        /// This methode will be called when the specified page will be hide.
        /// </summary>
        public virtual void OnDisappearing()
        {
        }

        public void OnAppearingShell()
        {
            // These handlers are removed in OnDisappearingShell. Calling this method twice without
            // a disappearing call in between subscribes each handler twice.
            _menuModel.PropertyChanged += MenuModelOnPropertyChanged;
            HeaderViewModel.PropertyChanged += HeaderViewModelOnPropertyChanged;
            _menuModel.ForceShowCompleteMainMenuOnSmallScreens = !HasSubNavigation;
            HeaderViewModel.OnAppearing();
            // This runs after the handlers are attached, so any notifications it raises also reach
            // this page's handler.
            _menuModel.TriggerUpdateForAllProperties();
        }
        public void OnDisappearingShell()
        {
            _menuModel.PropertyChanged -= MenuModelOnPropertyChanged;
            HeaderViewModel.PropertyChanged -= HeaderViewModelOnPropertyChanged;
            HeaderViewModel.OnDisappearing();
        }

        public virtual void OnReappearing(eTaskId id)
        {
            MainNavigationViewModel.OnAppearing();
            SubNavigationViewModel?.OnAppearing();
        }
        public virtual void OnLeaving(eTaskId id)
        {
            MainNavigationViewModel.OnDisappearing();
            SubNavigationViewModel?.OnDisappearing();
        }

        private void MenuModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Only MenuIsVisible is handled here. Changes to any other menu property,
                // including IsSmallScreenSize itself, raise nothing on this page.
                case nameof(_menuModel.MenuIsVisible):
                    RaisePropertyChanged(() => IsSmallScreenSize);
                    RaisePropertyChanged(() => ShowNavigation);
                    RaisePropertyChanged(() => ShowMainNavigationControls);
                    Handle3DIfNeeded();
                    break;
            }
        }

        private void HeaderViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(HeaderViewModel.ShowDropdown))
            {
                Handle3DIfNeeded();
            }
        }

        /// <summary>
        /// The 3D view is hidden while the small-screen menu is showing or the header dropdown is
        /// open. For example, a visible menu on a large screen with the dropdown closed leaves it
        /// shown.
        /// </summary>
        private void Handle3DIfNeeded()
        {
            if ((_menuModel.MenuIsVisible && _menuModel.IsSmallScreenSize) || HeaderViewModel.ShowDropdown)
            {
                ImageDataViewModel.Set3DVisibility(false);
            }
            else
            {
                ImageDataViewModel.Set3DVisibility(true);
            }
            
        }

        private readonly IDeviceService _deviceService;
        protected readonly ILogger<BasePageViewModel> _logger;
        private readonly MenuModel _menuModel;
    }

    /// <summary>
    /// This groups the shared constructor inputs, so derived page view models pass one object
    /// instead of eight.
    /// </summary>
    public class BasePageVMDependencies
    {
        public BasePageVMDependencies(
            MenuModel menuModel,
            Func<HeaderViewModel> headerViewModelFactory,
            Func<MainNavigationViewModel> mainNavigationViewModelFactory,
            Func<SubNavigationViewModel> subNavigationViewModelFactory,
            IRouter router,
            IDeviceService deviceService,
            ImageDataViewModel imageDataViewModel,
            IParameterService parameterService)
        {
            MenuModel = menuModel;
            HeaderViewModelFactory = headerViewModelFactory;
            MainNavigationViewModelFactory = mainNavigationViewModelFactory;
            SubNavigationViewModelFactory = subNavigationViewModelFactory;
            Router = router;
            DeviceService = deviceService;
            ImageDataViewModel = imageDataViewModel;
            ParameterService = parameterService;
        }

        public MenuModel MenuModel { get; }
        public Func<HeaderViewModel> HeaderViewModelFactory { get; }
        public Func<MainNavigationViewModel> MainNavigationViewModelFactory { get; }
        /// <summary>
        /// BasePageViewModel calls this factory only when hasSubNavigation is true.
        /// </summary>
        public Func<SubNavigationViewModel> SubNavigationViewModelFactory { get; }
        public IRouter Router { get; }
        public IDeviceService DeviceService { get; }
        public ImageDataViewModel ImageDataViewModel { get; }
        public IParameterService ParameterService { get; }
    }
}
