/*
 * Holds the entered username and password as bindable properties and runs LoginCommand. The
 * command sends the username to the user service. On success it has the router replace the top of
 * the path with the dashboard; on failure the page stays and the message is logged.
 */
using System.Threading.Tasks;
using JALTETOR.Model.Services;
using JALTETOR.Pages.Base;
using JALTETOR.Utils.Commanding;
using JALTETOR.Utils.UnitNS;
using Microsoft.Extensions.Logging;

namespace JALTETOR.Pages.Login
{
    /// <summary>
    /// Logs the entered user in on the current device and then shows its dashboard in place of the
    /// login page.
    /// </summary>
    public class LoginPageViewModel : BasePageViewModel
    {
        private readonly IUserService _userService;
        private string _usernameEntryText;
        private string _passwordEntryText;

        public LoginPageViewModel(IUserService userService, BasePageVMDependencies basePageVmDependencies,
            ILogger<LoginPageViewModel> logger = null) : base(basePageVmDependencies, false, logger)
        {
            _userService = userService;
            LoginCommand = new AsyncCommand(LoginCommandExecute);
        }

        public IAsyncCommand LoginCommand { get; }

        public string UsernameEntryText
        {
            get => _usernameEntryText;
            set
            {
                // Change notification is raised only when the text really changes.
                if (_usernameEntryText == value) return;
                _usernameEntryText = value;
                OnPropertyChanged();
            }
        }

        public string PasswordEntryText
        {
            get => _passwordEntryText;
            set
            {
                if (_passwordEntryText == value) return;
                _passwordEntryText = value;
                OnPropertyChanged();
            }
        }

        private async Task<Unit> LoginCommandExecute()
        {
            _logger?.LogDebug("[{_function_}] - Enter", nameof(LoginCommandExecute));

            // A username that was never entered is sent as an empty string.
            var (success, message) = await _userService.Login(UsernameEntryText ?? string.Empty);
            if (success)
                await Router.MoveToDifferentTask(eTaskId.Dashboard);
            else
                _logger?.LogWarning("[{_function_}] - {Message}", nameof(LoginCommandExecute), message);

            _logger?.LogDebug("[{_function_}] - Exit", nameof(LoginCommandExecute));
            return Unit.Default;
        }
    }
}
