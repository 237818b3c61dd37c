/*
 * Controls the viewer: grabber mode, settings per page and sensor type with a matching reset, and
 * software or single-container triggering. TriggerSingleContainer takes the trigger command as a
 * ParameterId.
 */
using System.Threading.Tasks;
using JALTETOR.Model.Models.Device;
using JALTETOR.Model.Models.Parameter;
using JALTETOR.Model.Models.ViewerControl;
using JALTETOR.Utils.UnitNS;
namespace JALTETOR.Model.Services
{
    public interface IViewerControlService
    {
        ViewerControlModel ViewerControlModel { get; }
        void SetGrabberMode(GrabberMode grabberMode);
        void SetPageSpecificSettings(eTaskId pageName, DeviceModel.Sensortype sensortype);
        void ResetPageSpecificSettings(eTaskId pageName, DeviceModel.Sensortype sensortype);
        Task<Unit> SendSoftwareTrigger();
        bool TriggerSingleContainer(ParameterId triggerCommand);
    }
}
