/*
 * Declares the operations on one device: connecting and closing it, setting its network addresses,
 * sending and checking firmware, and resetting the grabber. Several calls pair a success flag with
 * an error message.
 */
using System.Threading;
using System.Threading.Tasks;
using JALTETOR.Model.Models.Device;
using JALTETOR.Utils.UnitNS;
namespace JALTETOR.Model.Services
{
    public interface IDeviceService
    {
        Task<Unit> ConnectDevice(DeviceModel model);
        /// <summary>
        /// redirect defaults to false, so a plain call leaves that option off.
        /// </summary>
        Task<Unit> CloseDevice(bool redirect = false);
        /// <summary>
        /// Takes a cancellation token, so this firmware state query can be cancelled; on success
        /// the tuple also carries the active firmware version.
        /// </summary>
        Task<(bool success, string activeFirmwareVersion, string error)> GetFirmwareUpdateState(CancellationToken cancellationToken);
        Task<(bool success, string error)> SetNetworkSettings(string ipAddress, string networkMask, string gateway);
        DeviceModel DeviceModel { get; }
        Task<(bool success, string error)> SendFirmware(string path);
        Task<(bool success, string error)> RefreshFirmwareVersion();
        bool IsConnected { get; }
        bool ResetGrabber();
        (bool success, int major, int minor) GetFirmwareVersion(string path);
    }
}
