/*
 * Drives application start-up from the splash page. When the page appears, OnAppearing builds the
 * dependency scope through the bootstrapper, resolves the settings service from that scope, reads
 * the cached settings and applies them, initialises the app service, and then queues navigation to
 * the device overview page on the main thread. Any failure is logged rather than rethrown, and the
 * method returns Unit.Default in every case.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using JALTETOR.Bootstrapping;
using JALTETOR.Model.Models;
using JALTETOR.Model.Services;
using JALTETOR.Services.Settings;
using JALTETOR.Utils.UnitNS;
using Microsoft.Extensions.Logging;
using Xamarin.Forms;

namespace JALTETOR.Pages.Splash
{
    public class SplashPageViewModel
    {
        private readonly IAppService _appService;
        private readonly IBootstrapper _bootstrapper;
        private readonly IDeviceService _deviceService;
        private readonly ILogger<SplashPageViewModel> _logger;
        private readonly IRouter _router;
        /// <summary>
        /// Holds the lifetime scope returned by Bootstrap; it is replaced on each OnAppearing call.
        /// </summary>
        private ILifetimeScope _lifeTimeScopeCreatedByTheBootstrapper;
        public SplashPageViewModel(IAppService appService, IBootstrapper bootstrapper,
            IDeviceService deviceService, IRouter router, ILogger<SplashPageViewModel> logger = null)
        {
            _appService = appService;
            _bootstrapper = bootstrapper;
            _deviceService = deviceService;
            _router = router;
            _logger = logger;

            _logger?.LogInformation("In SplashBasePageViewModel ctor");
        }
        public async Task<Unit> OnAppearing()
        {
            _logger?.LogDebug("[{_function_}] - Enter", nameof(OnAppearing));
            try
            {
                // Bootstrap has to run first because the settings service is resolved from the
                // scope it returns, not from the constructor's dependencies.
                _lifeTimeScopeCreatedByTheBootstrapper = _bootstrapper.Bootstrap();
                ISettingsService settingsService = _lifeTimeScopeCreatedByTheBootstrapper.Resolve<ISettingsService>();

                SettingsModel currentSettings = await settingsService.ReadSettingsFromCache();
                await settingsService.ApplySettings(currentSettings);

                await _appService.Init();
                // The async lambda runs as a fire-and-forget action that may finish after
                // OnAppearing has returned, so the outer catch cannot see its failures; the inner
                // try logs them instead.
                Device.BeginInvokeOnMainThread(async () => {
                    try
                    {
                        await _router.GoPageDown(eTaskId.DeviceOverview);
                    }
                    catch (Exception exception)
                    {
                        _logger?.LogError(exception, "{_function_}", nameof(OnAppearing));
                    }
                }
                );
            }
            catch (Exception exception)
            {
                _logger?.LogError(exception, "{_function_}", nameof(OnAppearing));
            }
            _logger?.LogDebug("[{_function_}] - Exit", nameof(OnAppearing));
            return Unit.Default;
        }
    }
}
