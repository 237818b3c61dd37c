using System.Globalization;
using System.Threading.Tasks;
using JALTETOR.Helper;
using JALTETOR.Model.Models;
using JALTETOR.Utils.AppState;

namespace JALTETOR.Services.Settings
{
    /// <summary>
    /// Keeps the app settings in the app state; applying them sets the language and stores them.
    /// </summary>
    public class SettingsService : ISettingsService
    {
        private const string SettingsKey = "PribeRoAppState_Settings_Key";
        private readonly IAppState _appState;

        public SettingsService(IAppState appState)
        {
            _appState = appState;
        }

        /// <summary>
        /// Without stored settings the defaults (English) are given.
        /// </summary>
        public Task<SettingsModel> ReadSettingsFromCache()
        {
            return _appState.GetOrFetchObject(SettingsKey, () => Task.FromResult(new SettingsModel { Language = Languages.en }));
        }

        public async Task ApplySettings(SettingsModel settings)
        {
            TranslateManager.Instance.SetCulture(CultureInfo.GetCultureInfo(settings.Language.ToString()));
            await _appState.PutObject(SettingsKey, settings);
        }
    }
}
