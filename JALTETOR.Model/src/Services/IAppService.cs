/*
 * Gives access to the app model and an asynchronous Init that completes with Unit.
 */
using System.Threading.Tasks;
using JALTETOR.Model.Models.App;
using JALTETOR.Utils.UnitNS;
namespace JALTETOR.Model.Services
{
    public interface IAppService
    {
        AppModel GetApp();

        Task<Unit> Init();
    }
}
