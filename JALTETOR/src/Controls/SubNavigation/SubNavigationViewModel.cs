/*
 * Runs the sub-navigation control. It exposes the current app and device, the parent and task
 * titles, and layout flags taken from the shared menu model, and it lists the tasks under the
 * current parent page. OnAppearing subscribes to app, device-manager and menu change events and
 * attaches Task_GoToPage to each listed router element. OnDisappearing detaches the same handlers,
 * so the two calls are meant to be paired. Picking a task hides the menu and moves the router to
 * that task; the parent-page command may close the device before going one page up.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using JALTETOR.Model.Models.App;
using JALTETOR.Model.Models.Device;
using JALTETOR.Model.Models.Menu;
using JALTETOR.Model.Services;
using JALTETOR.Utils.Commanding;
using JALTETOR.Utils.UnitNS;
using JALTETOR.ViewModels;
using Microsoft.Extensions.Logging;

namespace JALTETOR.Controls.SubNavigation;

public class SubNavigationViewModel : BaseViewModel
{
    #region private fields

    private List<IRouterElement> _navigationItems;
    private readonly IAppService _appService;
    private readonly IDeviceManagerService _deviceManagerService;
    private readonly IDeviceService _deviceService;
    private readonly ILogger<SubNavigationViewModel> _logger;
    private readonly IRouter _router;
    private readonly IUserService _userService;
    private readonly MenuModel _menuModel;

    #endregion

    #region public properties

    public AppModel App => _appService.GetApp();

    public DeviceModel Device => _deviceManagerService.CurrentDevice;

    public IAsyncCommand GoToParentPageCommand { get; }

    public string ParentTitle => _router.CurrentNavigationParentPage?.TranslateKey;

    /// <summary>
    /// Titles longer than 30 characters get a row height of 120 and all others 70. For example, a
    /// 31-character title gives 120, and a null title gives 70 because the lifted comparison with
    /// null is false.
    /// </summary>
    public Xamarin.Forms.GridLength TaskTitleHeight => TaskTitle?.Length > 30 ? 120 : 70;
    
    public string TaskTitle => _router.CurrentParentPage?.TranslateKey;

    public bool ShowNavigation => _menuModel.MenuIsVisible;
    public bool ShowMainNavigationControls => _menuModel.IsSmallScreenSize && _menuModel.MenuIsVisible;
    public bool ShowBackNavigation => !_menuModel.IsSmallScreenSize;
    
    public List<IRouterElement> NavigationItems
    {
        get => _navigationItems;
        set
        {
            // List does not override Equals, so this is a reference check: a new list with the
            // same contents still counts as a change and raises both notifications.
            if (Equals(NavigationItems, value)) return;
            _navigationItems = value;
            RaisePropertyChanged(() => NavigationItems);
            OnPropertyChanged(nameof(NavigationItems));
        }
    }

    #endregion

    #region constructor

    public SubNavigationViewModel(IDeviceManagerService deviceManagerService, IRouter router,
                                  IAppService appService, IDeviceService deviceService,
                                  IUserService userService, MenuModel menuModel, ILogger<SubNavigationViewModel> logger = null)
    {
        _deviceManagerService = deviceManagerService;
        _router = router;
        _appService = appService;
        _deviceService = deviceService;
        _userService = userService;
        _menuModel = menuModel;
        _logger = logger;

        GoToParentPageCommand = new AsyncCommand(GoToParentPageCommandExecute);
    }

    #endregion

    #region public

    public void OnAppearing()
    {
        _appService.GetApp().PropertyChanged += OnAppPropertyChanged;
        _deviceManagerService.PropertyChanged += OnAppPropertyChanged;
        _menuModel.PropertyChanged += ScreenPropertiesOnPropertyChanged;
        // Resetting first means a page without a parent shows no items, and OnDisappearing then
        // loops over an empty list rather than an older one.
        NavigationItems = new List<IRouterElement>();
        if (!_router.CurrentPageHasParentPage) return;
        // Tasks are looked up by the parent page's id, and each element gets its handler before
        // the list is published to the view.
        var items = _router.TaskList(_router.CurrentParentPage.Id);
        foreach (var routerElement in items)
        {
            routerElement.GoToPageAsync += Task_GoToPage;
        }
        NavigationItems = items;
    }


    public void OnDisappearing()
    {
        _appService.GetApp().PropertyChanged -= OnAppPropertyChanged;
        _deviceManagerService.PropertyChanged -= OnAppPropertyChanged;
        _menuModel.PropertyChanged -= ScreenPropertiesOnPropertyChanged;
        // Detaches from whatever list NavigationItems holds now; if it was replaced after
        // OnAppearing, the earlier elements keep their handlers.
        foreach (var routerElement in NavigationItems)
        {
            routerElement.GoToPageAsync -= Task_GoToPage;
        }
    }
    private async Task<Unit> GoToParentPageCommandExecute()
    {
        _logger?.LogDebug("[{_function_}] - Enter", nameof(GoToParentPageCommandExecute));
        var (success, _) = _userService.IsLoggedIn();

        // Only the success flag from IsLoggedIn is used: when the parent is the device overview
        // and a user is logged in, the device is closed and awaited before navigating up.
        if (_router.CurrentNavigationParentPage?.Id == eTaskId.DeviceOverview
            && success)
            await _deviceService.CloseDevice(false);
        
        await _router.GoPageUp(false);
        _logger?.LogDebug("[{_function_}] - Exit", nameof(GoToParentPageCommandExecute));
        return Unit.Default;
    }
    
    #endregion

    #region helper

    private void OnAppPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
        _logger?.LogDebug("[{_function_}] - Enter", nameof(OnAppPropertyChanged));
        // The app model and the device manager both feed this handler. CurrentDevice refreshes
        // Device, IsLocked refreshes App, and any other property name is ignored.
        if (args.PropertyName == nameof(IDeviceManagerService.CurrentDevice))
            RaisePropertyChanged(() => Device);
        else if (args.PropertyName == nameof(AppModel.IsLocked))
            RaisePropertyChanged(() => App);
        _logger?.LogDebug("[{_function_}] - Exit", nameof(OnAppPropertyChanged));
    }
    
    private void ScreenPropertiesOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            // Only MenuIsVisible is handled; a change to IsSmallScreenSize alone refreshes none of
            // the layout flags.
            case nameof(MenuModel.MenuIsVisible):
                RaisePropertyChanged(() => ShowNavigation);
                RaisePropertyChanged(() => ShowMainNavigationControls);
                RaisePropertyChanged(() => ShowBackNavigation);
                RaisePropertyChanged(() => NavigationItems);
                break;
            default:
                break;
        }
    }
    /// <summary>
    /// Router elements raise this with the chosen task id. The menu is hidden first, then the move
    /// to the new task is awaited.
    /// </summary>
    private async Task<Unit> Task_GoToPage(eTaskId id)
    {
        _menuModel.HideMenu();
        await _router.MoveToDifferentTask(id);
        return Unit.Default;
    }
    
    #endregion
}
