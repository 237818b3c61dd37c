/*
 * Serves the app model and relays app-level events. GetApp returns the one AppModel created with
 * the repository, and Init passes start-up to the shared DeviceManager. The page-change event is
 * forwarded to the injected provider rather than stored here.
 */
using JALTETOR.Model.Device;
using JALTETOR.Model.Services;
using JALTETOR.Utils.UI;
using JALTETOR.Utils.UnitNS;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using JALTETOR.Model.Api;

namespace JALTETOR.Model.Models.App
{
  public class AppsRepository : IAppService
  {
    #region Member
    private readonly ICurrentPageChangedProvider _currentPageChangedProvider;
    private readonly DeviceManager _deviceManager;
    private readonly AppModel _app = new AppModel();
    private readonly ILogger<AppsRepository> _logger = null;

    #endregion

    /// <summary>
    /// ToAppStateKey turns member names into key suffixes, so Keys.AddedDevices gives
    /// PribeRo_AppState_AddedDevices, and renaming a member changes its key.
    /// </summary>
    enum Keys
    {
      CurrentDevice,
      AddedDevices
    }

    #region Constructor
    public AppsRepository(DeviceManager deviceManager, ICurrentPageChangedProvider currentPageChangedProvider, ILogger<AppsRepository> logger = null)
    {
      _deviceManager = deviceManager;
      _currentPageChangedProvider = currentPageChangedProvider;

      _logger = logger;

    }

    #endregion

    #region Events
    /// <summary>
    /// Handlers are attached to the provider itself, so the provider raises them, and removal must
    /// pass the same delegate.
    /// </summary>
    public event System.Action CurrentContentPageChanged
    {
      add { _currentPageChangedProvider.CurrentContentPageChanged += value; }
      remove { _currentPageChangedProvider.CurrentContentPageChanged -= value; }
    }


    #endregion
    #region Methods

    public AppModel GetApp()=>_app;

    public async Task<Unit> Init()
    {
      return await _deviceManager.Init();
    }

    /// <summary>
    /// Gives keys such as PribeRo_AppState_CurrentDevice.
    /// </summary>
    private string ToAppStateKey(Keys key) => string.Format("PribeRo_AppState_{0}", key);

    #endregion
  }
}
