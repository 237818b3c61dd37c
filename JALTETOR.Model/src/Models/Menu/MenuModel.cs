/*
 * Decides whether a navigation menu is shown by combining a request flag with the small-screen
 * state of the injected screen-properties object, raising PropertyChanged so bound views refresh.
 * Callers request the menu through ShowMenu and HideMenu, or through the async command, whose bool
 * argument picks which of the two runs. A change reported by the screen properties clears the
 * request whenever the screen is not small.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using JALTETOR.Utils.Commanding;
using JALTETOR.Utils.Screen;
using JALTETOR.Utils.UnitNS;

namespace JALTETOR.Model.Models.Menu;

public class MenuModel : INotifyPropertyChanged
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool _isNavigationMenuRequested;

    public IAsyncCommand<bool> ShowMenuCommand;
    private readonly IScreenProperties _screenProperties;
    private bool _forceShowCompleteMainMenuOnSmallScreens;

    public bool IsNavigationMenuRequested 
    {
        get => _isNavigationMenuRequested;
        set
        {
            if (_isNavigationMenuRequested == value) return;
            _isNavigationMenuRequested = value;
            // MenuIsVisible is derived from this flag, so it has to be notified alongside it.
            OnPropertyChanged(nameof(MenuIsVisible));
            OnPropertyChanged(nameof(IsNavigationMenuRequested));
        }
    }

    public bool IsSmallScreenSize => _screenProperties.IsSmallScreenSize;

    /// <summary>
    /// Large screens always show the menu, and small screens show it only on request; for example,
    /// a small screen with no request gives false.
    /// </summary>
    public bool MenuIsVisible => IsSmallScreenSize && IsNavigationMenuRequested || !IsSmallScreenSize;

    public bool ForceShowCompleteMainMenuOnSmallScreens
    {
        get => _forceShowCompleteMainMenuOnSmallScreens;
        set
        {
            if (_forceShowCompleteMainMenuOnSmallScreens == value) return;
            _forceShowCompleteMainMenuOnSmallScreens = value;
            OnPropertyChanged(nameof(ForceShowCompleteMainMenuOnSmallScreens));
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public MenuModel(IScreenProperties screenProperties)
    {
        _screenProperties = screenProperties;
        // Any property change on the screen object, not only the screen size, runs the handler
        // below.
        _screenProperties.PropertyChanged += ScreenPropertiesOnPropertyChanged;

        ShowMenuCommand = new AsyncCommand<bool>(Execute, null, null);
    }

    public void ShowMenu()
    {
        IsNavigationMenuRequested = true;
        // The setter notifies only when the value changes, so these calls make listeners refresh
        // even when the flag was already true.
        OnPropertyChanged(nameof(IsNavigationMenuRequested));
        OnPropertyChanged(nameof(MenuIsVisible));
    }

    public void HideMenu()
    {
        IsNavigationMenuRequested = false;
        OnPropertyChanged(nameof(IsNavigationMenuRequested));
        OnPropertyChanged(nameof(MenuIsVisible));
    }

    public void TriggerUpdateForAllProperties()
    {
        OnPropertyChanged(nameof(IsSmallScreenSize));
        OnPropertyChanged(nameof(IsNavigationMenuRequested));
        OnPropertyChanged(nameof(MenuIsVisible));
    }

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    private void ScreenPropertiesOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Clearing the request on a large screen means a later switch to a small screen starts
        // with the menu hidden.
        if (!IsSmallScreenSize)
        {
            IsNavigationMenuRequested = false;
        }

        // Raised unconditionally, because the screen-size state that these properties depend on is
        // not tracked by the setter.
        OnPropertyChanged(nameof(IsNavigationMenuRequested));
        OnPropertyChanged(nameof(IsSmallScreenSize));
        OnPropertyChanged(nameof(MenuIsVisible));
    }

    /// <summary>
    /// The work is synchronous, so an already completed task with Unit.Default is returned.
    /// </summary>
    private Task<Unit> Execute(bool showIt)
    {
        if (showIt)
        {
            ShowMenu();
            return Task.FromResult(Unit.Default);
        }

        HideMenu();
        return Task.FromResult(Unit.Default);
    }
}
