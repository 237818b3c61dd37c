using System;
using System.Text;
using System.Threading.Tasks;
using JALTETOR.Helper;
using JALTETOR.Model.Models.Camera;
using JALTETOR.Model.Models.Device;
using JALTETOR.Model.Models.Parameter;
using JALTETOR.Model.Services;
using JALTETOR.Pages.Base;
using Microsoft.Extensions.Logging;

namespace JALTETOR.Pages.Legal
{
    /// <summary>
    /// Shows the licenses the connected device delivers (application, bootloader, Linux) after the
    /// GetLicenses command; a license the device does not deliver gets the "no license" text.
    /// </summary>
    public class LegalPageViewModel : BasePageViewModel
    {
        private readonly ICameraService _cameraService;
        private readonly IDeviceService _deviceService;
        private readonly IViewerControlService _viewerControlService;
        private string _applicationLicense;
        private string _bootloaderLicense;
        private string _linuxLicense;

        public LegalPageViewModel(ICameraService cameraService, IDeviceService deviceService,
            IViewerControlService viewerControlService, BasePageVMDependencies basePageVmDependencies,
            ILogger<LegalPageViewModel> logger = null) : base(basePageVmDependencies, true, logger)
        {
            _cameraService = cameraService;
            _deviceService = deviceService;
            _viewerControlService = viewerControlService;
        }

        public DeviceModel Device => _deviceService.DeviceModel;

        public string ApplicationLicenseTitle =>
            string.Format(TranslateManager.Instance["Page_Legal_DeviceApplicationLicense"], Device?.FirmwareVersion);

        public string ApplicationLicense
        {
            get => _applicationLicense;
            set
            {
                if (_applicationLicense == value) return;
                _applicationLicense = value;
                OnPropertyChanged();
            }
        }

        public string BootloaderLicense
        {
            get => _bootloaderLicense;
            set
            {
                if (_bootloaderLicense == value) return;
                _bootloaderLicense = value;
                OnPropertyChanged();
            }
        }

        public string LinuxLicense
        {
            get => _linuxLicense;
            set
            {
                if (_linuxLicense == value) return;
                _linuxLicense = value;
                OnPropertyChanged();
            }
        }

        public override async void OnAppearing()
        {
            base.OnAppearing();
            _logger?.LogDebug("[{_function_}] - Enter", nameof(OnAppearing));
            IsBusy = true;
            OnPropertyChanged(nameof(ApplicationLicenseTitle));

            // The trigger waits for the container that carries the license files.
            var delivered = _deviceService.IsConnected
                && await Task.Run(() => _viewerControlService.TriggerSingleContainer(ParameterId.GetLicenses));
            ApplicationLicense = LicenseText(delivered, DataTagNames.Application);
            BootloaderLicense = LicenseText(delivered, DataTagNames.Bootloader);
            LinuxLicense = LicenseText(delivered, DataTagNames.Linux);

            IsBusy = false;
            _logger?.LogDebug("[{_function_}] - Exit", nameof(OnAppearing));
        }

        private string LicenseText(bool delivered, DataTagNames fileType)
        {
            var deviceFile = delivered ? _cameraService.CameraModel?.GetDeviceFile(fileType) : null;
            return string.IsNullOrEmpty(deviceFile?.Contents)
                ? TranslateManager.Instance["Page_Legal_NoDeviceLicenseText"]
                : Encoding.UTF8.GetString(Convert.FromBase64String(deviceFile.Contents));
        }
    }
}
