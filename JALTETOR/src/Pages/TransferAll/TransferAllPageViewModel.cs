/*
 * Backs a page that exports the connected device's whole parameter set to a file and imports one
 * back. Both commands go through a platform file dialog whose filter is built from the device's
 * sensor type. They remember the chosen folder in CurrentPath and in app state under a fixed key,
 * then call the parameter service, and expose the outcome text and flags as bindable properties.
 * OnAppearing resets that outcome state, restores the last folder and subscribes to the device
 * manager, and OnDisappearing unsubscribes, so the two are meant to be called in pairs.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using JALTETOR.Helper;
using JALTETOR.Model.Models.Device;
using JALTETOR.Model.Services;
using JALTETOR.Utils.AppState;
using JALTETOR.Utils.Files.Picking;
using JALTETOR.Utils.Files.Saving;
using JALTETOR.Utils.Xamarin.Files.Picking;
using JALTETOR.Utils.Xamarin.Files.Saving;
using Microsoft.Extensions.Logging;
using Xamarin.Essentials;
using static System.String;
using JALTETOR.Model.Models.Parameter;
using JALTETOR.Pages.Base;
using JALTETOR.Utils.Commanding;
using JALTETOR.Utils.UnitNS;
using System.Collections.Generic;

namespace JALTETOR.Pages.TransferAll
{
    public class TransferAllPageViewModel : BasePageViewModel
    {
        private readonly IDeviceManagerService _deviceManagerService;
        private readonly IDeviceService _deviceService;
        private readonly IParameterService _parameterService;
        private readonly IFilePicking _filePicking;
        private readonly IFileSave _fileSave;
        private readonly IAppState _appState;
        private FilePickingResult _filePickingResult;
        private string _currentPath;
        private string _exportResult;
        /// <summary>
        /// Export and import each keep three pieces of state: message text, whether a result should
        /// be shown, and whether it succeeded; each command writes all three near its end.
        /// </summary>
        private bool _exportResultAvailable = false;
        private bool _exportWasOk = false;
        private string _importResult;
        private bool _importResultAvailable = false;
        private bool _importWasOk = false;
        /// <summary>
        /// Both start as a dash placeholder and are reset to it on every OnAppearing until a file
        /// is picked.
        /// </summary>
        private string _selectedFileName = "-";
        private string _selectedFileSize = "-";
        public TransferAllPageViewModel(IDeviceManagerService deviceManagerService, IDeviceService deviceService,
                                        IParameterService parameterService, BasePageVMDependencies basePageVmDependencies,
                                        IFilePicking filePicking, IFileSave fileSave, IAppState appState,
                                        ILogger<TransferAllPageViewModel> logger = null) :
                                        base(basePageVmDependencies, true, logger)
        {
            _deviceManagerService = deviceManagerService;
            _deviceService = deviceService;
            _parameterService = parameterService;
            _filePicking = filePicking;
            _fileSave = fileSave;
            _appState = appState;

            ExportConfigurationCommand = new AsyncCommand(ExportConfigurationCommandExecute);
            ImportConfigurationCommand = new AsyncCommand(ImportConfigurationCommandExecute);
        }

        /// <summary>
        /// Each setter below compares against the stored value and returns early, so a change
        /// notification is raised only when the value actually changes.
        /// </summary>
        public string CurrentPath
        {
            get => _currentPath;
            set
            {
                if (Equals(_currentPath, value)) return;
                _currentPath = value;
                OnPropertyChanged(nameof(CurrentPath));
            }
        }
        /// <summary>
        /// Read straight from the device service rather than stored; OnAppPropertyChanged raises
        /// its notification when the device manager reports a new current device.
        /// </summary>
        public DeviceModel Device => _deviceService.DeviceModel;
        public IAsyncCommand ExportConfigurationCommand { get; }
        public string ExportResult
        {
            get => _exportResult;
            set
            {
                if (Equals(_exportResult, value)) return;
                _exportResult = value;
                OnPropertyChanged(nameof(ExportResult));
            }
        }
        public bool ExportResultAvailable
        {
            get => _exportResultAvailable;
            set
            {
                if (_exportResultAvailable == value) return;
                _exportResultAvailable = value;
                OnPropertyChanged(nameof(ExportResultAvailable));
            }
        }
        public bool ExportWasOk
        {
            get => _exportWasOk;
            set
            {
                if (_exportWasOk == value) return;
                _exportWasOk = value;
                OnPropertyChanged(nameof(ExportWasOk));
            }
        }
        public IAsyncCommand ImportConfigurationCommand { get; }
        public string ImportResult
        {
            get => _importResult;
            set
            {
                if (Equals(_importResult, value)) return;
                _importResult = value;
                OnPropertyChanged(nameof(ImportResult));
            }
        }
        public bool ImportResultAvailable
        {
            get => _importResultAvailable;
            set
            {
                if (_importResultAvailable == value) return;
                _importResultAvailable = value;
                OnPropertyChanged(nameof(ImportResultAvailable));
            }
        }

        public bool ImportWasOk
        {
            get => _importWasOk;
            set
            {
                if (_importWasOk == value) return;
                _importWasOk = value;
                OnPropertyChanged(nameof(ImportWasOk));
            }
        }

        public string SelectedFileName
        {
            get => _selectedFileName;
            set
            {
                if (Equals(_selectedFileName, value)) return;
                _selectedFileName = value;
                OnPropertyChanged(nameof(SelectedFileName));
            }
        }

        public string SelectedFileSize
        {
            get => _selectedFileSize;
            set
            {
                if (Equals(_selectedFileSize, value)) return;
                _selectedFileSize = value;
                OnPropertyChanged(nameof(SelectedFileSize));
            }
        }
        public override void OnAppearing()
        {
            base.OnAppearing();

            // Subscribed on every appearance and removed in OnDisappearing; without that removal
            // each re-appearance would add another handler.
            _deviceManagerService.PropertyChanged += OnAppPropertyChanged;

            SelectedFileName = "-";
            SelectedFileSize = "-";
            ExportResult = string.Empty;
            ExportResultAvailable = false;
            ExportWasOk = false;
            ImportResult = string.Empty;
            ImportResultAvailable = false;
            ImportWasOk = false;

            // Reads the last used folder synchronously by waiting on the app-state call; the
            // fallback factory yields null, so a key never stored gives null here.
            string   path    = Task.Run(async () => await _appState.GetOrFetchObject<string>("PribeRoAppState_LastPathForTransferAllParameters_Key", () => Task.FromResult<string>(null))).Result;

            // With no stored folder, a fixed default path is used as the dialog's starting
            // directory.
            CurrentPath = path ?? "c:\\tmp";
        }
        public override void OnDisappearing()
        {
            base.OnDisappearing();

            _deviceManagerService.PropertyChanged -= OnAppPropertyChanged;
        }

        private async Task<Unit> ExportConfigurationCommandExecute()
        {
            // Hidden while the dialog is open; it is set to true again at the end even if the user
            // cancels, in which case ExportResult keeps its previous text.
            ExportResultAvailable = false;
            string deviceType = string.Empty;
            // The sensor type becomes part of the file extension: stereo maps to "stereo", TOF to
            // "tof", and a missing device or any other type leaves it empty, giving a filter of
            // *.sr3d__pfc.
            if (Device != null)
            {
                switch (Device.Type)
                {
                    case DeviceModel.Sensortype.SR3D_STEREO:
                        deviceType = "stereo";
                        break;
                    case DeviceModel.Sensortype.SR3D_TOF:
                        deviceType = "tof";
                        break;
                }
            }
            string dialogTitle = TranslateManager.Instance["Page_TransferAllSettings_ExportConfiguration"];
            string fileTypeName = "MINEMEX Parameter File";
            // Filter in "name|pattern" form, e.g. "MINEMEX Parameter File|*.sr3d_tof_pfc".
            string[] fileTypes = new string[] { fileTypeName + "|*.sr3d_" + deviceType + "_pfc" };
            // The suggested name is Config plus a local timestamp down to milliseconds, so for a
            // TOF device it is Config followed by seventeen digits and .sr3d_tof_pfc.
            string fileName = string.Format("Config{0:yyyyMMddHHmmssfff}.sr3d_{1}_pfc", DateTime.Now, deviceType);
            // The same filter list is supplied under every platform key the file service might
            // look up.
            var fileTypesDict = new Dictionary<DevicePlatform, IEnumerable<string>>() {
                    {DevicePlatform.Android, fileTypes },
                    {DevicePlatform.iOS, fileTypes },
                    {DevicePlatform.UWP, fileTypes },
                    {DevicePlatform.Unknown, fileTypes },
                };

            FileSaveResult saveResult = await _fileSave.ChooseSaveLocationAndName(dialogTitle, CurrentPath, fileName, fileTypesDict);

            // A null result means the dialog was cancelled, so no folder is stored and nothing is
            // downloaded.
            if (saveResult != null)
            {
                CurrentPath = saveResult.DirPath;
                await _appState.PutObject<string>("PribeRoAppState_LastPathForTransferAllParameters_Key", saveResult.DirPath);

                (bool ret, string err) res = await _parameterService.DownloadParameterSet(saveResult.FullPath);
                // The service returns a success flag and an error text; on failure the error is
                // appended to the translated message that names the target path.
                ExportWasOk = res.ret;
                ExportResult = res.ret ? string.Format(TranslateManager.Instance["Page_TransferAllSettings_ConfigurationExported"], saveResult.FullPath) : string.Format(TranslateManager.Instance["Page_TransferAllSettings_ConfigurationExportError"], saveResult.FullPath) + ": " + res.err;
            }
            ExportResultAvailable = true;
            return Unit.Default;
        }

        /// <summary>
        /// Picks the unit from the size in kilobytes: below 1024 KB it shows whole KB, otherwise MB
        /// with two decimals. For example 500000 bytes is 488.28 KB, shown as 488 KB; 5000000 bytes
        /// is 4882.8 KB, so MB is used and 4.768 rounds to 4.77 MB.
        /// </summary>
        private string FormatFileSize(long fileSize)
        {
            var isKbyte = (fileSize / 1024f) < 1024f;
            var unit = isKbyte ? "KB" : "MB";
            var divisor = isKbyte ? 1024f : 1024f * 1024f;
            var numberOfDecimals = isKbyte ? 0 : 2;

            string res = string.Empty;
            // Any exception from the decimal conversion or rounding yields the text unknown
            // instead of propagating.
            try
            {
                res = $"{Math.Round(Convert.ToDecimal(fileSize / divisor), numberOfDecimals)} {unit}";
            }
            catch (Exception)
            {
                return "unknown";
            }
            return res;

        }

        private async Task<Unit> ImportConfigurationCommandExecute()
        {
            // If no file was picked or picking failed, the command returns before touching the
            // import flags, so an earlier import result stays visible.
            bool fileSelected = await SelectFile();
            if (!fileSelected)
                return Unit.Default;

            ImportResultAvailable = false;

            (bool ret, string err) res = await _parameterService.UploadParameterSet(SelectedFileName);
            // The path stored in SelectedFileName by SelectFile is what was uploaded; the current
            // parameter set is saved only if that upload succeeded, and the save's result then
            // replaces the upload's as the outcome reported below.
            if (res.ret)
                res = await _parameterService.SaveParameters(eParameterSet.Current);

            ImportWasOk = res.ret;
            ImportResult = res.ret ? TranslateManager.Instance["Page_TransferAllSettings_ConfigurationImported"] : TranslateManager.Instance["Page_TransferAllSettings_ConfigurationImportError"] + ": " + res.err;
            ImportResultAvailable = true;
            return Unit.Default;
        }


        /// <summary>
        /// Forwards only the device manager's CurrentDevice change, re-raising it as a change of
        /// Device so bindings reread the device service; other property names are ignored.
        /// </summary>
        private void OnAppPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
      
                case "CurrentDevice":
                    RaisePropertyChanged(() => Device);
                    break;

            }
        }
        /// <summary>
        /// Shows the open-file dialog with the same sensor-type filter as export, stores the chosen
        /// folder in CurrentPath and app state, and fills the name and size fields. Returns false
        /// on cancel or on any exception, which is logged, and true only after all fields were set.
        /// </summary>
        private async Task<bool> SelectFile()
        {
            try
            {
                string deviceType = string.Empty;
                if (Device != null)
                {
                    switch (Device.Type)
                    {
                        case DeviceModel.Sensortype.SR3D_STEREO:
                            deviceType = "stereo";
                            break;
                        case DeviceModel.Sensortype.SR3D_TOF:
                            deviceType = "tof";
                            break;
                    }
                }
                string fileTypeName = "MINEMEX Parameter File";
                string[] fileTypes = new string[] { fileTypeName + "|*.sr3d_" + deviceType + "_pfc" };
                _filePickingResult = await _filePicking.Pick(fileTypeName, CurrentPath, new System.Collections.Generic.Dictionary<DevicePlatform, System.Collections.Generic.IEnumerable<string>> {
                        {DevicePlatform.Android, fileTypes },
                        {DevicePlatform.iOS, fileTypes },
                        {DevicePlatform.UWP, fileTypes },
                        {DevicePlatform.Unknown, fileTypes },
                    }
                );

                if (_filePickingResult == null)
                    return false;

                CurrentPath = _filePickingResult.DirPath;
                await _appState.PutObject<string>("PribeRoAppState_LastPathForTransferAllParameters_Key", _filePickingResult.DirPath);

                SelectedFileName = _filePickingResult.Path;
                SelectedFileSize = FormatFileSize(_filePickingResult.LengthInBytes);
            }
            catch (Exception exception)
            {
                _logger?.LogError(exception, "[{_function_}]", nameof(SelectFile));
                return false;
            }
            return true;
        }
    }
}
