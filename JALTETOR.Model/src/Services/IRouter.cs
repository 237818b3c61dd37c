/*
 * Navigation contract: holds the current page and its parent and navigation-parent links, with
 * flags for whether those and the next and previous elements exist. It moves up, down, sideways or
 * to a task by eTaskId. It also exposes the main, sub and meta task lists, plus a list per task
 * id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using JALTETOR.Model.Models.Device;
using JALTETOR.Utils.UnitNS;
namespace JALTETOR.Model.Services
{
    public interface IRouter
    {
        IRouterElement CurrentPage { get; }
        IRouterElement CurrentParentPage { get; }
        bool CurrentPageHasParentPage { get; }
        IRouterElement CurrentNavigationParentPage { get; }
        bool CurrentPageHasNavigationParentPage { get; }
        bool CurrentPageHasNextElement { get; }
        bool CurrentPageHasPreviousElement { get; }

        IRouterElement GetFirstChildElement(eTaskId id);
        DeviceModel.Sensortype CurrentSensortype { get; set; }
        Task<Unit> GoToRootPage();
        Task<Unit> GoPageUp(bool saveWithoutDialog = false);
        /// <summary>
        /// The default Undefined is 55, not default(eTaskId), which is DeviceOverview at 0.
        /// </summary>
        Task<Unit> GoPageDown(eTaskId id = eTaskId.Undefined);
        Task<Unit> MovePageBackward();
        Task<Unit> MovePageForward();
        Task<Unit> MoveToDifferentTask(eTaskId id);

        List<IRouterElement> MainTaskList { get; }
        List<IRouterElement> SubTaskList { get; }
        List<IRouterElement> MetaTaskList { get; }
        List<IRouterElement> TaskList(eTaskId taskId);
    }
}
