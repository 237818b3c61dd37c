/*
 * Contract for reading cached app settings and applying new ones, both asynchronously.
 */
using System.Threading.Tasks;
using JALTETOR.Model.Models;

namespace JALTETOR.Services.Settings
{
    public interface ISettingsService
    {
        Task<SettingsModel> ReadSettingsFromCache();

        Task ApplySettings(SettingsModel settings);
    }
}
