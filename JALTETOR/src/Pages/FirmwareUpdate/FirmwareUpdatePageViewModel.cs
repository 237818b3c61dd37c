/*
 * Drives a firmware update page: the user picks an update file, its name, size and version are
 * shown, and the file is then sent to the connected device through the device service.
 * SelectFileCommand fills the selection labels and sets FileSelected, which is the only condition
 * StartUpdateCommand checks before it can run. While the firmware is being sent, a background loop
 * polls the device for update state text and keeps the app locked; it is started just before the
 * send and cancelled right after it. Device changes from the device manager service reach the page
 * through a handler that is added in OnAppearing and removed in OnDisappearing, so those two calls
 * must stay paired.
 */
namespace JALTETOR.Pages.FirmwareUpdate
{
    using System;
    using System.ComponentModel;
    using System.Threading;
    using System.Threading.Tasks;
    using JALTETOR.Helper;
    using JALTETOR.Model.Models.Device;
    using JALTETOR.Model.Services;
    using JALTETOR.Pages.Base;
    using JALTETOR.Utils.AppState;
    using JALTETOR.Utils.Xamarin.Files.Picking;
    using Microsoft.Extensions.Logging;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Unit = JALTETOR.Utils.UnitNS.Unit;

    public class FirmwareUpdatePageViewModel : BasePageViewModel
    {
        /// <summary>
        /// Starts at "-" like the other label fields, so the view shows a dash until a value is
        /// set.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _currentVersionSince = "-";

        public string CurrentVersionSince
        {
            get => this._currentVersionSince;
            set
            {
                // Ordinal comparison means only an exact character match suppresses the
                // notification; values that differ only in case still raise it.
                if (string.Equals(this._currentVersionSince, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._currentVersionSince = value;
                this.OnPropertyChanged(nameof(this.CurrentVersionSince));
            }
        }

        /// <summary>
        /// Read from the device service on every get, so it has no change notification of its own;
        /// OnAppPropertyChanged raises it when the device manager reports a new current device.
        /// </summary>
        public DeviceModel Device => this._deviceService.DeviceModel;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool _fileSelected = false;

        public bool FileSelected
        {
            get => this._fileSelected;
            set
            {
                if (this._fileSelected == value)
                {
                    return;
                }

                // The field is stored before any notification so that
                // StartUpdateCommandCanExecute, queried again through OnFileSelectedChanged,
                // already sees the new value.
                this._fileSelected = value;
                this.OnPropertyChanged(nameof(this.StartUpdateCommand));
                this.OnFileSelectedChanged();
                this.OnPropertyChanged(nameof(this.FileSelected));
            }
        }

        private bool _isReading = false;

        /// <summary>
        /// StartUpdateCommandExecute returns early while this is true, so a second update cannot
        /// start while the polling loop is running.
        /// </summary>
        public bool IsReading
        {
            get => this._isReading;
            set
            {
                if (this._isReading == value)
                {
                    return;
                }

                this._isReading = value;
                this.OnPropertyChanged(nameof(this.IsReading));
                this.RaisePropertyChanged(() => this.IsReading);
            }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _selectedFileName = "-";

        public string SelectedFileName
        {
            get => this._selectedFileName;
            set
            {
                if (string.Equals(this._selectedFileName, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._selectedFileName = value;
                this.OnPropertyChanged(nameof(this.SelectedFileName));
            }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _selectedFileSize = "-";

        public string SelectedFileSize
        {
            get => this._selectedFileSize;
            set
            {
                if (string.Equals(this._selectedFileSize, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._selectedFileSize = value;
                this.OnPropertyChanged(nameof(this.SelectedFileSize));
            }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _selectedFileVersion = "-";

        public string SelectedFileVersion
        {
            get => this._selectedFileVersion;
            set
            {
                if (string.Equals(this._selectedFileVersion, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._selectedFileVersion = value;
                this.OnPropertyChanged(nameof(this.SelectedFileVersion));
            }
        }

        /// <summary>
        /// Enabled through _canSelectAFile, which StartUpdateCommandExecute clears while a send is
        /// in progress.
        /// </summary>
        public Utils.Commanding.IAsyncCommand SelectFileCommand { get; }

        /// <summary>
        /// Enabled only while FileSelected is true.
        /// </summary>
        public Utils.Commanding.IAsyncCommand StartUpdateCommand { get; }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool _updateStarted = false;

        public bool UpdateStarted
        {
            get => this._updateStarted;
            set
            {
                if (this._updateStarted == value)
                {
                    return;
                }

                this._updateStarted = value;
                this.OnPropertyChanged(nameof(this.UpdateStarted));
            }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _updateState;

        /// <summary>
        /// Holds the latest state text from the polling loop or, after a failed send, the error
        /// text; it starts as null, unlike the other labels.
        /// </summary>
        public string UpdateState
        {
            get => this._updateState;
            set
            {
                if (string.Equals(this._updateState, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._updateState = value;
                this.OnPropertyChanged(nameof(this.UpdateState));
            }
        }

        private readonly IAppService _appService;
        private readonly IDeviceManagerService _deviceManagerService;
        private readonly IDeviceService _deviceService;
        private readonly IFilePicking _filePicking;
        private readonly IAppState _appState;
        /// <summary>
        /// Holds the source for the running polling loop; StopReading cancels it and sets the field
        /// to null.
        /// </summary>
        private CancellationTokenSource _updateStateCancellationTokenSource;
        /// <summary>
        /// Assigned on every pick, including null when no file comes back.
        /// </summary>
        private Utils.Files.Picking.FilePickingResult _filePickingResult;
        /// <summary>
        /// Backs SelectFileCommandCanExecute; every change to it is followed by
        /// SelectFileCommand.RaiseCanExecuteChanged so the view queries the command again.
        /// </summary>
        private bool _canSelectAFile = true;

        public override void OnAppearing()
        {
            base.OnAppearing();

            this._logger?.LogDebug("[{_function_}] - Enter", nameof(this.OnAppearing));

            // Removed again in OnDisappearing, so each appearance adds exactly one handler as long
            // as the two calls stay paired.
            this._deviceManagerService.PropertyChanged += this.OnAppPropertyChanged;

            // Setting false keeps StartUpdateCommand disabled until a file is picked on this
            // appearance.
            this.FileSelected = false;

            this.SelectedFileName = "-";
            this.SelectedFileSize = "-";
            this.SelectedFileVersion = "-";
            this.CurrentVersionSince = "-";

            this.UpdateStarted = false;

            // Re-enables file selection in case an earlier visit left it blocked during a send.
            this._canSelectAFile = true;
            this.SelectFileCommand.RaiseCanExecuteChanged();

            this._logger?.LogDebug("[{_function_}] - Exit", nameof(this.OnAppearing));
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();

            this._deviceManagerService.PropertyChanged -= this.OnAppPropertyChanged;
        }

        /// <summary>
        /// Called from the FileSelected setter so the view asks StartUpdateCommandCanExecute again.
        /// </summary>
        public void OnFileSelectedChanged()
        {
            this.StartUpdateCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Sizes below 1048576 bytes are shown in whole kilobytes, larger ones in megabytes with up
        /// to two decimals. For 1500 bytes, 1500 / 1024 = 1.46, rounded to 0 decimals, gives "1
        /// KB"; for 1572864 bytes, 1572864 / 1048576 = 1.5 gives "1.5 MB". Math.Round on a decimal
        /// rounds halves to even, so 2560 bytes (2.5) becomes "2 KB". Any exception leaves the
        /// result as an empty string.
        /// </summary>
        private string FormatFileSize(long fileSize)
        {
            var isKiloBytes = fileSize < 1048576f;
            string unit = isKiloBytes ? "KB" : "MB";
            float divisor = isKiloBytes ? 1024 : 1048576f;
            int decimals = isKiloBytes ? 0 : 2;

            string result = string.Empty;
            try
            {
                // The long is divided by a float, so the quotient is a float before it is
                // converted to decimal for rounding.
                result = $"{Math.Round(Convert.ToDecimal(fileSize / divisor), decimals)} {unit}";
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// A CurrentDevice change raises Device, and a FirmwareVersion change raises
        /// Device.FirmwareVersion; any other property name is ignored. The comparison uses the bare
        /// names that nameof produces.
        /// </summary>
        private void OnAppPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            this._logger?.LogDebug("[{_function_}] - Enter", nameof(this.OnAppPropertyChanged));

            if (args.PropertyName == nameof(this._deviceManagerService.CurrentDevice))
            {
                this.RaisePropertyChanged(() => this.Device);
            }
            else if (args.PropertyName == nameof(DeviceModel.FirmwareVersion))
            {
                this.RaisePropertyChanged(() => this.Device.FirmwareVersion);
            }

            this._logger?.LogDebug("[{_function_}] - Exit", nameof(this.OnAppPropertyChanged));
        }

        private async Task<Unit> SelectFileCommandExecute()
        {
            this._logger?.LogDebug("[{_function_}] - Enter", nameof(this.SelectFileCommandExecute));

            try
            {
                // Only the two sensor types get a name; any other type, or no device, leaves it
                // empty and the pattern becomes "*.sr3d__update".
                string deviceType = string.Empty;
                if (this.Device != null)
                {
                    switch (this.Device.Type)
                    {
                        case DeviceModel.Sensortype.SR3D_STEREO:
                            deviceType = "stereo";
                            break;
                        case DeviceModel.Sensortype.SR3D_TOF:
                            deviceType = "tof";
                            break;
                    }
                }

                string fileTypeName = "Northwind Firmware Update";
                // A single filter entry in "label|pattern" form, for example with the pattern
                // "*.sr3d_tof_update" for SR3D_TOF.
                string[] fileTypes = { $"{fileTypeName}|*.sr3d_{deviceType}_update" };

                // Reads the folder stored after the last successful pick; the fallback yields null
                // when nothing has been stored under the key yet.
                string initialPath = await this._appState.GetOrFetchObject(
                    "PribeRoAppState_LastPathForUpdateFirmware_Key",
                    () => Task.FromResult(default(string)));

                // The same filter list is passed for every platform key, so the pick is filtered
                // the same way on each.
                this._filePickingResult = await this._filePicking
                    .Pick(
                        fileTypeName,
                        initialPath,
                        new System.Collections.Generic.Dictionary<DevicePlatform, System.Collections.Generic.IEnumerable<string>>
                        {
                            { DevicePlatform.Android, fileTypes },
                            { DevicePlatform.iOS, fileTypes },
                            { DevicePlatform.UWP, fileTypes },
                            { DevicePlatform.Unknown, fileTypes }
                        });
                // A null result returns before any label or FileSelected changes, so the earlier
                // selection stays on screen.
                if (this._filePickingResult == null)
                {
                    return Unit.Default;
                }

                // Stored under the same key that was read above, so the next pick opens in this
                // folder.
                await this._appState.PutObject(
                    "PribeRoAppState_LastPathForUpdateFirmware_Key",
                    this._filePickingResult.DirPath);

                // The full path from the pick result is kept here, and StartUpdateCommandExecute
                // later sends exactly this value.
                this.SelectedFileName = this._filePickingResult.Path;
                this.SelectedFileSize = this.FormatFileSize(this._filePickingResult.LengthInBytes);

                // The version is only shown when the first tuple item reports success; otherwise
                // the label shows "-" as before any pick.
                var version = this._deviceService.GetFirmwareVersion(this.SelectedFileName);
                if (version.Item1)
                {
                    // For example, items 2 and 7 are shown as "2.7".
                    this.SelectedFileVersion = $"{version.Item2}.{version.Item3}";
                }
                else
                {
                    this.SelectedFileVersion = "-";
                }

                // Set last, so if an earlier step throws, FileSelected keeps its previous value.
                this.FileSelected = true;
            }
            catch (Exception exc)
            {
                // Errors are logged and not rethrown, so the command returns Unit.Default either
                // way.
                this._logger?.LogError(exc, "[{_function_}]", nameof(this.SelectFileCommandExecute));
            }

            this._logger?.LogDebug("[{_function_}] - Exit", nameof(this.SelectFileCommandExecute));

            return Unit.Default;
        }

        private bool SelectFileCommandCanExecute() => this._canSelectAFile;

        /// <summary>
        /// Starts the polling loop on a pool thread without awaiting it, so StartReading returns at
        /// once and StartUpdateCommandExecute can begin the send.
        /// </summary>
        private void StartReading()
        {
            // A new source is created for each update; StopReading cancels it and drops the
            // reference, and the finally block below disposes the source this loop was started
            // with.
            var cancellationTokenSource = this._updateStateCancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = cancellationTokenSource.Token;

            Task.Run(async () =>
            {

                // The app is fetched once, so the finally block unlocks the same instance it
                // locked.
                var app = this._appService.GetApp();

                try
                {
                    this.IsReading = true;
                    app.IsLocked = true;

                    // Polls with no delay between calls; the token is checked here and is also
                    // passed to each call.
                    while (!cancellationToken.IsCancellationRequested)
                    {
                        var result = await this._deviceService.GetFirmwareUpdateState(cancellationToken);
                        var success = result.Item1;
                        var message = result.Item2;
                        var error = result.Item3;

                        // On success the message is shown, otherwise the error text.
                        this.UpdateState = success ? message : error;
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Runs on every exit path, so the app is unlocked and IsReading cleared even
                    // when a poll throws or is cancelled.
                    this.IsReading = false;
                    app.IsLocked = false;

                    // The field may already be null or hold a newer update's source here, so the
                    // source this loop was started with is disposed.
                    cancellationTokenSource.Dispose();
                }
            });
        }

        /// <summary>
        /// Only FileSelected is checked; the empty-name case is handled inside the execute method.
        /// </summary>
        private bool StartUpdateCommandCanExecute() => this.FileSelected;

        private async Task<Unit> StartUpdateCommandExecute()
        {
            this._logger?.LogDebug("[{_function_}] - Enter", nameof(this.StartUpdateCommandExecute));

            // Returns early while the polling loop from an earlier start is still running.
            if (this.IsReading)
            {
                return Unit.Default;
            }

            // File selection is blocked before the send starts so the chosen path cannot change
            // while it is in use; it is re-enabled once the send has returned, on failure too.
            this.UpdateStarted = true;
            this._canSelectAFile = false;
            this.SelectFileCommand.RaiseCanExecuteChanged();

            if (this.SelectedFileName == string.Empty)
            {
                await Application.Current.MainPage.DisplayAlert(
                    TranslateManager.Instance["Dialog_FirmwareUpdateError_Title"],
                    TranslateManager.Instance["Message_NoFileSelected"],
                    TranslateManager.Instance["Dialog_Ok"]);

                return Unit.Default;
            }

            // Polling starts before the send so state text appears while the firmware is
            // transferring, and StopReading follows as soon as SendFirmware returns, whatever its
            // result.
            this.StartReading();

            var result = await this._deviceService.SendFirmware(this.SelectedFileName);
            var success = result.Item1;
            var error = result.Item2;

            this.StopReading();

            // On failure the error is shown in a dialog and also kept in UpdateState.
            if (!success)
            {
                await Application.Current.MainPage.DisplayAlert(
                    TranslateManager.Instance["Dialog_FirmwareUpdateError_Title"],
                    error,
                    TranslateManager.Instance["Dialog_Ok"]);
                this.UpdateState = error;

                this._canSelectAFile = true;
                this.SelectFileCommand.RaiseCanExecuteChanged();

                // The device is closed here only when the service reports it disconnected after
                // the failed send.
                if (!this._deviceService.IsConnected)
                {
                    await this._deviceService.CloseDevice(true);
                }

                return Unit.Default;
            }

            // Reads the version from the device again after a successful send.
            await this._deviceService.RefreshFirmwareVersion();

            this._logger?.LogDebug("[{_function_}] - Exit", nameof(this.StartUpdateCommandExecute));

            this._canSelectAFile = true;
            this.SelectFileCommand.RaiseCanExecuteChanged();

            // Closes the device when no model is loaded or the model still reports a pending
            // software or firmware update; otherwise it stays open.
            if (this._deviceService.DeviceModel == null || this._deviceService.DeviceModel.NeedsSoftwareUpdate || this._deviceService.DeviceModel.NeedsFirmwareUpdate)
            {
                await this._deviceService.CloseDevice(true);
            }

            return Unit.Default;
        }

        /// <summary>
        /// The loop's finally block disposes the source, so this method only cancels it and drops
        /// the reference. When no loop has been started the field is null and the call does
        /// nothing.
        /// </summary>
        private void StopReading()
        {
            this._updateStateCancellationTokenSource?.Cancel();
            this._updateStateCancellationTokenSource = null;
        }

        /// <summary>
        /// Both commands are built here around the private execute and can-execute methods, so they
        /// exist before OnAppearing calls RaiseCanExecuteChanged on them.
        /// </summary>
        public FirmwareUpdatePageViewModel(
            IAppService appService,
            IDeviceManagerService deviceManagerService,
            IDeviceService deviceService,
            IFilePicking filePicking,
            BasePageVMDependencies basePageVmDependencies,
            IAppState appState,
            ILogger<FirmwareUpdatePageViewModel> logger = null) : base(basePageVmDependencies, true, logger)
        {
            this._appService = appService;
            this._deviceManagerService = deviceManagerService;
            this._deviceService = deviceService;
            this._filePicking = filePicking;
            this._appState = appState;

            this.SelectFileCommand = new Utils.Commanding.AsyncCommand(
                this.SelectFileCommandExecute,
                this.SelectFileCommandCanExecute);

            this.StartUpdateCommand = new Utils.Commanding.AsyncCommand(
                this.StartUpdateCommandExecute,
                this.StartUpdateCommandCanExecute);
        }
    }
}
