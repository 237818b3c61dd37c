/*
 * Backs the app header. The partial view class builds dropdown items for the language choices, and
 * the view model exposes login state, the current job, device update flags, two setup tags and the
 * header's visibility flags. OnAppearing attaches handlers to the menu model, the app model and
 * the device manager, then loads the tags, the user and the job. OnDisappearing detaches the same
 * handlers, so the two calls should come in pairs. A language pick goes from a dropdown item's
 * action through SwitchLanguageCommand into the CurrentLanguage setter, which starts SetLanguage
 * without awaiting it; SetLanguage changes the translation culture and then saves the choice to
 * settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using JALTETOR.Controls.Header.Controls;
using JALTETOR.Helper;
using JALTETOR.Model.Models;
using JALTETOR.Model.Models.App;
using JALTETOR.Model.Models.Device;
using JALTETOR.Model.Models.Job;
using JALTETOR.Model.Models.Menu;
using JALTETOR.Model.Models.Parameter;
using JALTETOR.Model.Models.User;
using JALTETOR.Model.Services;
using JALTETOR.Services.Settings;
using JALTETOR.Utils.Commanding;
using JALTETOR.Utils.Extensions.Enums;
using JALTETOR.Utils.UnitNS;
using JALTETOR.ViewModels;
using Microsoft.Extensions.Logging;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

#pragma warning disable CS8524

namespace JALTETOR.Controls.Header;

public partial class HeaderView
{
    /// <summary>
    /// Creates the template that builds one DropdownItemView per language entry; the item's Text
    /// binds to the data item's Value.
    /// </summary>
    private DataTemplate CreateLanguageItemTemplate()
    {
        return new DataTemplate(() =>
        {
            var item = new DropdownItemView();
            // Gives each created item its own name scope, so names inside one item instance do not
            // clash with those in other instances of the same template.
            NameScope.SetNameScope(item, new NameScope());

            item.SetBinding(DropdownItemView.TextProperty, new Binding("Value"));

            // The action binds through Header's BindingContext rather than the item's own context,
            // because the item's context is the data entry, which has no command.
            item.SetBinding(DropdownItemView.ActionProperty,
                new Binding(
                    "BindingContext.SwitchLanguageCommand",
                    source: Header
                )
            );

            return item;
        }
        );
    }
}

public class HeaderViewModel : BaseViewModel
{
    private readonly IAppService _appService;
    private readonly IDeviceManagerService _deviceManagerService;
    private readonly MenuModel _menuModel;
    private readonly IDeviceService _deviceService;
    private readonly IJobService _jobService;
    private readonly ILogger<HeaderViewModel>? _logger;
    private readonly IParameterService _parameterService;
    private readonly Func<ParameterModel, ParameterViewModel> _parameterViewModelFactory;
    private readonly IRouter _router;
    private readonly ISettingsService _settingsService;
    private readonly IUserService _userService;

    public HeaderViewModel(
        IRouter router,
        IAppService appService,
        IDeviceService deviceService,
        IJobService jobService,
        IParameterService parameterService,
        ISettingsService settingsService,
        IUserService userService,
        IDeviceManagerService deviceManagerService,
        MenuModel menuModel,
        Func<ParameterModel, ParameterViewModel> parameterViewModelFactory,
        AllEnumValues<Languages> availableLanguages,
        ILogger<HeaderViewModel>? logger = null
    )
    {
        _deviceManagerService = deviceManagerService;
        _menuModel = menuModel;
        _router = router;
        _appService = appService;
        _deviceService = deviceService;
        _jobService = jobService;
        _parameterService = parameterService;
        _settingsService = settingsService;
        _userService = userService;
        _parameterViewModelFactory = parameterViewModelFactory;
        _logger = logger;

        try
        {
            // Pairs each available language name with the neutral culture of exactly that name,
            // e.g. "en" gives the entry "en" → "English (EN)". A name that matches no neutral
            // culture is skipped. Dictionary.Add throws on a repeated name, and the catch below
            // then keeps only the entries added before it.
            foreach (var language in availableLanguages)
            foreach (var cultureInfo in CultureInfo.GetCultures(CultureTypes.NeutralCultures))
                if (language == cultureInfo.Name)
                    AvailableLanguages.Add(language, cultureInfo.NativeName + " (" + language.ToUpper() + ")");
        }
        catch (Exception)
        {
            // ignored
        }

        GoToParentPageCommand = new AsyncCommand(GoToParentPageCommandExecute);
        LogoutCommand = new AsyncCommand(LogoutCommandExecute);
        SwitchLanguageCommand = new AsyncCommand<KeyValuePair<string, string>>(SwitchLanguageCommandExecute);
        SwitchUserCommand = new AsyncCommand(SwitchUserCommandExecute);
    }

    public AppModel App => _appService.GetApp();

    private ParameterViewModel _applicationSpecificTag;

    public ParameterViewModel ApplicationSpecificTag
    {
        get => _applicationSpecificTag;
        set
        {
            // Returning early on an equal value means no change notification is raised when the
            // tag is set to itself.
            if (Equals(_applicationSpecificTag, value))
                return;

            _applicationSpecificTag = value;

            OnPropertyChanged(nameof(ApplicationSpecificTag));
            this.RaisePropertyChanged(() => ApplicationSpecificTag);
        }
    }

    public string CurrentLanguage
    {
        // Upper-cases the culture name, e.g. "de" becomes "DE".
        get => TranslateManager.Instance.CurrentCulture.ToString().ToUpper();
        set
        {
            // The comparison is ordinal and case-sensitive against the upper-cased getter value,
            // so a lower-case key such as "en" never matches and always reaches SetLanguage.
            if (string.Equals(CurrentLanguage, value, StringComparison.Ordinal))
                return;

            // SetLanguage runs synchronously up to its first await, so the culture is already
            // switched when the notifications below are raised; the settings write finishes later,
            // and its exceptions are not observed here.
            _ = SetLanguage(value);

            this.RaisePropertyChanged(() => CurrentLanguage);
            OnPropertyChanged(nameof(CurrentLanguage));
        }
    }

    /// <summary>
    /// Changes to this value are reported through OnAppPropertyChanged when the device manager
    /// raises CurrentDevice.
    /// </summary>
    public DeviceModel? Device => _deviceManagerService.CurrentDevice;

    public IAsyncCommand GoToParentPageCommand { get; }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool IsLoggedInBackingField;

    public bool IsLoggedIn
    {
        get => IsLoggedInBackingField;
        set
        {
            if (IsLoggedInBackingField == value)
                return;

            IsLoggedInBackingField = value;
            OnPropertyChanged(nameof(IsLoggedIn));
        }
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private JobModel? JobBackingField;

    public JobModel? Job
    {
        get => JobBackingField;
        set
        {
            if (Equals(JobBackingField, value))
                return;

            JobBackingField = value;
            // Jobname is derived from Job, so it is raised together with it.
            OnPropertyChanged(nameof(Jobname));
            OnPropertyChanged(nameof(Job));
        }
    }

    public string? Jobname => Job?.Name;

    private ParameterViewModel _locationTag;

    public ParameterViewModel LocationTag
    {
        get => _locationTag;
        set
        {
            if (Equals(_locationTag, value))
                return;

            _locationTag = value;

            OnPropertyChanged(nameof(LocationTag));
            this.RaisePropertyChanged(() => LocationTag);
        }
    }

    public IAsyncCommand LogoutCommand { get; }

    public string? ParentTitle => _router.CurrentNavigationParentPage?.TranslateKey;

    /// <summary>
    /// The back button shows only when the current page has a navigation parent, is the
    /// go-back-content element and the screen is not small.
    /// </summary>
    public bool ShowBackButton =>
        _router.CurrentPageHasNavigationParentPage &&
        _router.CurrentPage.Name == eElements.GoBackButtonContent &&
        !_menuModel.IsSmallScreenSize;

    /// <summary>
    /// Derived from the three dropdown flags; each of their setters raises this property as well.
    /// </summary>
    public bool ShowDropdown =>
        ShowLanguageDropdown ||
        ShowNotificationDropdown ||
        ShowUserDropdown;

    /// <summary>
    /// The property pattern yields false when Device is null.
    /// </summary>
    public bool ShowFirmwareUpdateLabel => Device is { NeedsFirmwareUpdate: true };
    public bool ShowSoftwareUpdateLabel => Device is { NeedsSoftwareUpdate: true };

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool ShowLanguageDropdownBackingField = false;

    public bool ShowLanguageDropdown
    {
        get => ShowLanguageDropdownBackingField;
        set
        {
            if (ShowLanguageDropdownBackingField == value)
                return;

            ShowLanguageDropdownBackingField = value;

            OnPropertyChanged(nameof(ShowDropdown));
            OnPropertyChanged(nameof(ShowLanguageDropdown));
        }
    }

    /// <summary>
    /// The logo shows only on pages that have no parent page.
    /// </summary>
    public bool ShowLogo => !_router.CurrentPageHasParentPage;

    public bool ShowHamburgerMenu => _menuModel.IsSmallScreenSize;

    public bool IsSmallScreenSize => _menuModel.IsSmallScreenSize;

    public IAsyncCommand<bool> ShowMenuCommand => _menuModel.ShowMenuCommand;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool ShowNotificationDropdownBackingField = false;

    public bool ShowNotificationDropdown
    {
        get => ShowNotificationDropdownBackingField;
        set
        {
            if (ShowNotificationDropdownBackingField == value)
                return;

            ShowNotificationDropdownBackingField = value;

            OnPropertyChanged(nameof(ShowDropdown));
            OnPropertyChanged(nameof(ShowNotificationDropdown));
        }
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool ShowUserDropdownBackingField = false;

    public bool ShowUserDropdown
    {
        get => ShowUserDropdownBackingField;
        set
        {
            if (ShowUserDropdownBackingField == value)
                return;

            ShowUserDropdownBackingField = value;

            OnPropertyChanged(nameof(ShowDropdown));
            OnPropertyChanged(nameof(ShowUserDropdown));
        }
    }

    public IAsyncCommand<KeyValuePair<string, string>> SwitchLanguageCommand { get; }
    public IAsyncCommand SwitchUserCommand { get; }
    /// <summary>
    /// Filled only in the constructor. The key is the culture name and the value is the display
    /// label.
    /// </summary>
    public Dictionary<string, string> AvailableLanguages { get; } = new();

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private UserModel? UserBackingField;

    public UserModel? User
    {
        get => UserBackingField;
        set
        {
            if (Equals(UserBackingField, value))
                return;

            UserBackingField = value;
            // Username is derived from User, so it is raised together with it.
            OnPropertyChanged(nameof(Username));
            OnPropertyChanged(nameof(User));
        }
    }

    public string? Username => User?.Name;

    // Called when the page is about to become visible.
    public void OnAppearing()
    {
        // Handlers are attached before the data is loaded. The job lookup is wrapped in Task.Run
        // and blocked on with Result, so this method returns only after the job is known, and a
        // failed lookup throws out of it.
        _logger?.LogDebug("[{_function_}] - Enter", nameof(OnAppearing));

        // Subscribe to any changes
        _menuModel.PropertyChanged += ScreenPropertiesOnPropertyChanged;
        // Subscribes to the AppModel instance returned now; OnDisappearing calls GetApp again and
        // detaches only if it returns the same instance.
        _appService.GetApp().PropertyChanged += OnAppPropertyChanged;
        // The device manager shares the app handler, which tells the two sources apart by property
        // name.
        _deviceManagerService.PropertyChanged += OnAppPropertyChanged;

        // Get Tags
        var result = _parameterService.GetParameters(eParameterSet.Setup);
        // When result.list is null, both tags keep their previous values.
        try
        {
            if (result.list != null)
            {
                // First throws when a tag is missing; the catch then also skips the LocationTag
                // lookup, so both tags keep their old values.
                var parameter = result.list.First(parameter => parameter.Id == ParameterId.ApplicationSpecificTag.ToString());
                ApplicationSpecificTag = _parameterViewModelFactory.Invoke(parameter);

                var locationTagParameter = result.list.First(parameter => parameter.Id == ParameterId.LocationTag.ToString());
                LocationTag = _parameterViewModelFactory.Invoke(locationTagParameter);
            }
        }
        catch (Exception)
        {
            // ignored
        }

        // Check if there is an user available.
        var (isSuccess, user, _) = _userService.GetCurrentUser();
        // IsLoggedIn and User follow each lookup; no user found clears User.
        IsLoggedIn = isSuccess;
        User = isSuccess ? user : null;

        // Check if there is a job available.
        var (jobFound, job, _) = Task.Run(async () => await _jobService.GetCurrentJob()).Result;
        // When no job is found, Job is cleared, so no closed job's name stays in the header.
        Job = jobFound ? job : null;

        _logger?.LogDebug("[{_function_}] - Exit", nameof(OnAppearing));
    }

    public void OnDisappearing()
    {
        // Removes exactly the handlers added in OnAppearing; calling OnAppearing again without
        // this adds another subscription, and each event is then handled once per subscription.
        _menuModel.PropertyChanged -= ScreenPropertiesOnPropertyChanged;
        _appService.GetApp().PropertyChanged -= OnAppPropertyChanged;
        _deviceManagerService.PropertyChanged -= OnAppPropertyChanged;
    }

    private async Task<Unit> GoToParentPageCommandExecute()
    {
        _logger?.LogDebug("[{_function_}] - Enter", nameof(GoToParentPageCommandExecute));

        // Only when the parent page's translate key is the device overview, the device is closed
        // without a redirect before moving up.
        if (ParentTitle is "NavigationItem_DeviceOverview")
            // shutdown connection
            await _deviceService.CloseDevice(redirect: false);

        // Moves one level up with saveWithoutDialog set to false.
        await _router.GoPageUp(
            saveWithoutDialog: false
        );

        _logger?.LogDebug("[{_function_}] - Exit", nameof(GoToParentPageCommandExecute));
        return Unit.Default;
    }

    private async Task<Unit> LogoutCommandExecute()
    {
        _logger?.LogDebug("[{_function_}] - Enter", nameof(LogoutCommandExecute));

        // Logout is handed entirely to CloseDevice, with redirect set to true.
        await _deviceService.CloseDevice(
            redirect: true
        );

        _logger?.LogDebug("[{_function_}] - Exit", nameof(LogoutCommandExecute));
        return Unit.Default;
    }

    private void OnAppPropertyChanged(object? sender, PropertyChangedEventArgs args)
    {
        _logger?.LogDebug("[{_function_}] - Enter", nameof(OnAppPropertyChanged));

        // Maps the source property names to header properties: CurrentDevice raises Device and
        // IsLocked raises App. Any other name is ignored.
        if (args.PropertyName == nameof(IDeviceManagerService.CurrentDevice))
            this.RaisePropertyChanged(() => Device);
        else if (args.PropertyName == nameof(AppModel.IsLocked))
            this.RaisePropertyChanged(() => App);

        _logger?.LogDebug("[{_function_}] - Exit", nameof(OnAppPropertyChanged));
    }

    private async Task SetLanguage(string? languageName)
    {
        _logger?.LogDebug("[{_function_}] - Enter", nameof(SetLanguage));
        _logger?.LogInformation("[{_function_}] - Set language to languageName = {LanguageName}", nameof(SetLanguage),
            languageName);

        try
        {
            // GetCultureInfo throws on null or an unknown name; the catch keeps the current
            // culture, but the settings below are still written.
            TranslateManager.Instance.SetCulture(CultureInfo.GetCultureInfo(languageName));
        }
        catch (Exception)
        {
            // ignored
        }

        // apply into settings
        var settings = await _settingsService.ReadSettingsFromCache();
        // Only the exact name "en" is stored as Languages.en. Every other name is saved as
        // Languages.de, including null and names whose culture could not be set above.
        settings.Language = languageName == "en" ? Languages.en : Languages.de;
        // Saves the settings object read from the cache after its Language has been changed.
        await _settingsService.ApplySettings(settings);

        _logger?.LogDebug("[{_function_}] - Exit", nameof(SetLanguage));
    }

    private Task<Unit> SwitchLanguageCommandExecute(KeyValuePair<string, string> language)
    {
        _logger?.LogDebug("[{_function_}] - Enter", nameof(SwitchLanguageCommandExecute));

        // Goes through the setter, so the same comparison, the start of SetLanguage and the
        // notifications apply. The returned task is already complete and does not wait for
        // SetLanguage.
        CurrentLanguage = language.Key;

        _logger?.LogDebug("[{_function_}] - Exit", nameof(SwitchLanguageCommandExecute));
        return Task.FromResult(Unit.Default);
    }

    private async Task<Unit> SwitchUserCommandExecute()
    {
        _logger?.LogDebug("[{_function_}] - Enter", nameof(SwitchUserCommandExecute));

        // logout current user
        await _userService.Logout();

        // route into login
        await _router.GoToRootPage();
        // After logout, the router first returns to the root page and only then moves down into
        // the login task.
        await _router.GoPageDown(eTaskId.Login);

        _logger?.LogDebug("[{_function_}] - Exit", nameof(SwitchUserCommandExecute));
        return Unit.Default;
    }


    private void ScreenPropertiesOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only these three menu properties cause the three screen-dependent flags to be raised
        // again; ShowBackButton is among them because it reads IsSmallScreenSize. Any other
        // property name is ignored.
        switch (e.PropertyName)
        {
            case nameof(MenuModel.IsNavigationMenuRequested):
            case nameof(MenuModel.IsSmallScreenSize):
            case nameof(MenuModel.MenuIsVisible):
                this.RaisePropertyChanged(() => ShowBackButton);
                this.RaisePropertyChanged(() => ShowHamburgerMenu);
                this.RaisePropertyChanged(() => IsSmallScreenSize);
                break;
        }
    }
}
