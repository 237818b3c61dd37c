/*
 * Mirrors the state held in the shared viewer control model as one boolean per toggle button on
 * the image viewer's control bar, and sends the bar's commands back into that model. Each command
 * writes one model property. The view model reads the new value back only through the model's
 * PropertyChanged event, which the handler maps onto the matching group of flags. OnAppearing
 * loads every flag from the model and then subscribes. OnDisappearing unsubscribes, so the two
 * must be called in pairs. Until OnAppearing runs, the flags keep their field defaults.
 */
using System.Threading.Tasks;
using JALTETOR.Model.Models.Device;
using JALTETOR.Model.Models.Parameter;
using JALTETOR.Model.Services;
using JALTETOR.Utils.Commanding;
using JALTETOR.Utils.UnitNS;
using JALTETOR.ViewModels;
using Microsoft.Extensions.Logging;

namespace JALTETOR.Controls.ImageViewer.Controls.ControlBar
{
    /// <summary>
    /// Exposes the toggle flags and the commands that a control bar view binds to, with the shared
    /// viewer control model as the single source of each value.
    /// </summary>
    public class ControlBarViewModel : BaseViewModel
    {

        /// <summary>
        /// May be null; every log call goes through ?., so a missing logger only drops the debug
        /// messages.
        /// </summary>
        private readonly ILogger<ControlBarViewModel> _logger;

        /// <summary>
        /// Read only by Device; no command or flag here depends on it.
        /// </summary>
        private readonly IDeviceManagerService _deviceManagerService;
        /// <summary>
        /// Holds the ViewerControlModel that every command writes to and every flag is computed
        /// from; this instance keeps no copy of the model's values apart from the flags.
        /// </summary>
        private readonly IViewerControlService _viewerControlService;

        /// <summary>
        /// The defaults below show 2D camera mode, Amplitude, Color, Move position and Points until
        /// InitProperties replaces them.
        /// </summary>
        private bool _dataIsActive = false;
        /// <summary>
        /// True only while CurrentDimension is e3D. It pairs with CameraIsActive, so if the
        /// dimension is any value other than e2D or e3D, both flags read false.
        /// </summary>
        public bool DataIsActive
        {
            get { return _dataIsActive; }
            set
            {
                // Every flag setter here uses the same equality check, so PropertyChanged fires
                // only on a real change and InitProperties or the handler can reassign a whole
                // group without re-notifying the flags that kept their value.
                if (_dataIsActive == value)
                {
                    return;
                }
                _dataIsActive = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True only while CurrentDimension is e2D; its default of true matches the 2D start state
        /// while DataIsActive starts false.
        /// </summary>
        private bool _cameraIsActive = true;
        public bool CameraIsActive
        {
            get { return _cameraIsActive; }
            set
            {
                if (_cameraIsActive == value)
                {
                    return;
                }
                _cameraIsActive = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The stereo image flags and the ToF image flags together compare Current2DImageFormat
        /// against one value each, so a single format normally lights exactly one of them.
        /// </summary>
        private bool _cameraImageStereoDisparityIsActive = true;
        public bool CameraImageStereoDisparityIsActive
        {
            get { return _cameraImageStereoDisparityIsActive; }
            set
            {
                if (_cameraImageStereoDisparityIsActive == value)
                {
                    return;
                }
                _cameraImageStereoDisparityIsActive = value;
                OnPropertyChanged();
            }
        }

        private bool _cameraImageStereoLeftIsActive = false;
        public bool CameraImageStereoLeftIsActive
        {
            get { return _cameraImageStereoLeftIsActive; }
            set
            {
                if (_cameraImageStereoLeftIsActive == value)
                {
                    return;
                }
                _cameraImageStereoLeftIsActive = value;
                OnPropertyChanged();
            }
        }

        private bool _cameraImageStereoRightIsActive = false;
        public bool CameraImageStereoRightIsActive
        {
            get { return _cameraImageStereoRightIsActive; }
            set
            {
                if (_cameraImageStereoRightIsActive == value)
                {
                    return;
                }
                _cameraImageStereoRightIsActive = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set from the same Split comparison as CameraImageToFSplitIsActive, so a Split format
        /// turns both split flags true at once and all other image flags false.
        /// </summary>
        private bool _cameraImageStereoSplitIsActive = false;
        public bool CameraImageStereoSplitIsActive
        {
            get { return _cameraImageStereoSplitIsActive; }
            set
            {
                if (_cameraImageStereoSplitIsActive == value)
                {
                    return;
                }
                _cameraImageStereoSplitIsActive = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Default true, so Amplitude is the lit image button before the model is read.
        /// </summary>
        private bool _cameraImageToFAmplitudeIsActive = true;
        public bool CameraImageToFAmplitudeIsActive
        {
            get { return _cameraImageToFAmplitudeIsActive; }
            set
            {
                if (_cameraImageToFAmplitudeIsActive == value)
                {
                    return;
                }
                _cameraImageToFAmplitudeIsActive = value;
                OnPropertyChanged();
            }
        }

        private bool _cameraImageToFConfidenceIsActive = false;
        public bool CameraImageToFConfidenceIsActive
        {
            get { return _cameraImageToFConfidenceIsActive; }
            set
            {
                if (_cameraImageToFConfidenceIsActive == value)
                {
                    return;
                }
                _cameraImageToFConfidenceIsActive = value;
                OnPropertyChanged();
            }
        }

        private bool _cameraImageToFDistanceIsActive = false;
        public bool CameraImageToFDistanceIsActive
        {
            get { return _cameraImageToFDistanceIsActive; }
            set
            {
                if (_cameraImageToFDistanceIsActive == value)
                {
                    return;
                }
                _cameraImageToFDistanceIsActive = value;
                OnPropertyChanged();
            }
        }

        private bool _cameraImageToFSplitIsActive = false;
        public bool CameraImageToFSplitIsActive
        {
            get { return _cameraImageToFSplitIsActive; }
            set
            {
                if (_cameraImageToFSplitIsActive == value)
                {
                    return;
                }
                _cameraImageToFSplitIsActive = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The pair compares Current2DColorFormat with Color and Gray; a format that is neither
        /// leaves both false.
        /// </summary>
        private bool _cameraColorColorIsActive = true;
        public bool CameraColorColorIsActive
        {
            get { return _cameraColorColorIsActive; }
            set
            {
                if (_cameraColorColorIsActive == value)
                {
                    return;
                }
                _cameraColorColorIsActive = value;
                OnPropertyChanged();
            }
        }

        private bool _cameraColorGrayIsActive = false;
        public bool CameraColorGrayIsActive
        {
            get { return _cameraColorGrayIsActive; }
            set
            {
                if (_cameraColorGrayIsActive == value)
                {
                    return;
                }
                _cameraColorGrayIsActive = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Each command wraps a private method that returns an already completed Task, so execution
        /// finishes at once and any flag change arrives afterwards through the model's event.
        /// </summary>
        public IAsyncCommand<ColorFormatId> ChangeCameraColorCommand { get; }

        public IAsyncCommand<e2DViewerImageTypes> ChangeCameraImageCommand { get; }

        public IAsyncCommand<ColorFormatId> ChangeDataColorCommand { get; }

        public IAsyncCommand<e3DCameraPosition> ChangeDataPositionCommand { get; }

        /// <summary>
        /// Takes an untyped parameter, unlike the other commands, which take an enum.
        /// </summary>
        public IAsyncCommand<object> ChangeDataTypeCommand { get; }

        public IAsyncCommand<DimensionId> ChangeDimensionCommand { get; }

        /// <summary>
        /// Mirrors Current3DColorFormat the way the camera pair mirrors Current2DColorFormat; a
        /// format that is neither Color nor Gray leaves both false.
        /// </summary>
        private bool _dataColorColorIsActive = true;
        public bool DataColorColorIsActive
        {
            get { return _dataColorColorIsActive; }
            set
            {
                if (_dataColorColorIsActive == value)
                {
                    return;
                }
                _dataColorColorIsActive = value;
                OnPropertyChanged();
            }
        }

        private bool _dataColorGrayIsActive = false;
        public bool DataColorGrayIsActive
        {
            get { return _dataColorGrayIsActive; }
            set
            {
                if (_dataColorGrayIsActive == value)
                {
                    return;
                }
                _dataColorGrayIsActive = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The seven position flags each compare Current3DCameraPosition against one
        /// e3DCameraPosition value, so at most one of them is true at a time.
        /// </summary>
        private bool _dataPositionFrontIsActive = false;
        public bool DataPositionFrontIsActive
        {
            get { return _dataPositionFrontIsActive; }
            set
            {
                if (_dataPositionFrontIsActive == value)
                {
                    return;
                }
                _dataPositionFrontIsActive = value;
                OnPropertyChanged();
            }
        }

        private bool _dataPositionMoveIsActive = true;
        public bool DataPositionMoveIsActive
        {
            get { return _dataPositionMoveIsActive; }
            set
            {
                if (_dataPositionMoveIsActive == value)
                {
                    return;
                }
                _dataPositionMoveIsActive = value;
                OnPropertyChanged();
            }
        }

        private bool _dataPositionLeftIsActive = false;
        public bool DataPositionLeftIsActive
        {
            get { return _dataPositionLeftIsActive; }
            set
            {
                if (_dataPositionLeftIsActive == value)
                {
                    return;
                }
                _dataPositionLeftIsActive = value;
                OnPropertyChanged();
            }
        }

        private bool _dataPositionRightIsActive = false;
        public bool DataPositionRightIsActive
        {
            get { return _dataPositionRightIsActive; }
            set
            {
                if (_dataPositionRightIsActive == value)
                {
                    return;
                }
                _dataPositionRightIsActive = value;
                OnPropertyChanged();
            }
        }

        private bool _dataPositionSplitIsActive = false;
        public bool DataPositionSplitIsActive
        {
            get { return _dataPositionSplitIsActive; }
            set
            {
                if (_dataPositionSplitIsActive == value)
                {
                    return;
                }
                _dataPositionSplitIsActive = value;
                OnPropertyChanged();
            }
        }

        private bool _dataPositionTopIsActive = false;
        public bool DataPositionTopIsActive
        {
            get { return _dataPositionTopIsActive; }
            set
            {
                if (_dataPositionTopIsActive == value)
                {
                    return;
                }
                _dataPositionTopIsActive = value;
                OnPropertyChanged();
            }
        }

        private bool _dataPositionBottomIsActive = false;
        public bool DataPositionBottomIsActive
        {
            get { return _dataPositionBottomIsActive; }
            set
            {
                if (_dataPositionBottomIsActive == value)
                {
                    return;
                }
                _dataPositionBottomIsActive = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Changed only through these setters. Neither InitProperties nor the event handler writes
        /// the three data type flags, so they keep their defaults unless something outside sets
        /// them.
        /// </summary>
        private bool _dataTypeLinesIsActive = false;
        public bool DataTypeLinesIsActive
        {
            get { return _dataTypeLinesIsActive; }
            set
            {
                if (_dataTypeLinesIsActive == value)
                {
                    return;
                }
                _dataTypeLinesIsActive = value;
                OnPropertyChanged();
            }
        }

        private bool _dataTypePointsIsActive = true;
        public bool DataTypePointsIsActive
        {
            get { return _dataTypePointsIsActive; }
            set
            {
                if (_dataTypePointsIsActive == value)
                {
                    return;
                }
                _dataTypePointsIsActive = value;
                OnPropertyChanged();
            }
        }

        private bool _dataTypeSurfaceIsActive = false;
        public bool DataTypeSurfaceIsActive
        {
            get { return _dataTypeSurfaceIsActive; }
            set
            {
                if (_dataTypeSurfaceIsActive == value)
                {
                    return;
                }
                _dataTypeSurfaceIsActive = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Derived from two model values: true only when the dimension is e2D and the image format
        /// is Left or Right. For example, 2D with Left gives true, and switching to 3D or to
        /// Disparity gives false.
        /// </summary>
        private bool _isNotColorable = false;
        public bool IsNotColorable
        {
            get { return _isNotColorable; }
            set
            {
                if (_isNotColorable == value)
                {
                    return;
                }
                _isNotColorable = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set only through its setter; when true, ChangeDataColorCommandExecute drops requests for
        /// Gray.
        /// </summary>
        private bool _isDataColorGrayDisabled = false;
        public bool IsDataColorGrayDisabled
        {
            get { return _isDataColorGrayDisabled; }
            set
            {
                if (_isDataColorGrayDisabled == value)
                {
                    return;
                }
                _isDataColorGrayDisabled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Copied from the model's DisableDataControl. When true, ChangeDimensionCommandExecute
        /// refuses a switch to e3D.
        /// </summary>
        private bool _disableDataControl = false;
        public bool DisableDataControl
        {
            get { return _disableDataControl; }
            set
            {
                if (_disableDataControl == value)
                {
                    return;
                }
                _disableDataControl = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Not copied from the model; only this setter changes it. When true, requests to switch to
        /// e2D are refused.
        /// </summary>
        private bool _disableCameraControl = false;
        public bool DisableCameraControl
        {
            get { return _disableCameraControl; }
            set
            {
                if (_disableCameraControl == value)
                {
                    return;
                }
                _disableCameraControl = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Reads CurrentDevice on every access and raises no change notification, so a binding sees
        /// a new device only if it re-reads the property.
        /// </summary>
        public DeviceModel Device => _deviceManagerService.CurrentDevice;
        /// <summary>
        /// Builds the commands and stores the services. It does not subscribe to the model, so the
        /// flags stay at their defaults until OnAppearing runs.
        /// </summary>
        public ControlBarViewModel(IDeviceManagerService deviceManagerService, ILogger<ControlBarViewModel> logger, IViewerControlService viewerControlService)
        {
            _deviceManagerService = deviceManagerService;
            _logger = logger;
            _viewerControlService = viewerControlService;
            ChangeCameraColorCommand = new AsyncCommand<ColorFormatId>(ChangeCameraColorCommandExecute);
            ChangeCameraImageCommand = new AsyncCommand<e2DViewerImageTypes>(ChangeCameraImageCommandExecute);
            ChangeDataColorCommand = new AsyncCommand<ColorFormatId>(ChangeDataColorCommandExecute);
            ChangeDataPositionCommand = new AsyncCommand<e3DCameraPosition>(ChangeDataPositionCommandExecute);
            ChangeDataTypeCommand = new AsyncCommand<object>(ChangeDataTypeCommandExecute);
            ChangeDimensionCommand = new AsyncCommand<DimensionId>(ChangeDimensionCommandExecute);

        }


        /// <summary>
        /// Brings the flags in line with the model and starts listening for model changes; call
        /// OnDisappearing before calling this again.
        /// </summary>
        public void OnAppearing()
        {
            _logger?.LogDebug("[{_function_}] - Enter", nameof(OnAppearing));

            // Runs before the subscription, so that a full snapshot is in place before the event
            // handler applies individual updates.
            InitProperties();

            // Each call adds one more handler, so calling this twice without OnDisappearing in
            // between makes every model change run the handler twice.
            _viewerControlService.ViewerControlModel.PropertyChanged += _viewerControlModel_PropertyChanged;


            _logger?.LogDebug("[{_function_}] - Exit", nameof(OnAppearing));
        }

        /// <summary>
        /// Removes the handler added in OnAppearing. While it stays attached, the model's event
        /// keeps a reference to this instance.
        /// </summary>
        public void OnDisappearing()
        {
            _viewerControlService.ViewerControlModel.PropertyChanged -= _viewerControlModel_PropertyChanged;
        }

        /// <summary>
        /// Writes the requested dimension to the model unless the matching control is disabled. A
        /// refused request returns early, skipping the exit log and leaving the model unchanged.
        /// </summary>
        private Task<Unit> ChangeDimensionCommandExecute(DimensionId dimension)
        {
            _logger?.LogDebug("[{_function_}] - Enter", nameof(ChangeDimensionCommandExecute));
            // For example, with DisableDataControl true, a request for e3D is ignored while a
            // request for e2D still goes through, unless DisableCameraControl is also true.
            if (DisableDataControl && dimension == DimensionId.e3D)
            {
                return Task.FromResult(Unit.Default);
            }
            if (DisableCameraControl && dimension == DimensionId.e2D)
            {
                return Task.FromResult(Unit.Default);
            }
            // DataIsActive, CameraIsActive and IsNotColorable change only when the model raises
            // PropertyChanged for CurrentDimension and the handler is subscribed.
            _viewerControlService.ViewerControlModel.CurrentDimension = dimension;
            _logger?.LogDebug("[{_function_}] - Exit", nameof(ChangeDimensionCommandExecute));
            return Task.FromResult(Unit.Default);
        }

        /// <summary>
        /// Has no guard; any image format is passed straight to the model.
        /// </summary>
        private Task<Unit> ChangeCameraImageCommandExecute(e2DViewerImageTypes type)
        {
            _logger?.LogDebug("[{_function_}] - Enter", nameof(ChangeCameraImageCommandExecute));
            _viewerControlService.ViewerControlModel.Current2DImageFormat = type;
            _logger?.LogDebug("[{_function_}] - Exit", nameof(ChangeCameraImageCommandExecute));
            return Task.FromResult(Unit.Default);
        }

        /// <summary>
        /// Sets the 2D color format. A request for Color is dropped while IsNotColorable is true;
        /// Gray always passes.
        /// </summary>
        private Task<Unit> ChangeCameraColorCommandExecute(ColorFormatId target)
        {
            _logger?.LogDebug("[{_function_}] - Enter", nameof(ChangeCameraColorCommandExecute));
            // For example, in 2D with the Left image shown, pressing Color does nothing and the
            // Color and Gray flags keep their current values.
            if (IsNotColorable && target == ColorFormatId.Color)
            {
                return Task.FromResult(Unit.Default);
            }
            _viewerControlService.ViewerControlModel.Current2DColorFormat = target;

            _logger?.LogDebug("[{_function_}] - Exit", nameof(ChangeCameraColorCommandExecute));
            return Task.FromResult(Unit.Default);
        }

        /// <summary>
        /// Logs entry and exit only; the target is not read, and no flag or model property changes.
        /// </summary>
        private Task<Unit> ChangeDataTypeCommandExecute(object target)
        {
            _logger?.LogDebug("[{_function_}] - Enter", nameof(ChangeDataTypeCommandExecute));

            _logger?.LogDebug("[{_function_}] - Exit", nameof(ChangeDataTypeCommandExecute));
            return Task.FromResult(Unit.Default);
        }

        /// <summary>
        /// Sets the 3D color format after two guards, each of which returns early and skips the
        /// exit log.
        /// </summary>
        private Task<Unit> ChangeDataColorCommandExecute(ColorFormatId target)
        {
            _logger?.LogDebug("[{_function_}] - Enter", nameof(ChangeDataColorCommandExecute));
            // IsNotColorable can only be true while CurrentDimension is e2D, so this guard blocks
            // Color for the 3D view only while the bar is in 2D mode.
            if (IsNotColorable && target == ColorFormatId.Color)
            {
                return Task.FromResult(Unit.Default);
            }
            // Only Gray is checked here, so Color still passes when IsDataColorGrayDisabled is
            // true, unless the check above blocked it.
            if (IsDataColorGrayDisabled && target == ColorFormatId.Gray)
            {
                return Task.FromResult(Unit.Default);
            }
            _viewerControlService.ViewerControlModel.Current3DColorFormat = target;

            _logger?.LogDebug("[{_function_}] - Exit", nameof(ChangeDataColorCommandExecute));
            return Task.FromResult(Unit.Default);
        }

        /// <summary>
        /// Has no guard; any position value, Split included, goes straight to the model.
        /// </summary>
        private Task<Unit> ChangeDataPositionCommandExecute(e3DCameraPosition target)
        {
            _logger?.LogDebug("[{_function_}] - Enter", nameof(ChangeDataPositionCommandExecute));
            _viewerControlService.ViewerControlModel.Current3DCameraPosition = target;
            _logger?.LogDebug("[{_function_}] - Exit", nameof(ChangeDataPositionCommandExecute));
            return Task.FromResult(Unit.Default);
        }

        
        /// <summary>
        /// Maps one changed model property to the flags that depend on it; names that match no case
        /// are ignored.
        /// </summary>
        private void _viewerControlModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // nameof yields only the last identifier, such as "CurrentDimension", which is what
            // the model passes as PropertyName.
            switch (e.PropertyName)
            {
                case nameof(_viewerControlService.ViewerControlModel.CurrentDimension):
                    DataIsActive = _viewerControlService.ViewerControlModel.CurrentDimension == DimensionId.e3D;
                    CameraIsActive = _viewerControlService.ViewerControlModel.CurrentDimension == DimensionId.e2D;
                    // Recomputed here and in the image format case, because IsNotColorable depends
                    // on both the dimension and the 2D image format, and a change to either can
                    // flip it.
                    IsNotColorable = _viewerControlService.ViewerControlModel.CurrentDimension == DimensionId.e2D && (_viewerControlService.ViewerControlModel.Current2DImageFormat == e2DViewerImageTypes.Left || _viewerControlService.ViewerControlModel.Current2DImageFormat == e2DViewerImageTypes.Right);
                    break;
                case nameof(_viewerControlService.ViewerControlModel.Current2DImageFormat):
                    // The whole image group is reassigned, so the previously lit flag turns false
                    // and the new one turns true. The setter check means only those two raise
                    // notifications.
                    CameraImageStereoDisparityIsActive = _viewerControlService.ViewerControlModel.Current2DImageFormat == e2DViewerImageTypes.Disparity;
                    CameraImageStereoLeftIsActive = _viewerControlService.ViewerControlModel.Current2DImageFormat == e2DViewerImageTypes.Left;
                    CameraImageStereoRightIsActive = _viewerControlService.ViewerControlModel.Current2DImageFormat == e2DViewerImageTypes.Right;
                    CameraImageStereoSplitIsActive = _viewerControlService.ViewerControlModel.Current2DImageFormat == e2DViewerImageTypes.Split;
                    CameraImageToFAmplitudeIsActive = _viewerControlService.ViewerControlModel.Current2DImageFormat == e2DViewerImageTypes.Amplitude;
                    CameraImageToFConfidenceIsActive = _viewerControlService.ViewerControlModel.Current2DImageFormat == e2DViewerImageTypes.Confidence;
                    CameraImageToFDistanceIsActive = _viewerControlService.ViewerControlModel.Current2DImageFormat == e2DViewerImageTypes.Distance;
                    // Compares against the same Split value as the stereo split flag, so both
                    // split buttons light together.
                    CameraImageToFSplitIsActive = _viewerControlService.ViewerControlModel.Current2DImageFormat == e2DViewerImageTypes.Split;
                    // Same rule as in the dimension case; for example, staying in 2D and moving
                    // from Right to Amplitude turns IsNotColorable from true to false.
                    IsNotColorable = _viewerControlService.ViewerControlModel.CurrentDimension == DimensionId.e2D && (_viewerControlService.ViewerControlModel.Current2DImageFormat == e2DViewerImageTypes.Left || _viewerControlService.ViewerControlModel.Current2DImageFormat == e2DViewerImageTypes.Right);
                    break;
                case nameof(_viewerControlService.ViewerControlModel.Current2DColorFormat):
                    CameraColorColorIsActive = _viewerControlService.ViewerControlModel.Current2DColorFormat == ColorFormatId.Color;
                    CameraColorGrayIsActive = _viewerControlService.ViewerControlModel.Current2DColorFormat == ColorFormatId.Gray;
                    break;
                case nameof(_viewerControlService.ViewerControlModel.Current3DColorFormat):
                    DataColorColorIsActive = _viewerControlService.ViewerControlModel.Current3DColorFormat == ColorFormatId.Color;
                    DataColorGrayIsActive = _viewerControlService.ViewerControlModel.Current3DColorFormat == ColorFormatId.Gray;
                    break;
                case nameof(_viewerControlService.ViewerControlModel.Current3DCameraPosition):
                    DataPositionFrontIsActive = _viewerControlService.ViewerControlModel.Current3DCameraPosition == e3DCameraPosition.Front;
                    DataPositionMoveIsActive = _viewerControlService.ViewerControlModel.Current3DCameraPosition == e3DCameraPosition.Move;
                    DataPositionLeftIsActive = _viewerControlService.ViewerControlModel.Current3DCameraPosition == e3DCameraPosition.Left;
                    DataPositionRightIsActive = _viewerControlService.ViewerControlModel.Current3DCameraPosition == e3DCameraPosition.Right;
                    DataPositionSplitIsActive = _viewerControlService.ViewerControlModel.Current3DCameraPosition == e3DCameraPosition.Split;
                    DataPositionTopIsActive = _viewerControlService.ViewerControlModel.Current3DCameraPosition == e3DCameraPosition.Top;
                    DataPositionBottomIsActive = _viewerControlService.ViewerControlModel.Current3DCameraPosition == e3DCameraPosition.Bottom;
                    break;
                // Only DisableDataControl is mirrored from the model; DisableCameraControl and
                // IsDataColorGrayDisabled are not updated here.
                case nameof(_viewerControlService.ViewerControlModel.DisableDataControl):
                    DisableDataControl = _viewerControlService.ViewerControlModel.DisableDataControl;
                    break;
                // Other model properties, including any change to the device, do not affect the
                // bar.
                default:
                    break;
            }
        }

        /// <summary>
        /// Recomputes every model-backed flag with the same expressions the event handler uses, so
        /// that a bar appearing after model changes starts consistent with the model.
        /// </summary>
        private void InitProperties()
        {
            DataIsActive = _viewerControlService.ViewerControlModel.CurrentDimension == DimensionId.e3D;
            CameraIsActive = _viewerControlService.ViewerControlModel.CurrentDimension == DimensionId.e2D;

            CameraImageStereoDisparityIsActive = _viewerControlService.ViewerControlModel.Current2DImageFormat == e2DViewerImageTypes.Disparity;
            CameraImageStereoLeftIsActive = _viewerControlService.ViewerControlModel.Current2DImageFormat == e2DViewerImageTypes.Left;
            CameraImageStereoRightIsActive = _viewerControlService.ViewerControlModel.Current2DImageFormat == e2DViewerImageTypes.Right;
            CameraImageStereoSplitIsActive = _viewerControlService.ViewerControlModel.Current2DImageFormat == e2DViewerImageTypes.Split;
            CameraImageToFAmplitudeIsActive = _viewerControlService.ViewerControlModel.Current2DImageFormat == e2DViewerImageTypes.Amplitude;
            CameraImageToFConfidenceIsActive = _viewerControlService.ViewerControlModel.Current2DImageFormat == e2DViewerImageTypes.Confidence;
            CameraImageToFDistanceIsActive = _viewerControlService.ViewerControlModel.Current2DImageFormat == e2DViewerImageTypes.Distance;
            CameraImageToFSplitIsActive = _viewerControlService.ViewerControlModel.Current2DImageFormat == e2DViewerImageTypes.Split;
            // Evaluated after the dimension and image format flags, using the same rule as the
            // handler.
            IsNotColorable = _viewerControlService.ViewerControlModel.CurrentDimension == DimensionId.e2D && (_viewerControlService.ViewerControlModel.Current2DImageFormat == e2DViewerImageTypes.Left || _viewerControlService.ViewerControlModel.Current2DImageFormat == e2DViewerImageTypes.Right);

            CameraColorColorIsActive = _viewerControlService.ViewerControlModel.Current2DColorFormat == ColorFormatId.Color;
            CameraColorGrayIsActive = _viewerControlService.ViewerControlModel.Current2DColorFormat == ColorFormatId.Gray;

            DataColorColorIsActive = _viewerControlService.ViewerControlModel.Current3DColorFormat == ColorFormatId.Color;
            DataColorGrayIsActive = _viewerControlService.ViewerControlModel.Current3DColorFormat == ColorFormatId.Gray;

            DataPositionFrontIsActive = _viewerControlService.ViewerControlModel.Current3DCameraPosition == e3DCameraPosition.Front;
            DataPositionMoveIsActive = _viewerControlService.ViewerControlModel.Current3DCameraPosition == e3DCameraPosition.Move;
            DataPositionLeftIsActive = _viewerControlService.ViewerControlModel.Current3DCameraPosition == e3DCameraPosition.Left;
            DataPositionRightIsActive = _viewerControlService.ViewerControlModel.Current3DCameraPosition == e3DCameraPosition.Right;
            DataPositionSplitIsActive = _viewerControlService.ViewerControlModel.Current3DCameraPosition == e3DCameraPosition.Split;
            DataPositionTopIsActive = _viewerControlService.ViewerControlModel.Current3DCameraPosition == e3DCameraPosition.Top;
            DataPositionBottomIsActive = _viewerControlService.ViewerControlModel.Current3DCameraPosition == e3DCameraPosition.Bottom;

            // DisableCameraControl, IsDataColorGrayDisabled and the data type flags are not loaded
            // here and keep whatever value they already hold.
            DisableDataControl = _viewerControlService.ViewerControlModel.DisableDataControl;
        }
    }
}
