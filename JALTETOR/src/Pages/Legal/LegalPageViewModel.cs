using System;
using System.ComponentModel;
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
        // Decoded license texts; null while not delivered.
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

        public string ApplicationLicense => LicenseText(_applicationLicense);

        public string BootloaderLicense => LicenseText(_bootloaderLicense);

        public string LinuxLicense => LicenseText(_linuxLicense);

        public override async void OnAppearing()
        {
            base.OnAppearing();
            _logger?.LogDebug("[{_function_}] - Enter", nameof(OnAppearing));
            // The texts made here follow a change of language like the translated ones in XAML.
            TranslateManager.Instance.PropertyChanged += OnLanguageChanged;
            IsBusy = true;
            OnPropertyChanged(null);

            // The trigger waits for the container that carries the license files. Live images stay paused
            // until the files are read from it, so none of them becomes the latest container first.
            var grabberMode = _viewerControlService.ViewerControlModel.CurrentGrabberMode;
            var delivered = _deviceService.IsConnected
                && await Task.Run(() =>
                {
                    _viewerControlService.SetGrabberMode(GrabberMode.Pause);
                    return _viewerControlService.TriggerSingleContainer(ParameterId.GetLicenses);
                });
            _applicationLicense = DeviceFileText(delivered, DataTagNames.Application);
            _bootloaderLicense = DeviceFileText(delivered, DataTagNames.Bootloader);
            _linuxLicense = DeviceFileText(delivered, DataTagNames.Linux);
            if (_deviceService.IsConnected && grabberMode == GrabberMode.Play)
                await Task.Run(() => _viewerControlService.SetGrabberMode(GrabberMode.Play));

            IsBusy = false;
            OnPropertyChanged(null);
            _logger?.LogDebug("[{_function_}] - Exit", nameof(OnAppearing));
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            TranslateManager.Instance.PropertyChanged -= OnLanguageChanged;
        }

        private void OnLanguageChanged(object sender, PropertyChangedEventArgs e) => OnPropertyChanged(null);

        private string LicenseText(string license) =>
            IsBusy ? null : license ?? TranslateManager.Instance["Page_Legal_NoDeviceLicenseText"];

        private string DeviceFileText(bool delivered, DataTagNames fileType)
        {
            var deviceFile = delivered ? _cameraService.CameraModel?.GetDeviceFile(fileType) : null;
            return string.IsNullOrEmpty(deviceFile?.Contents)
                ? null
                : Encoding.UTF8.GetString(Convert.FromBase64String(deviceFile.Contents));
        }
    }
}
