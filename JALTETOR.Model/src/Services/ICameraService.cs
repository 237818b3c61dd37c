/*
 * Camera reading contract: continuous reading, single-container reads (blocking or awaitable) with
 * a wait in milliseconds, grabbing with a timeout, saving by index, and cursor lookup.
 * GrabberResetEvent is an AutoResetEvent, so each Set releases one waiting thread.
 */
using System.Threading;
using System.Threading.Tasks;
using JALTETOR.Model.Models;
using JALTETOR.Model.Models.Camera;
using JALTETOR.Model.Models.Parameter;
namespace JALTETOR.Model.Services
{
    public interface ICameraService
    {
        AutoResetEvent GrabberResetEvent { get; set; }
        bool Selftrigger { get; set; }
        void StartReading();
        void StopReading();
        void ReadSingleContainer(int waitTimeMs);
        Task<bool> ReadSingleContainerAwaitable(int waitTimeMs);
        bool GrabImage(int timeout);
        CameraModel CameraModel { get; }
        (bool success, string message) SaveContainer(int index, string filename);
        /// <summary>
        /// Calls made through this interface use these default values, -1 and false, whatever the
        /// implementation declares.
        /// </summary>
        PointModel GetCursorInformation(PointModel.s2DPoint point, e2DViewerImageTypes currentType, int index = -1, bool addOffset = false);
    }
}
