/*
 * Tracks two observable device collections and a current device, and raises property changes.
 * Connect and CheckConnection both take an IP address string and return success, device and error.
 * CurrentDevice has no setter; it changes only through SetCurrentDevice and UnsetCurrentDevice.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using JALTETOR.Model.Models.Device;
using JALTETOR.Utils.UnitNS;
namespace JALTETOR.Model.Services
{
    public interface IDeviceManagerService : INotifyPropertyChanged
    {
        ObservableCollection<DeviceModel> AddedDevices { get; }
        Task<Unit> AddDevice(DeviceModel device);
        Task<Unit> RemoveDevice(DeviceModel device);
        Task<Unit> SetCurrentDevice(DeviceModel device);
        DeviceModel CurrentDevice { get; }
        Task<Unit> UnsetCurrentDevice();
        Task<(bool success, DeviceModel device, string error)> Connect(string ipAddress);
        /// <summary>
        /// Unlike Disconnect, this reports no success flag or error, only completion.
        /// </summary>
        Task<Unit> DisconnectAll();
        Task<Unit> UpdateDeviceList();
        ObservableCollection<DeviceModel> DeviceList { get; }
        Task<(bool success, DeviceModel device, string error)> CheckConnection(string ipAddress);
        Task<(bool success, string error)> Disconnect(DeviceModel device);
    }
}
