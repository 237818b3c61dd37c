/*
 * A navigable page entry: its name, task id, page type, icons and translation keys, enabled and
 * active state, and an async navigation command and event.
 */
using System;
using System.Threading.Tasks;
using JALTETOR.Utils.Commanding;
using JALTETOR.Utils.UnitNS;
namespace JALTETOR.Model.Services
{
    public interface IRouterElement
    {
        eElements Name { get; set; }
        eTaskId Id { get; set; }
        ePage Type { get; set; }
        string Icon { get; set; }
        string TranslateDescriptionKey { get; }
        string TranslateKey { get; }
        string Image { get; set; }
        bool IsEnabled { get; set; }
        bool IsDisabled { get; }
        bool IsActive { get; set; }
        /// <summary>
        /// When several handlers are attached, invoking this delegate returns only the last
        /// handler's Task, so awaiting it does not wait for the others.
        /// </summary>
        event Func<eTaskId, Task<Unit>> GoToPageAsync;
        IAsyncCommand GoToPageCommand { get; }
    }
}
