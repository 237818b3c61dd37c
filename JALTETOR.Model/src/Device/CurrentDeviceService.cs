/*
 * Forwards device, parameter, job, user and firmware operations to whichever device the
 * DeviceManager currently holds, and returns a failure result carrying a fixed "No device opened"
 * message when none is open. Each access to the current ApiWrapper or ParameterCache is re-read
 * through DeviceManager.CurrentDeviceData, so calls follow whatever device is current at that
 * moment. Parameter operations go to the device's ParameterCache, while job, user and firmware
 * operations go to its ApiWrapper, either directly or through JobsRepository and UsersRepository.
 * ConnectDevice connects by IP address, makes the device current, logs in with a user name chosen
 * from the device's update flags and then navigates to the dashboard. CloseDevice disconnects the
 * current device and can optionally navigate to the root page.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using JALTETOR.Model.Api;
using JALTETOR.Model.Models.Device;
using JALTETOR.Model.Models.Job;
using JALTETOR.Model.Models.Parameter;
using JALTETOR.Model.Models.User;
using JALTETOR.Model.Services;
using JALTETOR.Utils.UnitNS;
using Microsoft.Extensions.Logging;

namespace JALTETOR.Model.Device
{
    public class CurrentDeviceService : IDeviceService, IParameterService, IUserService, IJobService
    {
        /// <summary>
        /// Message returned in the failure tuple by every forwarding method that reports a message
        /// when no device data is available.
        /// </summary>
        private const string NO_DEVICE_ERROR = "No device opened";

        /// <summary>
        /// Null when no device is current, so callers must check before use.
        /// </summary>
        public DeviceModel DeviceModel => _deviceManager?.CurrentDevice;

        /// <summary>
        /// Reports false rather than throwing when there is no current ApiWrapper.
        /// </summary>
        public bool IsConnected => CurrentDevice?.IsConnected ?? false;
        
        private readonly DeviceManager _deviceManager;
        private readonly ILogger<CurrentDeviceService> _logger;
        private readonly IRouter _router;


        /// <summary>
        /// This is the device's API wrapper, not its DeviceModel. It is null whenever
        /// CurrentDeviceData is null, and it is re-evaluated on every access, so a null check and
        /// the call that follows read it twice.
        /// </summary>
        private ApiWrapper CurrentDevice => _deviceManager.CurrentDeviceData?.apiWrapper;
        private DeviceModel CurrentDeviceModel => _deviceManager.CurrentDevice;

        public CurrentDeviceService(DeviceManager deviceManager,
                                    ILogger<CurrentDeviceService> logger,
                                    IRouter router)
        {
            _deviceManager = deviceManager;
            _logger        = logger;
            _router        = router;
        }

        /// <summary>
        /// Disconnects only when a device model is current. The redirect still happens when nothing
        /// was open, so a caller can use this purely to return to the root page.
        /// </summary>
        public async Task<Unit> CloseDevice(bool redirect = false)
        {
            if (CurrentDeviceModel != null)
            {
                await _deviceManager.Disconnect(CurrentDeviceModel);
            }

            if (redirect) await _router.GoToRootPage();
            return Unit.Default;
        }

        #region - Implementation of IParameterService -

        /// <summary>
        /// Comes from the same CurrentDeviceData as CurrentDevice, so it is null exactly when no
        /// device data is present.
        /// </summary>
        private ParameterCache CurrentParameterCache => _deviceManager.CurrentDeviceData?.parameterCache;
        
        /// <summary>
        /// Both flags read false when no cache exists, so "no device" looks the same as "nothing
        /// modified".
        /// </summary>
        public bool SetupModified => CurrentParameterCache != null && CurrentParameterCache.SetupModified;
        public bool CurrentModified => CurrentParameterCache != null && CurrentParameterCache.CurrentModified;

        /// <summary>
        /// Every parameter method below follows this pattern: forward to the cache when it exists,
        /// otherwise return (false, NO_DEVICE_ERROR) without touching the device.
        /// </summary>
        public async Task<(bool success, string message)> SetParameter(eParameterSet parameterSet, ParameterModel parameter, object value)
        {
            return CurrentParameterCache != null ? await CurrentParameterCache.SetParameter(parameterSet, parameter, value) : (false, NO_DEVICE_ERROR);
        }

        public async Task<(bool success, string message)> SetParameter(eParameterSet parameterSet, ParameterId id, object value)
        {
            return CurrentParameterCache != null ? await CurrentParameterCache?.SetParameter(parameterSet, id, value) : (false, NO_DEVICE_ERROR);
        }

        public async Task<(bool success, string message)> UploadParameterSet(string sourceFileName)
        {
            return CurrentParameterCache != null ? await CurrentParameterCache?.UploadParameterSet(sourceFileName) : (false, NO_DEVICE_ERROR);
        }

        public async Task<(bool success, string message)> UploadParameterSet(eParameterSet parameterSet)
        {
            return CurrentParameterCache != null ? await CurrentParameterCache?.UploadParameterSet(parameterSet) : (false, NO_DEVICE_ERROR);
        }

        public async Task<(bool success, string message)> DownloadParameterSet(string destinationFileName)
        {
            return CurrentParameterCache != null ? await CurrentParameterCache?.DownloadParameterSet(destinationFileName) : (false, NO_DEVICE_ERROR);
        }

        public async Task<(bool success, string message)> LoadDefaultParameterSetOnDevice()
        {
            return CurrentParameterCache != null ? await CurrentParameterCache?.LoadDefaultParameterSetOnDevice() : (false, NO_DEVICE_ERROR);
        }

        /// <summary>
        /// The no-device result is (false, null) with no message, unlike most other methods here,
        /// so callers must also handle a null list.
        /// </summary>
        public (bool success, System.Collections.Generic.List<ParameterModel> list) GetParameters(eParameterSet parameterSet) =>  CurrentParameterCache != null ?
            CurrentParameterCache.GetParameters(parameterSet) : (false, null);

        /// <summary>
        /// Both lookups return null when no device is open, which a caller cannot tell apart from a
        /// parameter whose value or model is itself null.
        /// </summary>
        public object GetParameter(eParameterSet parameterSet, ParameterId id) => CurrentParameterCache?.GetParameter(parameterSet, id);
        public ParameterModel GetParameterModel(eParameterSet parameterSet, ParameterId id) => CurrentParameterCache?.GetParameterModel(parameterSet, id);

        /// <summary>
        /// On the no-device path the value is default(T), for example 0 for int or null for a
        /// reference type, so callers should check success before using it.
        /// </summary>
        public (bool success, T value, string message) GetParameter<T>(eParameterSet parameterSet, ParameterId id)
            => CurrentParameterCache != null ? CurrentParameterCache.GetParameter<T>(parameterSet, id) : (false, default(T), NO_DEVICE_ERROR);
        


        public async Task<(bool success, string message)> SaveParameters(eParameterSet setToSave)
        {
            return CurrentParameterCache != null ? await CurrentParameterCache.SaveParameters(setToSave) : (false, NO_DEVICE_ERROR);
        }

        public async Task<(bool success, string message)> CopyParameter(eParameterSet sourceParameterSet, eParameterSet targetParameterSet, ParameterId id)
        {
            return CurrentParameterCache != null ? await CurrentParameterCache.CopyParameter(sourceParameterSet, targetParameterSet, id) : (false, NO_DEVICE_ERROR);
        }


        /// <summary>
        /// Forwarded to the parameter cache. It is not related to job or firmware operations.
        /// </summary>
        public async Task<(bool success, string message)> Cancel()
        {
            return CurrentParameterCache != null ? await CurrentParameterCache.Cancel() : (false, NO_DEVICE_ERROR);
        }
        #endregion
        #region - Implementation of IJobService -

        public async Task<(bool success, string message)> CreateJob(string name, TemplateModel template)
        {
            return CurrentDevice != null ? await CurrentDevice.CreateJob(name, template) : (false, NO_DEVICE_ERROR);
        }

        public async Task<(bool success, string message)> DeleteJob(JobModel job)
        {
            if (CurrentDevice != null) return await CurrentDevice?.DeleteJob(job);

            return (false, NO_DEVICE_ERROR);
        }

        public async Task<(bool success, string message)> DuplicateJob(JobModel job)
        {
            if (CurrentDevice != null) return await CurrentDevice?.DuplicateJob(job);

            return (false, NO_DEVICE_ERROR);
        }

        /// <summary>
        /// The current job is fetched through JobsRepository using the wrapper, not through a
        /// method on the wrapper itself.
        /// </summary>
        public async Task<(bool success, JobModel job, string message)> GetCurrentJob()
        {
            return CurrentDevice != null ? await JobsRepository.GetCurrentJobModel(CurrentDevice) : (false, null, NO_DEVICE_ERROR);
        }

        #endregion
        #region - Implementation of IUserService -

        /// <summary>
        /// Copies the wrapper into a local so the null check and the repository call use the same
        /// instance.
        /// </summary>
        public (bool success, UserModel user, string message) GetCurrentUser()
        {
            var currentDevice = CurrentDevice;
            if (currentDevice == null) return (false, null, NO_DEVICE_ERROR);
            return UsersRepository.GetCurrentUserModel(currentDevice);
        }

        /// <summary>
        /// On the no-device path the version is an empty string rather than null.
        /// </summary>
        public async Task<(bool success, string activeFirmwareVersion, string error)> GetFirmwareUpdateState(CancellationToken cancellationToken)
        {
            if (CurrentDevice != null) return await CurrentDevice?.GetFirmwareUpdateState(cancellationToken);

            return (false, string.Empty, NO_DEVICE_ERROR);
        }

        public async Task<(bool success, System.Collections.Generic.List<JobModel> joblist, string message)> GetJobs()
        {
            if (CurrentDevice != null) return await JobsRepository.GetJobModels(CurrentDevice);

            return (false, null, NO_DEVICE_ERROR);
        }

        public async Task<(bool success, System.Collections.Generic.List<TemplateModel> templateList, string message)> GetTemplates()
        {
            return CurrentDevice != null ? await JobsRepository.GetTemplateModels(CurrentDevice) : (false, null, NO_DEVICE_ERROR);
        }

        public (bool success, string message) IsLoggedIn()
        {
            return CurrentDevice != null ? UsersRepository.IsLoggedIn(CurrentDevice) : (false, NO_DEVICE_ERROR);
        }

        /// <summary>
        /// Logging in sets the device's current user by name. Logout below passes null to the same
        /// call.
        /// </summary>
        public async Task<(bool success, string message)> Login(string username)
        {
            return CurrentDevice != null ? await CurrentDevice.SetCurrentUser(username) : (false, NO_DEVICE_ERROR);
        }

        public async Task<(bool success, string message)> Logout()
        {
            return CurrentDevice != null ? await CurrentDevice.SetCurrentUser(null) : (false, NO_DEVICE_ERROR);
        }

        public async Task<(bool success, string message)> RenameJob(JobModel job, string name)
        {
            return CurrentDevice != null ? await CurrentDevice.RenameJob(job, name) : (false, NO_DEVICE_ERROR);
        }

        public async Task<(bool success, string error)> SendFirmware(string path)
        {
            return CurrentDevice != null ? await CurrentDevice.SendFirmware(path) : (false, NO_DEVICE_ERROR);
        }

        public async Task<(bool success, string error)> RefreshFirmwareVersion()
        {
            return CurrentDevice != null ? await CurrentDevice.RefreshFirmwareVersion() : (false, NO_DEVICE_ERROR);
        }

        public async Task<(bool success, string message)> SetCurrentJob(JobModel job)
        {
            return CurrentDevice != null ? await JobsRepository.SetCurrentJobModel(CurrentDevice, job) : (false, NO_DEVICE_ERROR);
        }

        public async Task<(bool success, string error)> SetNetworkSettings(string ipAddress, string networkMask, string gateway)
        {
            // The two trailing arguments are fixed here, so callers cannot change them through
            // this service.
            return CurrentDevice != null ? await CurrentDevice.SetNetworkSettings(ipAddress, networkMask, gateway, true, 60000) : (false, NO_DEVICE_ERROR);
        }

        #endregion

        /// <summary>
        /// Synchronous counterparts of the parameter setters and copier, with the same no-device
        /// fallback.
        /// </summary>
        public (bool success, string message) SetParameterSync(eParameterSet parameterSet, ParameterModel parameter, object value)
            => CurrentParameterCache != null ? CurrentParameterCache.SetParameterSync(parameterSet, parameter, value) : (false, NO_DEVICE_ERROR);

        public (bool success, string message) SetParameterSync(eParameterSet parameterSet, ParameterId id, object value)
            => CurrentParameterCache != null ? CurrentParameterCache.SetParameterSync(parameterSet, id, value) : (false, NO_DEVICE_ERROR);

        public (bool success, string message) CopyParameterSync(
            eParameterSet sourceParameterSet, eParameterSet targetParameterSet, ParameterId id)
            => CurrentParameterCache != null ? CurrentParameterCache.CopyParameterSync(sourceParameterSet, targetParameterSet, id) : (false, NO_DEVICE_ERROR);
            
            
        /// <summary>
        /// Returns false when no device is open, which is the same result as a reset that failed.
        /// </summary>
        public bool ResetGrabber() => CurrentDevice?.ResetGrabber() ?? false;

        /// <summary>
        /// Does nothing if a wrapper is already current, even when the model passed in is a
        /// different device. The connect error message is discarded, so a failed connection ends
        /// silently without navigating.
        /// </summary>
        public async Task<Unit> ConnectDevice(DeviceModel model)
        {
            if (CurrentDevice != null) return Unit.Default;

            (bool success, DeviceModel device, string error) = await _deviceManager.Connect(model.IpAddress);

            if (success)
            {
                await _deviceManager.SetCurrentDevice(device);
                // The software update flag is checked first, so a device needing both updates logs
                // in as "SoftwareUpdateUser". The login result is not checked, so navigation
                // proceeds even if login fails.
                if (device.NeedsSoftwareUpdate) await Login("SoftwareUpdateUser");
                else if (device.NeedsFirmwareUpdate) await Login("FirmwareUpdateUser");
                else await Login("Username");
                
                // Reached only after a successful connect, once the current device and user are
                // set.
                await _router.GoPageDown(eTaskId.Dashboard);
            }

            
            // The result is Unit.Default whether or not the connection succeeded, so callers
            // cannot learn the outcome from the return value.
            return Unit.Default;
        }

        (bool success, int major, int minor) IDeviceService.GetFirmwareVersion(string path) => CurrentDevice?.GetFirmwareVersion(path) ?? (false, 0, 0);
    }
}
