/*
 * Supplies the main navigation with three lists of router elements and passes change notifications
 * from the app, device manager and menu model on as changes of its own derived properties.
 * OnAppearing subscribes to those sources, takes the lists from the router, sets IsEnabled on main
 * and sub tasks from the current user's permissions, and hooks each element's GoToPageAsync.
 * OnDisappearing undoes these subscriptions through the stored lists, so it has to run after
 * OnAppearing. Navigation requests from the elements arrive in Task_GoToPage, which hides the menu
 * and then asks the router for either a task switch or a page change.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Threading.Tasks;
using JALTETOR.Model.Models.App;
using JALTETOR.Model.Models.Device;
using JALTETOR.Model.Models.Menu;
using JALTETOR.Model.Models.User;
using JALTETOR.Model.Services;
using JALTETOR.Utils.Commanding;
using JALTETOR.Utils.UnitNS;
using JALTETOR.ViewModels;
using Microsoft.Extensions.Logging;

namespace JALTETOR.Controls.MainNavigation {
  public class MainNavigationViewModel : BaseViewModel {
    private readonly IAppService _appService;
    private readonly IDeviceManagerService _deviceManagerService;
    private readonly IDeviceService _deviceService;
    private readonly ILogger<MainNavigationViewModel> _logger;
    private bool _isLoggedIn;
    private readonly IRouter _router;
    private readonly IUserService _userService;
    private readonly MenuModel _menuModel;


    public AppModel App => _appService.GetApp();
    public DeviceModel Device => _deviceManagerService.CurrentDevice;

    private List<IRouterElement> _mainTasks;
    private List<IRouterElement> _subTasks;
    private List<IRouterElement> _metaTasks;
    private bool _isHovered;

    /// <summary>
    /// While the force flag is set on a small screen, the getter returns true whatever the setter
    /// stored. Changes to those menu flags are announced from ScreenPropertiesOnPropertyChanged,
    /// not from this setter.
    /// </summary>
    public bool IsHovered {
      get {
        if (_menuModel.ForceShowCompleteMainMenuOnSmallScreens && _menuModel.IsSmallScreenSize) {
          return true;
        }

        return _isHovered;
      }
      set {
        if (_isHovered == value) {
          return;
        }

        _isHovered = value;
        OnPropertyChanged(nameof(IsHovered));
      }
    }
    public bool IsLoggedIn {
      get => _isLoggedIn;
      set {
        if (_isLoggedIn == value) {
          return;
        }

        _isLoggedIn = value;
        OnPropertyChanged(nameof(IsLoggedIn));
      }
    }

    public string ParentTitle => _router.CurrentParentPage?.TranslateKey;

    public bool ShowNavigation => _menuModel.MenuIsVisible;

    public bool ShowMainNavigationControls => _menuModel.IsSmallScreenSize && _menuModel.MenuIsVisible;

    public IAsyncCommand LogoutCommand { get; }


    public List<IRouterElement> MainTasks {
      get => _mainTasks;
      set {
        // Equals on lists compares references, so only a different list instance raises
        // notifications. Changing the contents of the current list raises nothing.
        if (Equals(MainTasks, value)) {
          return;
        }

        _mainTasks = value;
        RaisePropertyChanged(() => MainTasks);
        OnPropertyChanged(nameof(MainTasks));
      }
    }

    public List<IRouterElement> MetaTasks {
      get => _metaTasks;
      set {
        if (Equals(MetaTasks, value)) {
          return;
        }

        _metaTasks = value;
        RaisePropertyChanged(() => MetaTasks);
        OnPropertyChanged(nameof(MetaTasks));
      }
    }

    public List<IRouterElement> SubTasks {
      get => _subTasks;
      set {
        if (Equals(SubTasks, value)) {
          return;
        }

        _subTasks = value;
        RaisePropertyChanged(() => SubTasks);
        OnPropertyChanged(nameof(SubTasks));
      }
    }


    public MainNavigationViewModel(IDeviceManagerService deviceManagerService, IRouter router, IAppService appService,
      IDeviceService deviceService, IUserService userService, MenuModel menuModel, ILogger<MainNavigationViewModel> logger = null) {
      _appService = appService;
      _deviceManagerService = deviceManagerService;
      _router = router;
      _deviceService = deviceService;
      _userService = userService;
      _menuModel = menuModel;
      _logger = logger;

      LogoutCommand = new AsyncCommand(LogoutCommandExecute);
    }

    public void OnAppearing() {
      _logger?.LogDebug("[{_function_}] - Enter", nameof(OnAppearing));

      // App and device manager changes both go to OnAppPropertyChanged, which tells them apart by
      // property name.
      _appService.GetApp().PropertyChanged += OnAppPropertyChanged;
      _deviceManagerService.PropertyChanged += OnAppPropertyChanged;
      _menuModel.PropertyChanged += ScreenPropertiesOnPropertyChanged;

      (bool loggedIn, string userId) = _userService.IsLoggedIn();
      // IsLoggedIn is set only here, so it reflects the login state when the view appeared.
      IsLoggedIn = loggedIn;

      // Assigning new empty lists first means the later assignment of the router's list is always
      // a different reference. It therefore raises a notification even if the router hands back
      // the same list instance as before.
      MainTasks = new List<IRouterElement>();
      SubTasks = new List<IRouterElement>();
      MetaTasks = new List<IRouterElement>();

      List<IRouterElement> mainTasks = _router.MainTaskList;
      foreach (IRouterElement mainTask in mainTasks) {
        // Permissions are applied before the list is published, so item views bound to IsEnabled
        // get the final value.
        SetPermissionOnTask(mainTask);
        mainTask.GoToPageAsync += Task_GoToPage;
      }

      MainTasks = mainTasks;

      List<IRouterElement> subTasks = _router.SubTaskList;
      foreach (IRouterElement subTask in subTasks) {
        SetPermissionOnTask(subTask);
        subTask.GoToPageAsync += Task_GoToPage;
      }

      SubTasks = subTasks;

      List<IRouterElement> metaTasks = _router.MetaTaskList;
      // Meta tasks get no permission check, so their IsEnabled stays as the router left it.
      foreach (IRouterElement metaTask in metaTasks) {
        metaTask.GoToPageAsync += Task_GoToPage;
      }

      MetaTasks = metaTasks;

      _logger?.LogDebug("[{_function_}] - Exit", nameof(OnAppearing));
    }

    public void OnDisappearing() {
      _logger?.LogDebug("[{_function_}] - Enter", nameof(OnDisappearing));

      _appService.GetApp().PropertyChanged -= OnAppPropertyChanged;
      _deviceManagerService.PropertyChanged -= OnAppPropertyChanged;
      _menuModel.PropertyChanged -= ScreenPropertiesOnPropertyChanged;

      // Handlers are removed from the router's elements in the lists stored in OnAppearing.
      foreach (IRouterElement menuItem in this.MainTasks) {
        menuItem.GoToPageAsync -= Task_GoToPage;
      }

      foreach (IRouterElement menuItem in this.SubTasks) {
        menuItem.GoToPageAsync -= Task_GoToPage;
      }

      foreach (IRouterElement menuItem in this.MetaTasks) {
        menuItem.GoToPageAsync -= Task_GoToPage;
      }

      // These lists are copies the router hands out, so clearing them leaves the router's task
      // lists as they are.
      this.MainTasks.Clear();
      this.SubTasks.Clear();
      this.MetaTasks.Clear();

      _logger?.LogDebug("[{_function_}] - Exit", nameof(OnDisappearing));
    }


    private async Task<Unit> LogoutCommandExecute() {
      _logger?.LogDebug("[{_function_}] - Enter", nameof(LogoutCommandExecute));

      // Logout consists only of closing the device with true; the command result is always
      // Unit.Default.
      await _deviceService.CloseDevice(true);

      _logger?.LogDebug("[{_function_}] - Exit", nameof(LogoutCommandExecute));

      return Unit.Default;
    }

    private void OnAppPropertyChanged(object sender, PropertyChangedEventArgs args) {
      _logger?.LogDebug("[{_function_}] - Enter", nameof(OnAppPropertyChanged));

      // CurrentDevice maps to Device. IsLocked raises a change for the whole App property, so
      // bindings to App members are read again. Other property names are ignored.
      if (args.PropertyName == nameof(IDeviceManagerService.CurrentDevice)) {
        RaisePropertyChanged(() => this.Device);
      }

      else if (args.PropertyName == nameof(AppModel.IsLocked)) {
        RaisePropertyChanged(() => this.App);
      }

      _logger?.LogDebug("[{_function_}] - Exit", nameof(OnAppPropertyChanged));
    }

    private void SetPermissionOnTask(IRouterElement task) {
      (bool isLoggedIn, UserModel user, string userId) = _userService.GetCurrentUser();
      // When nobody is logged in, the task's IsEnabled is left untouched. Otherwise a task is
      // enabled only if its id maps to a permission and the user holds it, so a task with no
      // mapping is disabled.
      if (!isLoggedIn) {
        return;
      }

      task.IsEnabled = UserModel.TaskToPermission(task.Id, out UserPermission taskPermission)
                       && user.Permissions.Contains(taskPermission);
    }

    private void ScreenPropertiesOnPropertyChanged(object sender, PropertyChangedEventArgs e) {
      switch (e.PropertyName) {
        case nameof(MenuModel.IsSmallScreenSize):
        case nameof(MenuModel.IsNavigationMenuRequested):
        case nameof(MenuModel.MenuIsVisible):
        case nameof(MenuModel.ForceShowCompleteMainMenuOnSmallScreens):
          // Each of the four menu properties re-announces all three derived properties, because
          // they read overlapping menu flags.
          RaisePropertyChanged(() => this.ShowNavigation);
          RaisePropertyChanged(() => this.ShowMainNavigationControls);
          RaisePropertyChanged(() => this.IsHovered);
          break;
      }
    }

    private async Task<Unit> Task_GoToPage(eTaskId id) {
      // The menu is hidden before any navigation, even when no navigation follows.
      _menuModel.HideMenu();

      // On the MyTools page, the id is resolved to its first child element and the router switches
      // to that child's task. If there is no child, nothing navigates. On any other page the
      // router goes one page down to the id.
      if (_router.CurrentPage.Name == eElements.MyTools) {
        IRouterElement newTask = _router.GetFirstChildElement(id);

        if (newTask != null) {
          await _router.MoveToDifferentTask(newTask.Id);
        }
      }
      else {
        await _router.GoPageDown(id);
      }

      return Unit.Default;
    }
  }
}
