/*
 * Mirrors a shared viewer model's range-slider state so a view can bind to it, and writes slider
 * edits back. The state covers four kinds of data: 2D amplitude, 2D distance, 2D disparity and 3D.
 * OnAppearing copies the model's bounds and thumb values, works out which kind is active and
 * subscribes to the model's PropertyChanged. OnDisappearing removes that handler, so the two calls
 * must be made in pairs. While subscribed, the handler copies each changed value across; on a
 * dimension, image-format or color-format change it also recomputes the active kind, the unit
 * label and SliderEnabled, and raises ColorChanged. The two commands push the active kind's lower
 * or upper thumb back into the model.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using JALTETOR.Helper;
using JALTETOR.Model.Models.Parameter;
using JALTETOR.Model.Models.ViewerControl;
using JALTETOR.Model.Services;
using JALTETOR.Utils.Commanding;
using JALTETOR.Utils.UnitNS;
using JALTETOR.ViewModels;

namespace JALTETOR.Controls.ImageViewer.Controls.ImageBar.Controls
{
    /// <summary>
    /// Keeps its own copy of every value rather than reading through to the model. Bindings
    /// therefore see a change only when OnAppearing or the PropertyChanged handler copies it in, or
    /// when the view writes the property itself.
    /// </summary>
    public class ColorRangeViewModel : BaseViewModel
    {
        /// <summary>
        /// Obtained once from the factory passed to the constructor. Every read and write of slider
        /// state goes through its ViewerControlModel.
        /// </summary>
        private readonly IViewerControlService _viewerControlService;
        private readonly IDeviceManagerService _deviceManagerService;
        /// <summary>
        /// Raised whenever the dimension, the 2D image format or the 2D color format changes,
        /// carrying the 2D color format in 2D and the 3D one otherwise. A 3D color format change
        /// raises it with the 3D format in either dimension. It is null when nothing subscribes,
        /// which is why every raise uses the null-conditional invoke.
        /// </summary>
        public event Action<ColorFormatId>? ColorChanged;

        #region Propertys

        /// <summary>
        /// Sixteen range properties follow, four per kind (amplitude, distance, disparity, 3D). Min
        /// and Max are the slider's bounds, and Lower and Upper are its two thumbs. Until
        /// OnAppearing copies the model's values, Min and Lower hold 0 and Max and Upper hold 1.
        /// </summary>
        private int _maxValueAmplitude = 1;
        /// <summary>
        /// Gets or sets the max value.
        /// </summary>
        /// <value>
        /// The max value.
        /// </value>
        public int MaxValueAmplitude
        {
            get => _maxValueAmplitude;
            set
            {
                // Equal values are skipped, so no PropertyChanged fires when OnAppearing or the
                // model handler copies a value the property already has. Every setter below
                // follows the same pattern.
                if (_maxValueAmplitude == value) return;
                _maxValueAmplitude = value;
                OnPropertyChanged(nameof(MaxValueAmplitude));
            }
        }

        private int _minValueAmplitude = 0;
        /// <summary>
        /// Gets or sets the min value.
        /// </summary>
        /// <value>
        /// The min value.
        /// </value>
        public int MinValueAmplitude
        {
            get => _minValueAmplitude;
            set
            {
                if (_minValueAmplitude == value) return;
                _minValueAmplitude = value;
                OnPropertyChanged(nameof(MinValueAmplitude));
            }
        }

        private int _lowerValueAmplitude = 0;
        /// <summary>
        /// Gets or sets the lower value.
        /// </summary>
        /// <value>
        /// The lower value.
        /// </value>
        public int LowerValueAmplitude
        {
            get => _lowerValueAmplitude;
            set
            {
                if (_lowerValueAmplitude == value) return;
                _lowerValueAmplitude = value;
                OnPropertyChanged(nameof(LowerValueAmplitude));
            }
        }

        private int _upperValueAmplitude = 1;
        /// <summary>
        /// Gets or sets the upper value.
        /// </summary>
        /// <value>
        /// The upper value.
        /// </value>
        public int UpperValueAmplitude
        {
            get => _upperValueAmplitude;
            set
            {
                if (_upperValueAmplitude == value) return;
                _upperValueAmplitude = value;
                OnPropertyChanged(nameof(UpperValueAmplitude));
            }
        }

        private int _maxValueDistance = 1;
        /// <summary>
        /// Gets or sets the max value.
        /// </summary>
        /// <value>
        /// The max value.
        /// </value>
        public int MaxValueDistance
        {
            get => _maxValueDistance;
            set
            {
                if (_maxValueDistance == value) return;
                _maxValueDistance = value;
                OnPropertyChanged(nameof(MaxValueDistance));
            }
        }

        private int _minValueDistance = 0;
        /// <summary>
        /// Gets or sets the min value.
        /// </summary>
        /// <value>
        /// The min value.
        /// </value>
        public int MinValueDistance
        {
            get => _minValueDistance;
            set
            {
                if (_minValueDistance == value) return;
                _minValueDistance = value;
                OnPropertyChanged(nameof(MinValueDistance));
            }
        }

        private int _lowerValueDistance = 0;
        /// <summary>
        /// Gets or sets the lower value.
        /// </summary>
        /// <value>
        /// The lower value.
        /// </value>
        public int LowerValueDistance
        {
            get => _lowerValueDistance;
            set
            {
                if (_lowerValueDistance == value) return;
                _lowerValueDistance = value;
                OnPropertyChanged(nameof(LowerValueDistance));
            }
        }

        private int _upperValueDistance = 1;
        /// <summary>
        /// Gets or sets the upper value.
        /// </summary>
        /// <value>
        /// The upper value.
        /// </value>
        public int UpperValueDistance
        {
            get => _upperValueDistance;
            set
            {
                if (_upperValueDistance == value) return;
                _upperValueDistance = value;
                OnPropertyChanged(nameof(UpperValueDistance));
            }
        }

        private int _maxValueDisparity = 1;
        /// <summary>
        /// Gets or sets the max value.
        /// </summary>
        /// <value>
        /// The max value.
        /// </value>
        public int MaxValueDisparity
        {
            get => _maxValueDisparity;
            set
            {
                if (_maxValueDisparity == value) return;
                _maxValueDisparity = value;
                OnPropertyChanged(nameof(MaxValueDisparity));
            }
        }

        private int _minValueDisparity = 0;
        /// <summary>
        /// Gets or sets the min value.
        /// </summary>
        /// <value>
        /// The min value.
        /// </value>
        public int MinValueDisparity
        {
            get => _minValueDisparity;
            set
            {
                if (_minValueDisparity == value) return;
                _minValueDisparity = value;
                OnPropertyChanged(nameof(MinValueDisparity));
            }
        }

        private int _lowerValueDisparity = 0;
        /// <summary>
        /// Gets or sets the lower value.
        /// </summary>
        /// <value>
        /// The lower value.
        /// </value>
        public int LowerValueDisparity
        {
            get => _lowerValueDisparity;
            set
            {
                if (_lowerValueDisparity == value) return;
                _lowerValueDisparity = value;
                OnPropertyChanged(nameof(LowerValueDisparity));
            }
        }

        private int _upperValueDisparity = 1;
        /// <summary>
        /// Gets or sets the upper value.
        /// </summary>
        /// <value>
        /// The upper value.
        /// </value>
        public int UpperValueDisparity
        {
            get => _upperValueDisparity;
            set
            {
                if (_upperValueDisparity == value) return;
                _upperValueDisparity = value;
                OnPropertyChanged(nameof(UpperValueDisparity));
            }
        }

        private int _maxValue3D = 1;
        /// <summary>
        /// Gets or sets the max value.
        /// </summary>
        /// <value>
        /// The max value.
        /// </value>
        public int MaxValue3D
        {
            get => _maxValue3D;
            set
            {
                if (_maxValue3D == value) return;
                _maxValue3D = value;
                OnPropertyChanged(nameof(MaxValue3D));
            }
        }

        private int _minValue3D = 0;
        /// <summary>
        /// Gets or sets the min value.
        /// </summary>
        /// <value>
        /// The min value.
        /// </value>
        public int MinValue3D
        {
            get => _minValue3D;
            set
            {
                if (_minValue3D == value) return;
                _minValue3D = value;
                OnPropertyChanged(nameof(MinValue3D));
            }
        }

        private int _lowerValue3D = 0;
        /// <summary>
        /// Gets or sets the lower value.
        /// </summary>
        /// <value>
        /// The lower value.
        /// </value>
        public int LowerValue3D
        {
            get => _lowerValue3D;
            set
            {
                if (_lowerValue3D == value) return;
                _lowerValue3D = value;
                OnPropertyChanged(nameof(LowerValue3D));
            }
        }

        private int _upperValue3D = 1;
        /// <summary>
        /// Gets or sets the upper value.
        /// </summary>
        /// <value>
        /// The upper value.
        /// </value>
        public int UpperValue3D
        {
            get => _upperValue3D;
            set
            {
                if (_upperValue3D == value) return;
                _upperValue3D = value;
                OnPropertyChanged(nameof(UpperValue3D));
            }
        }

        /// <summary>
        /// Looked up in TranslateManager once, when the instance is created, and not on each get.
        /// </summary>
        private string _rangeSliderName = TranslateManager.Instance["SidebarTab_ColorRange"];
        public string RangeSliderName
        {
            get => _rangeSliderName;
            set
            {

                // Ordinal comparison compares the strings character by character. A label that
                // differs only in case therefore still counts as a change and raises
                // PropertyChanged.
                if (string.Equals(_rangeSliderName, value, StringComparison.Ordinal)) return;
                _rangeSliderName = value;
                OnPropertyChanged(nameof(RangeSliderName));
            }
        }

        /// <summary>
        /// Starts with the bracketed pixel label, the same text SetDimensionValues picks for 2D
        /// formats other than amplitude and distance. It keeps that text until SetDimensionValues
        /// first runs in OnAppearing.
        /// </summary>
        private string _rangeSliderUnit = "[" + TranslateManager.Instance["Unit_Pixel"] + "]";
        public string RangeSliderUnit
        {
            get => _rangeSliderUnit;
            set
            {
                if (string.Equals(_rangeSliderUnit, value, StringComparison.Ordinal)) return;
                _rangeSliderUnit = value;
                OnPropertyChanged(nameof(RangeSliderUnit));
            }
        }

        /// <summary>
        /// Starts true. In 2D the model handler sets it from the 2D image format. In 3D,
        /// SetDimensionValues and a 3D color format change both set it true.
        /// </summary>
        private bool _sliderEnabled = true;
        /// <summary>
        /// Gets or sets a value indicating whether [slider enabled].
        /// </summary>
        /// <value>
        /// <c>true</c> if [slider enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool SliderEnabled
        {
            get => _sliderEnabled;
            set
            {
                if (_sliderEnabled == value) return;
                _sliderEnabled = value;
                OnPropertyChanged(nameof(SliderEnabled));
            }
        }

        /// <summary>
        /// The four selection flags are recomputed together by SetDimensionValues, so at most one
        /// is true. All four are false when the model is in neither 2D nor 3D, or when the 2D
        /// format is not amplitude, distance or disparity.
        /// </summary>
        private bool _isAmplitudeSelected = false;
        public bool IsAmplitudeSelected
        {
            get => _isAmplitudeSelected;
            set
            {
                if (_isAmplitudeSelected == value) return;
                _isAmplitudeSelected = value;
                OnPropertyChanged(nameof(IsAmplitudeSelected));
            }
        }


        private bool _isDistanceSelected = false;
        public bool IsDistanceSelected
        {
            get => _isDistanceSelected;
            set
            {
                if (_isDistanceSelected == value) return;
                _isDistanceSelected = value;
                OnPropertyChanged(nameof(IsDistanceSelected));
            }
        }

        private bool _isDisparitySelected = false;
        public bool IsDisparitySelected
        {
            get => _isDisparitySelected;
            set
            {
                if (_isDisparitySelected == value) return;
                _isDisparitySelected = value;
                OnPropertyChanged(nameof(IsDisparitySelected));
            }
        }

        private bool _is3DSelected = false;
        public bool Is3DSelected
        {
            get => _is3DSelected;
            set
            {
                if (_is3DSelected == value) return;
                _is3DSelected = value;
                OnPropertyChanged(nameof(Is3DSelected));
            }
        }

        /// <summary>
        /// The setters never write to the model, so a thumb move reaches the model only when the
        /// view executes one of these commands. This command copies the active kind's upper value,
        /// and the next one copies its lower value.
        /// </summary>
        public IAsyncCommand UpperValueChangedCommand { get; }

        public IAsyncCommand LowerValueChangedCommand { get; }

        #endregion

        /// <summary>
        /// Each factory is invoked exactly once and its result is cached. The commands are created
        /// first, but neither can run before construction ends, when both services are set.
        /// </summary>
        public ColorRangeViewModel(Func<IViewerControlService> viewerControlService, Func<IDeviceManagerService> deviceManagerService)
        {
            UpperValueChangedCommand = new AsyncCommand(UpperValueChangedCommandExecute);
            LowerValueChangedCommand = new AsyncCommand(LowerValueChangedCommandExecute);

            _viewerControlService = viewerControlService();
            _deviceManagerService = deviceManagerService();
        }

        /// <summary>
        /// SetDimensionValues runs first, so the active kind and unit label are correct before
        /// values arrive. Subscribing means the model now holds a reference to this instance until
        /// OnDisappearing. Calling this twice without OnDisappearing attaches the handler twice,
        /// since += adds another delegate each time.
        /// </summary>
        public void OnAppearing()
        {
            SetDimensionValues(_viewerControlService.ViewerControlModel.CurrentDimension);
            _viewerControlService.ViewerControlModel.PropertyChanged += _viewerControlModel_PropertyChanged;
            // For each kind, the bounds are assigned before the two thumbs. A value the handler
            // has already delivered is assigned again here without a second notification, thanks
            // to the setters' equality check.
            MinValueAmplitude = _viewerControlService.ViewerControlModel.MinValueAmplitude;
            MaxValueAmplitude = _viewerControlService.ViewerControlModel.MaxValueAmplitude;
            LowerValueAmplitude = _viewerControlService.ViewerControlModel.LowerValueAmplitude;
            UpperValueAmplitude = _viewerControlService.ViewerControlModel.UpperValueAmplitude;
            MinValueDistance = _viewerControlService.ViewerControlModel.MinValueDistance;
            MaxValueDistance = _viewerControlService.ViewerControlModel.MaxValueDistance;
            LowerValueDistance = _viewerControlService.ViewerControlModel.LowerValueDistance;
            UpperValueDistance = _viewerControlService.ViewerControlModel.UpperValueDistance;
            MinValueDisparity = _viewerControlService.ViewerControlModel.MinValueDisparity;
            MaxValueDisparity = _viewerControlService.ViewerControlModel.MaxValueDisparity;
            LowerValueDisparity = _viewerControlService.ViewerControlModel.LowerValueDisparity;
            UpperValueDisparity = _viewerControlService.ViewerControlModel.UpperValueDisparity;
            MinValue3D = _viewerControlService.ViewerControlModel.MinValue3D;
            MaxValue3D = _viewerControlService.ViewerControlModel.MaxValue3D;
            LowerValue3D = _viewerControlService.ViewerControlModel.LowerValue3D;
            UpperValue3D = _viewerControlService.ViewerControlModel.UpperValue3D;
        }

        /// <summary>
        /// Detaches the handler added in OnAppearing. Only after this can the model stop notifying
        /// and referencing this view model.
        /// </summary>
        public void OnDisappearing()
        {
            _viewerControlService.ViewerControlModel.PropertyChanged -= _viewerControlModel_PropertyChanged;
        }

        /// <summary>
        /// Matches on the property name only, and any name not listed is ignored. Each value case
        /// copies one model value into the same-named property. The last two groups of cases handle
        /// dimension and format switches.
        /// </summary>
        private void _viewerControlModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case (nameof(ViewerControlModel.MinValueAmplitude)):
                    MinValueAmplitude = _viewerControlService.ViewerControlModel.MinValueAmplitude;
                    break;
                case (nameof(ViewerControlModel.MinValueDisparity)):
                    MinValueDisparity = _viewerControlService.ViewerControlModel.MinValueDisparity;
                    break;
                case (nameof(ViewerControlModel.MinValueDistance)):
                    MinValueDistance = _viewerControlService.ViewerControlModel.MinValueDistance;
                    break;
                case (nameof(ViewerControlModel.MinValue3D)):
                    MinValue3D = _viewerControlService.ViewerControlModel.MinValue3D;
                    break;
                case (nameof(ViewerControlModel.MaxValueAmplitude)):
                    MaxValueAmplitude = _viewerControlService.ViewerControlModel.MaxValueAmplitude;
                    break;
                case (nameof(ViewerControlModel.MaxValueDisparity)):
                    MaxValueDisparity = _viewerControlService.ViewerControlModel.MaxValueDisparity;
                    break;
                case (nameof(ViewerControlModel.MaxValueDistance)):
                    MaxValueDistance = _viewerControlService.ViewerControlModel.MaxValueDistance;
                    break;
                case (nameof(ViewerControlModel.MaxValue3D)):
                    MaxValue3D = _viewerControlService.ViewerControlModel.MaxValue3D;
                    break;
                case (nameof(ViewerControlModel.LowerValueAmplitude)):
                    LowerValueAmplitude = _viewerControlService.ViewerControlModel.LowerValueAmplitude;
                    break;
                case (nameof(ViewerControlModel.LowerValueDisparity)):
                    LowerValueDisparity = _viewerControlService.ViewerControlModel.LowerValueDisparity;
                    break;
                case (nameof(ViewerControlModel.LowerValueDistance)):
                    LowerValueDistance = _viewerControlService.ViewerControlModel.LowerValueDistance;
                    break;
                case (nameof(ViewerControlModel.LowerValue3D)):
                    LowerValue3D = _viewerControlService.ViewerControlModel.LowerValue3D;
                    break;
                case (nameof(ViewerControlModel.UpperValueAmplitude)):
                    UpperValueAmplitude = _viewerControlService.ViewerControlModel.UpperValueAmplitude;
                    break;
                case (nameof(ViewerControlModel.UpperValueDisparity)):
                    UpperValueDisparity = _viewerControlService.ViewerControlModel.UpperValueDisparity;
                    break;
                case (nameof(ViewerControlModel.UpperValueDistance)):
                    UpperValueDistance = _viewerControlService.ViewerControlModel.UpperValueDistance;
                    break;
                case (nameof(ViewerControlModel.UpperValue3D)):
                    UpperValue3D = _viewerControlService.ViewerControlModel.UpperValue3D;
                    break;
                // These three cases share one body. It first recomputes the flags and unit. Then,
                // in 2D only, it enables the slider for amplitude, distance or disparity and
                // disables it for any other format. Example: switching to a 2D format outside
                // those three leaves every flag false, the unit as bracketed pixels and
                // SliderEnabled false.
                case (nameof(ViewerControlModel.Current2DColorFormat)):
                case (nameof(ViewerControlModel.Current2DImageFormat)):
                case (nameof(ViewerControlModel.CurrentDimension)):
                    SetDimensionValues(_viewerControlService.ViewerControlModel.CurrentDimension);
                    // In 3D this test fails, and SliderEnabled keeps the true value
                    // SetDimensionValues just gave it.
                    if (_viewerControlService.ViewerControlModel.CurrentDimension == DimensionId.e2D)
                        SliderEnabled = _viewerControlService.ViewerControlModel.Current2DImageFormat is e2DViewerImageTypes.Disparity or e2DViewerImageTypes.Distance || _viewerControlService.ViewerControlModel.Current2DImageFormat == e2DViewerImageTypes.Amplitude;
                    // The event argument follows the dimension: the 2D color format in 2D,
                    // otherwise the 3D one.
                    ColorChanged?.Invoke(_viewerControlService.ViewerControlModel.CurrentDimension == DimensionId.e2D
                        ? _viewerControlService.ViewerControlModel.Current2DColorFormat
                        : _viewerControlService.ViewerControlModel.Current3DColorFormat);
                    break;
                case nameof(ViewerControlModel.Current3DColorFormat):
                    {
                        // The slider is re-enabled only when the model is in 3D. In 2D its state
                        // stays whatever the 2D image format set.
                        if (_viewerControlService.ViewerControlModel.CurrentDimension == DimensionId.e3D)
                            SliderEnabled = true;
                        ColorChanged?.Invoke(_viewerControlService.ViewerControlModel.Current3DColorFormat);
                    }
                    break;
            }
        }

        /// <summary>
        /// Executes the command for changing the lower value.
        /// </summary>
        /// <returns></returns>
        private Task<Unit> LowerValueChangedCommandExecute()
        {
            // Writes the view model's lower thumb for the active kind into the model. In 2D the
            // image format picks the kind; in 3D LowerValue3D is always used. Any other dimension
            // or 2D format writes nothing. Every path returns an already completed task holding
            // Unit.Default, so the work finishes synchronously inside the command call.
            switch (_viewerControlService.ViewerControlModel.CurrentDimension)
            {
                case DimensionId.e2D:
                    {
                        switch (_viewerControlService.ViewerControlModel.Current2DImageFormat)
                        {
                            case e2DViewerImageTypes.Amplitude:
                                // If the model raises PropertyChanged for this write, the handler
                                // copies the same value back. The setter's equality check then
                                // stops it, so no loop forms.
                                _viewerControlService.ViewerControlModel.LowerValueAmplitude = LowerValueAmplitude;
                                break;
                            case e2DViewerImageTypes.Disparity:
                                _viewerControlService.ViewerControlModel.LowerValueDisparity = LowerValueDisparity;
                                break;
                            case e2DViewerImageTypes.Distance:
                                _viewerControlService.ViewerControlModel.LowerValueDistance = LowerValueDistance;
                                break;
                            // A 2D format other than these three has no range of its own here, so
                            // the command ends without touching the model.
                            default:
                                return Task.FromResult(Unit.Default);
                        }
                        break;
                    }
                case DimensionId.e3D:
                    {
                        _viewerControlService.ViewerControlModel.LowerValue3D = LowerValue3D;
                        break;
                    }
                default:
                    return Task.FromResult(Unit.Default);
            }
            return Task.FromResult(Unit.Default);
        }

        /// <summary>
        /// Executes the command for changing the upper value.
        /// </summary>
        /// <returns></returns>
        private Task<Unit> UpperValueChangedCommandExecute()
        {
            // Uses the same dispatch as the lower command, for the upper thumb. Example: in 2D
            // with Distance it copies UpperValueDistance and leaves the model's amplitude,
            // disparity and 3D values untouched.
            switch (_viewerControlService.ViewerControlModel.CurrentDimension)
            {
                case DimensionId.e2D:
                    {
                        switch (_viewerControlService.ViewerControlModel.Current2DImageFormat)
                        {
                            case e2DViewerImageTypes.Amplitude:
                                _viewerControlService.ViewerControlModel.UpperValueAmplitude = UpperValueAmplitude;
                                break;
                            case e2DViewerImageTypes.Disparity:
                                _viewerControlService.ViewerControlModel.UpperValueDisparity = UpperValueDisparity;
                                break;
                            case e2DViewerImageTypes.Distance:
                                _viewerControlService.ViewerControlModel.UpperValueDistance = UpperValueDistance;
                                break;
                            default:
                                return Task.FromResult(Unit.Default);
                        }
                        break;
                    }
                case DimensionId.e3D:
                    {
                        _viewerControlService.ViewerControlModel.UpperValue3D = UpperValue3D;
                        break;
                    }
                default:
                    return Task.FromResult(Unit.Default);
            }
            return Task.FromResult(Unit.Default);
        }

        /// <summary>
        /// The flags read CurrentDimension from the model, while the switch uses the parameter.
        /// Both callers pass the model's CurrentDimension, so the two agree.
        /// </summary>
        private void SetDimensionValues(DimensionId currentDimension)
        {
            IsAmplitudeSelected = _viewerControlService.ViewerControlModel.CurrentDimension == DimensionId.e2D &&
                                  _viewerControlService.ViewerControlModel.Current2DImageFormat == e2DViewerImageTypes.Amplitude;
            IsDistanceSelected = _viewerControlService.ViewerControlModel.CurrentDimension == DimensionId.e2D &&
                                 _viewerControlService.ViewerControlModel.Current2DImageFormat == e2DViewerImageTypes.Distance;
            IsDisparitySelected = _viewerControlService.ViewerControlModel.CurrentDimension == DimensionId.e2D &&
                                  _viewerControlService.ViewerControlModel.Current2DImageFormat == e2DViewerImageTypes.Disparity;
            Is3DSelected = _viewerControlService.ViewerControlModel.CurrentDimension == DimensionId.e3D;
            // A dimension other than 2D or 3D leaves both the unit and SliderEnabled as they were.
            switch (currentDimension)
            {
                case DimensionId.e2D:
                    {
                        // Amplitude gets an empty unit with no brackets, and distance gets
                        // bracketed millimeters. Disparity, and any other 2D format, gets
                        // bracketed pixels. Example: 2D with Distance sets IsDistanceSelected true
                        // and the unit to "[" plus the translated millimeter label plus "]".
                        if (IsAmplitudeSelected)
                            RangeSliderUnit = string.Empty;
                        else if (IsDistanceSelected)
                            RangeSliderUnit = "[" + TranslateManager.Instance["Unit_Millimeter"] + "]";
                        else
                            RangeSliderUnit = "[" + TranslateManager.Instance["Unit_Pixel"] + "]";
                        break;
                    }
                case DimensionId.e3D:
                    {
                        // 3D always shows millimeters and re-enables the slider, which the 2D
                        // branch of the model handler may have turned off.
                        RangeSliderUnit = "[" + TranslateManager.Instance["Unit_Millimeter"] + "]";
                        SliderEnabled = true;
                        break;
                    }
            }
        }
    }
}
