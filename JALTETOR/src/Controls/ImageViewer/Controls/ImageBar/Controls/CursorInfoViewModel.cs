/*
 * Turns the image viewer's cursor readout into formatted strings for display. OnAppearing
 * subscribes to the viewer control model's PropertyChanged event and chooses which value rows are
 * visible from the current device's sensor type. OnDisappearing removes that subscription. Each
 * change of Current2DCoordinates is formatted into world, image, gray, disparity and amplitude
 * strings, with "-" for any value flagged invalid. Both services are resolved once at construction
 * and shared by these paths.
 */
using JALTETOR.Model.Services;
using JALTETOR.ViewModels;
using Microsoft.Extensions.Logging;
using System;
using static JALTETOR.Model.Models.Device.DeviceModel;

namespace JALTETOR.Controls.ImageViewer.Controls.ImageBar.Controls
{
    public class CursorInfoViewModel : BaseViewModel
    {

        // fields

        private readonly ILogger<CursorInfoViewModel> _logger;

        /// <summary>
        /// Backing fields for the formatted readout strings; they stay null until the first
        /// coordinate change arrives.
        /// </summary>
        private string _worldX;
        private string _worldY;
        private string _worldZ;
        private string _imgX;
        private string _imgY;
        private string _gray;
        private string _disparity;
        private string _amplitude;

        /// <summary>
        /// Resolved once in the constructor by invoking the supplied factories; every later call
        /// uses these same instances.
        /// </summary>
        private readonly IViewerControlService _viewerControlService;
        private readonly IDeviceManagerService _deviceManagerService;


        // bindable properties

        private bool _grayVisible;
        /// <summary>
        /// Gray and Disparity are shown only for stereo sensors and Amplitude only for
        /// time-of-flight sensors; see OnAppearing.
        /// </summary>
        public bool GrayVisible
        {
            get => _grayVisible;
            set { if (_grayVisible == value) return; _grayVisible = value; OnPropertyChanged(nameof(GrayVisible)); }
        }

        private bool _disparityVisible;
        public bool DisparityVisible
        {
            get => _disparityVisible;
            set { if (_disparityVisible == value) return; _disparityVisible = value; OnPropertyChanged(nameof(DisparityVisible)); }
        }

        private bool _amplitudeVisible;
        public bool AmplitudeVisible
        {
            get => _amplitudeVisible;
            set { if (_amplitudeVisible == value) return; _amplitudeVisible = value; OnPropertyChanged(nameof(AmplitudeVisible)); }
        }
        public string WorldX
        {
            get => _worldX;
            // The ordinal comparison skips the update when the text is unchanged, so repeated
            // cursor events with the same formatted value raise no notification. Otherwise both
            // OnPropertyChanged and RaisePropertyChanged are called for the property. The other
            // string setters follow the same pattern.
            set { if (string.Equals(_worldX, value, StringComparison.Ordinal)) return; _worldX = value; OnPropertyChanged(nameof(WorldX)); this.RaisePropertyChanged(() => WorldX); }
        }

        public string WorldY
        {
            get => _worldY;
            set { if (string.Equals(_worldY, value, StringComparison.Ordinal)) return; _worldY = value; OnPropertyChanged(nameof(WorldY)); this.RaisePropertyChanged(() => WorldY); }
        }

        public string WorldZ
        {
            get => _worldZ;
            set { if (string.Equals(_worldZ, value, StringComparison.Ordinal)) return; _worldZ = value; OnPropertyChanged(nameof(WorldZ)); this.RaisePropertyChanged(() => WorldZ); }
        }

        public string ImgX
        {
            get => _imgX;
            set { if (string.Equals(_imgX, value, StringComparison.Ordinal)) return; _imgX = value; OnPropertyChanged(nameof(ImgX)); this.RaisePropertyChanged(() => ImgX); }
        }

        public string ImgY
        {
            get => _imgY;
            set { if (string.Equals(_imgY, value, StringComparison.Ordinal)) return; _imgY = value; OnPropertyChanged(nameof(ImgY)); this.RaisePropertyChanged(() => ImgY); }
        }

        public string Gray
        {
            get => _gray;
            set { if (string.Equals(_gray, value, StringComparison.Ordinal)) return; _gray = value; OnPropertyChanged(nameof(Gray)); this.RaisePropertyChanged(() => Gray); }
        }

        public string Disparity
        {
            get => _disparity;
            set { if (string.Equals(_disparity, value, StringComparison.Ordinal)) return; _disparity = value; OnPropertyChanged(nameof(Disparity)); this.RaisePropertyChanged(() => Disparity); }
        }

        public string Amplitude
        {
            get => _amplitude;
            set { if (string.Equals(_amplitude, value, StringComparison.Ordinal)) return; _amplitude = value; OnPropertyChanged(nameof(Amplitude)); this.RaisePropertyChanged(() => Amplitude); }
        }


        // constructor

        public CursorInfoViewModel(Func<IViewerControlService> viewerControlService, Func<IDeviceManagerService> deviceManagerService, ILogger<CursorInfoViewModel> logger = null)
        {
            // services
            _viewerControlService = viewerControlService.Invoke();
            _deviceManagerService = deviceManagerService.Invoke();


            // The logger is optional, and every log call uses ?. so a null logger just skips
            // logging.
            _logger = logger;

        }


        // public methodes

        public void OnAppearing()
        {
            _logger?.LogDebug("[{_function_}] - Enter", "OnAppearing");

            // Pair each call with OnDisappearing. C# events accept the same handler more than
            // once, so calling OnAppearing twice adds it twice and each coordinate change is then
            // handled twice. Without the removal, the model keeps a reference to this view model.
            _viewerControlService.ViewerControlModel.PropertyChanged += _viewerControlModel_PropertyChanged;

            // With no current device the null-conditional yields null, every comparison is false,
            // and all three optional rows are hidden. Visibility is set only here, so a device
            // change is not reflected until the next OnAppearing.
            GrayVisible = _deviceManagerService.CurrentDevice?.Type == Sensortype.SR3D_STEREO;
            DisparityVisible = _deviceManagerService.CurrentDevice?.Type == Sensortype.SR3D_STEREO;
            AmplitudeVisible = _deviceManagerService.CurrentDevice?.Type == Sensortype.SR3D_TOF;

            _logger?.LogDebug("[{_function_}] - Exit", "OnAppearing");
        }

        public void OnDisappearing()
        {
            // Removes one subscription added by OnAppearing; if none was added, the removal does
            // nothing.
            _viewerControlService.ViewerControlModel.PropertyChanged -= _viewerControlModel_PropertyChanged;
        }


        // private methodes

        private void _viewerControlModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only changes to Current2DCoordinates are handled; every other property change on the
            // model is ignored.
            if (e.PropertyName == nameof(_viewerControlService.ViewerControlModel.Current2DCoordinates))
            {
                var coordinates = _viewerControlService.ViewerControlModel.Current2DCoordinates;

                // The custom format pads to at least three integer digits and two decimals, e.g.
                // 12.3456 becomes "012.35" and -5.2 becomes "-005.20". Values of 1000 or more keep
                // all their digits.
                WorldX = coordinates.WorldCoordXInvalid ? "-" : $"{coordinates.WorldCoord.X:000.00}";
                WorldY = coordinates.WorldCoordYInvalid ? "-" : $"{coordinates.WorldCoord.Y:000.00}";
                WorldZ = coordinates.WorldCoordZInvalid ? "-" : $"{coordinates.WorldCoord.Z:000.00}";

                // A null device type falls to the default branch, which formats like the stereo
                // case.
                switch (_deviceManagerService.CurrentDevice?.Type)
                {
                    case Sensortype.SR3D_STEREO:
                        // Stereo pads image coordinates to four integer digits, e.g. 87.5 becomes
                        // "0087.50", while time-of-flight pads to three, giving "087.50".
                        ImgX = coordinates.ImageCoordInvalid ? "-" : $"{coordinates.ImageCoord.X:0000.00}";
                        ImgY = coordinates.ImageCoordInvalid ? "-" : $"{coordinates.ImageCoord.Y:0000.00}";
                        break;
                    case Sensortype.SR3D_TOF:
                        ImgX = coordinates.ImageCoordInvalid ? "-" : $"{coordinates.ImageCoord.X:000.00}";
                        ImgY = coordinates.ImageCoordInvalid ? "-" : $"{coordinates.ImageCoord.Y:000.00}";
                        break;
                    default:
                        ImgX = coordinates.ImageCoordInvalid ? "-" : $"{coordinates.ImageCoord.X:0000.00}";
                        ImgY = coordinates.ImageCoordInvalid ? "-" : $"{coordinates.ImageCoord.Y:0000.00}";
                        break;
                }


                // Gray is shown without decimals and padded to three digits, e.g. 7 becomes "007".
                // Amplitude pads to five integer digits, e.g. 312.4 becomes "00312.40".
                Gray = coordinates.GrayValueInvalid ? "-" : $"{coordinates.GrayValue:000}";
                Disparity = coordinates.DisparityInvalid ? "-" : $"{coordinates.Disparity:0000.00}";
                Amplitude = coordinates.AmplitudeInvalid ? "-" : $"{coordinates.Amplitude:00000.00}";
            }
        }

    }
}
