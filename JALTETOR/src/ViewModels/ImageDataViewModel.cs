/*
 * Drives the camera viewer. A background grab loop, started in the constructor, pulls frames from
 * the camera service and renders the newest container under a lock. A 2D view becomes a bitmap
 * passed to CameraDataChanged through a DoubleBuffer2D; a 3D view becomes a DoubleBuffer3D passed
 * to Data3DChanged. Changes on the viewer control model either wake the grabber through
 * GrabberResetEvent or redraw the selected container at once. For 2D, 16-bit samples are mapped to
 * gray or to a five-stop colour gradient between the user's bounds, while other formats are
 * installed as Gray8 pixels, and SetColorRange keeps the slider limits in step with each frame.
 * OnAppearing must run to subscribe to model changes, and OnDisappearing removes that
 * subscription.
 */
#define DEBUG

using JALTETOR.Helper;
using JALTETOR.Model.Models;
using JALTETOR.Model.Models.Camera;
using JALTETOR.Model.Models.Device;
using JALTETOR.Model.Services;
using JALTETOR.Utils.UnitNS;
using Microsoft.Extensions.Logging;
using SkiaSharp;
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using JALTETOR.Model.Models.Parameter;
using JALTETOR.Model.Models.ViewerControl;
using static JALTETOR.Model.Models.PointModel;

namespace JALTETOR.ViewModels
{
    /// <summary>
    /// Holds one reusable 2D double buffer and one RGBA scratch array across frames, which is why
    /// every draw path goes through _drawLock.
    /// </summary>
    public class ImageDataViewModel : BaseViewModel
    {
        #region ---------- Fields ----------
        private readonly ILogger<ImageDataViewModel> _logger;

        private readonly ICameraService _cameraService;
        private readonly IParameterService _parameterService;
        /// <summary>
        /// Loop condition for StartReading; set true in the constructor before the task is started.
        /// </summary>
        private bool _runGrabberTask;

        /// <summary>
        /// Describes the pixel layout last installed into the bitmap and is rebuilt only when the
        /// colour type or size changes; its RowBytes is the stride passed to InstallPixels, width
        /// times 4 for Rgba8888 and width for Gray8.
        /// </summary>
        private SKImageInfo _skImageInfo;

        /// <summary>
        /// Number of gradient segments between the five entries of _colorList; a normalised value
        /// in [0,1) times 4 picks the segment, and the remainder is the position within it.
        /// </summary>
        private const float NumberOfColorIndizes = 4.0f;
        /// <summary>
        /// Gradient stops from low to high: red, yellow, green, cyan, blue.
        /// </summary>
        private readonly (byte Red, byte Green, byte Blue)[] _colorList;
        private readonly IViewerControlService _viewerControlService;
        private readonly IDeviceManagerService _deviceManagerService;

        /// <summary>
        /// Reused RGBA output of DrawDisparityImage: 4 bytes per 2-byte source sample, so it is
        /// sized to twice image.Data; it is pinned and installed as the bitmap's own pixel memory.
        /// </summary>
        private byte[] _disparityData = Array.Empty<byte>();
        /// <summary>
        /// Double buffer whose Current bitmap receives installed pixels and is handed to
        /// CameraDataChanged handlers.
        /// </summary>
        private readonly DoubleBuffer2D _cameraSwap = new DoubleBuffer2D();
        /// <summary>
        /// Held while a frame is drawn, so the grab loop and a selected older container never fill
        /// the pixel buffer and the double buffer at the same time.
        /// </summary>
        private readonly object _drawLock = new object();

        #endregion  // Fields

        #region ---------- Events ----------
        /// <summary>
        /// Arguments are the frame buffer, the lower and upper colour bounds and the 3D colour
        /// format; DrawText passes the Min/Max limits here instead of the Lower/Upper bounds.
        /// </summary>
        public event Action<DoubleBuffer3D, float, float, ColorFormatId> Data3DChanged;
        public event Action<DoubleBuffer2D> CameraDataChanged;
        public event Action<bool> Data3DVisibleChanged;
        public event Action<e3DCameraPosition> PositionChanged;
        #endregion  // Events

        #region ---------- Constructor ----------

        /// <summary>
        /// The viewer control service arrives as a factory that is invoked once here. The grab loop
        /// is started without being awaited, so it can run before OnAppearing has set the container
        /// size or subscribed to model changes.
        /// </summary>
        public ImageDataViewModel(ICameraService cameraService, IParameterService parameterService, ILogger<ImageDataViewModel> logger, Func<IViewerControlService> viewerControlService, IDeviceManagerService deviceManagerService)
        {

            _cameraService = cameraService;
            _parameterService = parameterService;
            _logger = logger;
            _viewerControlService = viewerControlService.Invoke();
            _deviceManagerService = deviceManagerService;
            _colorList = new (byte Red, byte Green, byte Blue)[] { (255, 0, 0), (255, 255, 0), (0, 255, 0), (0, 255, 255), (0, 0, 255) };
            _runGrabberTask = true;
            _ = Task.Run(StartReading);

        }

        #endregion // Constructor

        #region ---------- Methods ----------
        /// <summary>
        /// Sets the camera model's container count by device type: 50 for torch_ToF_13Bit, and 10
        /// for every other type, including when no device is selected. It then resets the cursor
        /// readout and subscribes to model changes. Pair each call with OnDisappearing, since each
        /// call adds another subscription.
        /// </summary>
        public void OnAppearing()
        {
            const int DEFAULT_IMAGE_CONTAINER_SIZE = 10;
            const int DEFAULT_DEPTH_IMAGE_CONTAINER_SIZE = 50;

            int newImageContainerSize;

            switch (_deviceManagerService.CurrentDevice?.Type)
            {

                case DeviceModel.Sensortype.torch_ToF_16Bit:
                    newImageContainerSize = DEFAULT_IMAGE_CONTAINER_SIZE;
                    break;
                case DeviceModel.Sensortype.torch_ToF_13Bit:
                    newImageContainerSize = DEFAULT_DEPTH_IMAGE_CONTAINER_SIZE;
                    break;
                default:
                    newImageContainerSize = DEFAULT_IMAGE_CONTAINER_SIZE;
                    break;
            }

            if (_cameraService.CameraModel.ContainerSize != newImageContainerSize)
                _cameraService.CameraModel.ContainerSize = newImageContainerSize;

            // All flags invalid, so the readout shows no values until a point is picked.
            PointModel currentPointModel = new PointModel
            {
                //2D Coordinates
                ImageCoordInvalid = true,

                WorldCoordXInvalid = true,
                WorldCoordYInvalid = true,
                WorldCoordZInvalid = true,
                DisparityInvalid = true,
                GrayValueInvalid = true
            };
            _viewerControlService.ViewerControlModel.Current2DCoordinates = currentPointModel;
            _viewerControlService.ViewerControlModel.PropertyChanged += ViewerControlModel_PropertyChanged;
        }
        public void OnDisappearing()
        {
            _viewerControlService.ViewerControlModel.PropertyChanged -= ViewerControlModel_PropertyChanged;
        }
        public void Set3DVisibility(bool vis)
        {
            Data3DVisibleChanged?.Invoke(vis);
        }
        /// <summary>
        /// Fetches the values under a 2D point from the camera service. In Snapshot mode the index
        /// passed is -1; otherwise it is the selected container.
        /// </summary>
        public void SetCurrent2DCursorPoint(s2DPoint point)
        {
            int index = _viewerControlService.ViewerControlModel.CurrentGrabberMode == GrabberMode.Snapshot ? -1 : _viewerControlService.ViewerControlModel.CurrentContainerIndex;
            // True only for a 2D view in Colorized format.
            bool is3DImage = _viewerControlService.ViewerControlModel.CurrentDimension == DimensionId.e2D && _viewerControlService.ViewerControlModel.Current2DImageFormat == e2DViewerImageTypes.Colorized;
            var currentPointModel = _cameraService.GetCursorInformation(point, _viewerControlService.ViewerControlModel.Current2DImageFormat, index, is3DImage);
            _viewerControlService.ViewerControlModel.Current2DCoordinates = currentPointModel;
        }
        /// <summary>
        /// Any click resets the 3D camera to Front; the property handler then forwards that
        /// position to PositionChanged.
        /// </summary>
        public void ViewerMouseClick()
        {
            _viewerControlService.ViewerControlModel.Current3DCameraPosition = e3DCameraPosition.Front;
        }
        /// <summary>
        /// Changes that alter how frames are rendered set GrabberResetEvent on the camera service.
        /// A change of container index redraws that container immediately, and a camera position
        /// change is forwarded to PositionChanged. Other property names are ignored.
        /// </summary>
        private void ViewerControlModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Matched by a literal string, unlike the nameof cases below. Switching to 3D also
                // clears the 2D cursor readout.
                case "CurrentDimension":

                    if (_viewerControlService.ViewerControlModel.CurrentDimension == DimensionId.e3D)
                    {
                        PointModel currentPointModel = new PointModel
                        {
                            //2D Coordinates
                            ImageCoordInvalid = true,

                            WorldCoordXInvalid = true,
                            WorldCoordYInvalid = true,
                            WorldCoordZInvalid = true,
                            DisparityInvalid = true,
                            GrayValueInvalid = true
                        };
                        _viewerControlService.ViewerControlModel.Current2DCoordinates = currentPointModel;
                    }
                    // Set on a switch in either direction, not only when 3D is entered.
                    _cameraService.GrabberResetEvent.Set();

                    break;
                case nameof(ViewerControlModel.Current2DImageFormat):
                case nameof(ViewerControlModel.Current2DColorFormat):
                case nameof(ViewerControlModel.Current3DColorFormat):
                // Each Min/Max/Lower/Upper property written by SetColorRange also lands here, so
                // adjusting the range sets the reset event too.
                case nameof(ViewerControlModel.MinValueAmplitude):
                case nameof(ViewerControlModel.MinValueDisparity):
                case nameof(ViewerControlModel.MinValueDistance):
                case nameof(ViewerControlModel.MinValue3D):
                case nameof(ViewerControlModel.MaxValueAmplitude):
                case nameof(ViewerControlModel.MaxValueDisparity):
                case nameof(ViewerControlModel.MaxValueDistance):
                case nameof(ViewerControlModel.MaxValue3D):
                case nameof(ViewerControlModel.LowerValueAmplitude):
                case nameof(ViewerControlModel.LowerValueDisparity):
                case nameof(ViewerControlModel.LowerValueDistance):
                case nameof(ViewerControlModel.LowerValue3D):
                case nameof(ViewerControlModel.UpperValueAmplitude):
                case nameof(ViewerControlModel.UpperValueDisparity):
                case nameof(ViewerControlModel.UpperValueDistance):
                case nameof(ViewerControlModel.UpperValue3D):
                case nameof(ViewerControlModel.CurrentGrabberMode):
                    _cameraService.GrabberResetEvent.Set();
                    break;
                case nameof(ViewerControlModel.Current3DCameraPosition):
                    PositionChanged?.Invoke(_viewerControlService.ViewerControlModel.Current3DCameraPosition);
                    break;
                // Redraws the chosen container in the active view under _drawLock. This path runs
                // on whichever thread changed the index, so it must not overlap the grab loop's
                // own draw.
                case nameof(ViewerControlModel.CurrentContainerIndex):

                    lock (_drawLock)
                    {
                        if (_viewerControlService.ViewerControlModel.CurrentDimension == DimensionId.e2D)
                            Create2DImage(_cameraService.CameraModel, _viewerControlService.ViewerControlModel.CurrentContainerIndex);
                        else if (_viewerControlService.ViewerControlModel.CurrentDimension == DimensionId.e3D)
                            Create3DImage(_cameraService.CameraModel, _viewerControlService.ViewerControlModel.CurrentContainerIndex);
                    }
                    break;
            }
        }
        /// <summary>
        /// Grab loop run on a pool thread. After each successful grab, the last container becomes
        /// both the slider maximum and the selection, so every new frame moves the view to it. A
        /// failed grab in Snapshot mode shows a no-data message; in other modes it leaves the last
        /// picture on screen.
        /// </summary>
        private Task<Unit> StartReading()
        {
            var model = _cameraService.CameraModel;
            // Runs until _runGrabberTask turns false. Each GrabImage call blocks for at most
            // 2000 ms; a frame that fails is logged and the loop goes on with the next one.
            while (_runGrabberTask)
            {
                try
                {
                    // Blocks for up to 2000 ms waiting for data.
                    var result = _cameraService.GrabImage(2000);       //wait max to grab data

                    if (result)
                    {
                        // With 10 containers, for example, the slider range ends at 9 and index 9
                        // is selected and drawn.
                        _viewerControlService.ViewerControlModel.MaxContainerIndex = _cameraService.CameraModel.NumberOfContainers - 1;
                        _viewerControlService.ViewerControlModel.CurrentContainerIndex = _cameraService.CameraModel.NumberOfContainers - 1;

                        // Reads the dimension inside the lock, so a view switch between two frames
                        // takes effect on the next frame.
                        lock (_drawLock)
                        {
                            if (_viewerControlService.ViewerControlModel.CurrentDimension == DimensionId.e2D)
                                Create2DImage(model, _viewerControlService.ViewerControlModel.CurrentContainerIndex);
                            else if (_viewerControlService.ViewerControlModel.CurrentDimension == DimensionId.e3D)
                                Create3DImage(model, _viewerControlService.ViewerControlModel.CurrentContainerIndex);
                        }
                    }
                    else if (_viewerControlService.ViewerControlModel.CurrentGrabberMode == GrabberMode.Snapshot)
                        lock (_drawLock)
                            DrawText(TranslateManager.Instance["Message_NoImageDataReceived"]);
                }
                catch (OperationCanceledException) { }
                catch (Exception ex)
                {
                    _logger?.LogError(ex, "[{_function_}] - Drawing a frame failed", nameof(StartReading));
                }
            }

            return Task.FromResult(Unit.Default);
        }
        /// <summary>
        /// Chooses a 3D source in order. First is the disparity image with its transformation and
        /// descriptor; next the calibrated images, only when all three exist; otherwise a no-data
        /// message. A new DoubleBuffer3D is built on each call and handed to Data3DChanged, and
        /// this method does not dispose it.
        /// </summary>
        private void Create3DImage(CameraModel model, int index)
        {
            var disparityData = model.GetImage(DataTagNames.DisparityC, index);
            var transform = model.GetTransformation(index);
            var disparityDescriptor = model.GetDisparityDescriptor(index);

            var calibratedA = model.GetImage(DataTagNames.CalibratedA, index);
            var calibratedB = model.GetImage(DataTagNames.CalibratedB, index);
            var calibratedC = model.GetImage(DataTagNames.CalibratedC, index);

            var captureInfoModel = model.GetCaptureInformation(index);

            if (disparityData != null)
            {
                // Provisional frame counter; it is overwritten below when capture information
                // exists.
                _viewerControlService.ViewerControlModel.CurrentFrameCounter = disparityData.FrameCounter;

                // Runs before the event so that the bounds read for it are already clamped to this
                // frame's range.
                SetColorRange((int)disparityData.AxisMin, (int)disparityData.AxisMax);
                var buffer = new DoubleBuffer3D
                {
                    DisparityData = disparityData,
                    Transformation = transform,
                    DisparityDescriptor = disparityDescriptor,
                    InformationText = string.Empty
                };

                Data3DChanged?.Invoke(buffer, _viewerControlService.ViewerControlModel.LowerValue3D, _viewerControlService.ViewerControlModel.UpperValue3D, _viewerControlService.ViewerControlModel.Current3DColorFormat);
            }
            else if (calibratedA != null && calibratedB != null && calibratedC != null)
            {
                _viewerControlService.ViewerControlModel.CurrentFrameCounter = calibratedA.FrameCounter;

                var MaxCalibInt = _parameterService.GetParameter(eParameterSet.Current, ParameterId.RangeCalibratedImageMax);
                if (MaxCalibInt != null)
                {
                    // Range 0 to the RangeCalibratedImageMax parameter, parsed from its string
                    // form. int.Parse throws on non-integer text, and in the grab loop that
                    // exception is logged as a failed frame.
                    SetColorRange(0, int.Parse(MaxCalibInt.ToString()));
                }
                else
                    SetColorRange((int)calibratedC.AxisMin, (int)calibratedC.AxisMax);
                var buffer = new DoubleBuffer3D
                {
                    CalibratedA = calibratedA,
                    CalibratedB = calibratedB,
                    CalibratedC = calibratedC,
                    InformationText = string.Empty
                };

                Data3DChanged?.Invoke(buffer, _viewerControlService.ViewerControlModel.LowerValue3D, _viewerControlService.ViewerControlModel.UpperValue3D, _viewerControlService.ViewerControlModel.Current3DColorFormat);
            }
            else
            {
                // After the message, the first tag in enum order that has an image at this index
                // supplies the frame counter, so the counter still changes for frames without 3D
                // data.
                DrawText(TranslateManager.Instance["Message_No3DDataReceived"]);
                foreach (DataTagNames tn in Enum.GetValues(typeof(DataTagNames)))
                {
                    // Reuses the disparityData variable only to hold whichever image is found.
                    disparityData = model.GetImage(tn, index);
                    if (disparityData is null)
                    {
                        continue;
                    }

                    _viewerControlService.ViewerControlModel.CurrentFrameCounter = disparityData.FrameCounter;
                    break;
                }
            }

            // Capture information, when present, overrides any frame counter set above; without it
            // the timestamp is reset to 0.
            if (captureInfoModel != null)
            {
                _viewerControlService.ViewerControlModel.CurrentFrameCounter = captureInfoModel.FrameCounter;
                _viewerControlService.ViewerControlModel.CurrentTimeStamp = captureInfoModel.Timestamp;
            }
            else
                _viewerControlService.ViewerControlModel.CurrentTimeStamp = 0;
        }
        /// <summary>
        /// Picks the image for the selected 2D format. Where two tags are listed, the first one is
        /// preferred and the second is the fallback, for example Distance before CalibratedC or
        /// rectified before raw. Amplitude, Disparity and Distance are 16-bit data coloured by
        /// DrawDisparityImage, and the other formats go to DrawImage as Gray8. A format with no
        /// case here draws nothing.
        /// </summary>
        private void Create2DImage(CameraModel model, int index)
        {
            var captureInfoModel = model.GetCaptureInformation(index);
            Image selectedImage = null;

            switch (_viewerControlService.ViewerControlModel.Current2DImageFormat)
            {
                case e2DViewerImageTypes.Amplitude:
                    selectedImage = model.GetImage(DataTagNames.Amplitude, index);
                    DrawDisparityImage(selectedImage);
                    break;

                case e2DViewerImageTypes.GrayColors:
                    selectedImage = model.GetImage(DataTagNames.GrayValueLowNoise, index);
                    DrawImage(selectedImage);
                    break;

                case e2DViewerImageTypes.Disparity:
                    selectedImage = model.GetImage(DataTagNames.DisparityC, index);
                    DrawDisparityImage(selectedImage);
                    break;

                case e2DViewerImageTypes.Distance:

                    // When neither tag exists, selectedImage stays null and DrawDisparityImage
                    // shows the no-suitable-image message.
                    if (model.HasImage(DataTagNames.Distance, index))
                        selectedImage = model.GetImage(DataTagNames.Distance, index);
                    else if (model.HasImage(DataTagNames.CalibratedC, index))
                        selectedImage = model.GetImage(DataTagNames.CalibratedC, index);
                    DrawDisparityImage(selectedImage);
                    break;
                case e2DViewerImageTypes.Left:
                    if (model.HasImage(DataTagNames.LeftRectified, index))
                        selectedImage = model.GetImage(DataTagNames.LeftRectified, index);
                    else if (model.HasImage(DataTagNames.LeftRaw, index))
                        selectedImage = model.GetImage(DataTagNames.LeftRaw, index);
                    DrawImage(selectedImage);
                    break;
                case e2DViewerImageTypes.Right:
                    if (model.HasImage(DataTagNames.RightRectified, index))
                        selectedImage = model.GetImage(DataTagNames.RightRectified, index);
                    else if (model.HasImage(DataTagNames.RightRaw, index))
                        selectedImage = model.GetImage(DataTagNames.RightRaw, index);
                    DrawImage(selectedImage);
                    break;
                case e2DViewerImageTypes.Colorized:
                    if (model.HasImage(DataTagNames.RGB888intensity, index))
                        selectedImage = model.GetImage(DataTagNames.RGB888intensity, index);
                    else if (model.HasImage(DataTagNames.UVWert, index))
                        selectedImage = model.GetImage(DataTagNames.UVWert, index);
                    DrawImage(selectedImage);
                    break;
                case e2DViewerImageTypes.CalibratedImage:
                    if (model.HasImage(DataTagNames.CalibratedImageRGB888, index))
                        selectedImage = model.GetImage(DataTagNames.CalibratedImageRGB888, index);
                    else if (model.HasImage(DataTagNames.CalibratedImageUVWert, index))
                        selectedImage = model.GetImage(DataTagNames.CalibratedImageUVWert, index);
                    DrawImage(selectedImage);
                    break;
            }

            // The frame counter and timestamp come from capture information when present.
            // Otherwise they come from the drawn image with a timestamp of 0, or, when nothing was
            // found, from the first tag in enum order that has an image.
            if (captureInfoModel != null)
            {
                _viewerControlService.ViewerControlModel.CurrentFrameCounter = captureInfoModel.FrameCounter;

                _viewerControlService.ViewerControlModel.CurrentTimeStamp = captureInfoModel.Timestamp;
            }
            else
            {
                if (selectedImage != null)
                {
                    _viewerControlService.ViewerControlModel.CurrentFrameCounter = selectedImage.FrameCounter;
                    _viewerControlService.ViewerControlModel.CurrentTimeStamp = 0;
                }
                else
                {
                    foreach (DataTagNames tn in Enum.GetValues(typeof(DataTagNames)))
                    {
                        selectedImage = model.GetImage(tn, index);
                        if (selectedImage is null)
                        {
                            continue;
                        }

                        _viewerControlService.ViewerControlModel.CurrentFrameCounter = selectedImage.FrameCounter;
                        _viewerControlService.ViewerControlModel.CurrentTimeStamp = 0;
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Shows a message instead of an image. In 2D it swaps the buffers, raises
        /// CameraDataChanged with the text set and clears the cursor readout; the pixels of the
        /// bitmap that becomes current are left as they were. In 3D it sends a DoubleBuffer3D that
        /// carries only the text.
        /// </summary>
        private void DrawText(string text)
        {
            if (_viewerControlService.ViewerControlModel.CurrentDimension == DimensionId.e2D)
            {
                _cameraSwap.Swap();
                _cameraSwap.InformationText = text;
                CameraDataChanged?.Invoke(_cameraSwap);
                PointModel currentPointModel = new PointModel
                {
                    //2D Coordinates
                    ImageCoordInvalid = true,

                    WorldCoordXInvalid = true,
                    WorldCoordYInvalid = true,
                    WorldCoordZInvalid = true,
                    DisparityInvalid = true,
                    GrayValueInvalid = true
                };
                _viewerControlService.ViewerControlModel.Current2DCoordinates = currentPointModel;

            }
            else if (_viewerControlService.ViewerControlModel.CurrentDimension == DimensionId.e3D)
            {
                // All data fields are null, so handlers can only show InformationText.
                var information = new DoubleBuffer3D
                {
                    DisparityData = null,
                    Transformation = null,
                    DisparityDescriptor = null,
                    InformationText = text
                };
                Data3DChanged?.Invoke(information, _viewerControlService.ViewerControlModel.MinValue3D, _viewerControlService.ViewerControlModel.MaxValue3D, _viewerControlService.ViewerControlModel.Current3DColorFormat);
            }
        }
        /// <summary>
        /// Turns 16-bit little-endian samples into an RGBA bitmap. It first updates the colour
        /// range for the format, then converts the user's bounds to raw units and colours each
        /// pixel. Finally it installs the pinned array into _cameraSwap.Current after a swap and
        /// raises CameraDataChanged.
        /// </summary>
        private void DrawDisparityImage(Image image)
        {
            if (image == null)
            {
                DrawText(string.Format(TranslateManager.Instance["Message_NoSuitableImageWithParam"], _viewerControlService.ViewerControlModel.Current2DImageFormat));
                return;
            }

            #region Detect min and max value

            if (_viewerControlService.ViewerControlModel.Current2DImageFormat == e2DViewerImageTypes.Disparity)     //Range of the Disparity Values
            {
                // Axis limits are scaled up by CoordinateScale into slider units; for example,
                // AxisMax 64 with scale 16 gives a limit of 1024.
                int tmpMin = (int)(image.AxisMin * image.CoordinateScale);
                int tmpMax = (int)(image.AxisMax * image.CoordinateScale);

                SetColorRange(tmpMin, tmpMax);
            }
            else if (_viewerControlService.ViewerControlModel.Current2DImageFormat == e2DViewerImageTypes.Amplitude) //Range of the Amplitude Values
            {
                int tmpMin = (int)(image.AxisMin * image.CoordinateScale);
                // The upper limit for Amplitude is fixed at 16384 slider units, whatever the
                // image's AxisMax.
                int tmpMax = 16384;
                SetColorRange(tmpMin, tmpMax);
            }
            else //Distance and VectorDistance
            {
                // Distance is the only other format Create2DImage sends here. It takes 0 to the
                // RangeCalibratedImageMax parameter when that parameter is set, and the image's
                // scaled axis range otherwise.
                var MaxCalibInt = _parameterService.GetParameter(eParameterSet.Current, ParameterId.RangeCalibratedImageMax);
                if (MaxCalibInt != null)
                    SetColorRange(0, int.Parse(MaxCalibInt.ToString()));
                else
                {
                    int tmpMin = (int)(image.AxisMin * image.CoordinateScale);
                    int tmpMax = (int)(image.AxisMax * image.CoordinateScale);
                    SetColorRange(tmpMin, tmpMax);
                }
            }

            #endregion

            float min;
            float max;

            // Converts the slider bounds back to raw sample units; for example, an upper bound of
            // 1024 with CoordinateScale 16 gives a max of 64.
            switch (_viewerControlService.ViewerControlModel.Current2DImageFormat)
            {
                case e2DViewerImageTypes.Amplitude:
                    min = _viewerControlService.ViewerControlModel.LowerValueAmplitude / (float)image.CoordinateScale;
                    max = _viewerControlService.ViewerControlModel.UpperValueAmplitude / (float)image.CoordinateScale;
                    break;
                case e2DViewerImageTypes.Disparity:
                    min = _viewerControlService.ViewerControlModel.LowerValueDisparity / (float)image.CoordinateScale;
                    max = _viewerControlService.ViewerControlModel.UpperValueDisparity / (float)image.CoordinateScale;
                    break;
                case e2DViewerImageTypes.Distance:
                    min = _viewerControlService.ViewerControlModel.LowerValueDistance / (float)image.CoordinateScale;
                    max = _viewerControlService.ViewerControlModel.UpperValueDistance / (float)image.CoordinateScale;
                    break;
                // Create2DImage sends only Amplitude, Disparity and Distance here, so this fixed 0
                // to 128 range applies only to other callers.
                default:
                    min = 0.0f;
                    max = 128;
                    break;
            }

            #region Initializing array for turbo-mode
            // Reallocated only when the source size changes, so frames of the same size refill the
            // same array.
            if (_disparityData.Length != image.Data.Length * 2)
            {
                _disparityData = null;
                _disparityData = new byte[image.Data.Length * 2];
            }
            #endregion

            #region color the image

            // Advances by 4 per pixel across the whole image, so output rows are packed at width*4
            // bytes to match _skImageInfo.RowBytes, while input rows advance by LinePitch.
            int dataIndex = 0; /* Index for selecting color value from _colorList */
            float range = max - min;

            for (int y = 0; y < image.Height; y++)
            {
                /* For each pixel */
                int xoffset = 0;
                int offset = y * image.LinePitch;

                for (int x = 0; x < image.Width; x++)
                {
                    // Low byte first; for example, bytes 0x34 then 0x12 give 0x1234 = 4660.
                    ushort value = (ushort)(image.Data[offset + xoffset] | (image.Data[offset + xoffset + 1] << 8));

                    #region CheckTurboMode

                    // Gray mode: invalid pixels get the fixed colour below, values at or below min
                    // are black, values at or above max are white, and values in between scale
                    // linearly. For example, min 100, max 300 and value 200 give 255*100/200 =
                    // 127.5, stored as 127.
                    if (_viewerControlService.ViewerControlModel.Current2DColorFormat == ColorFormatId.Gray)   //grayscale
                    {
                        if (value == (ushort)image.InvalidDataValue)    //is invalid pixel?
                        {
                            _disparityData[dataIndex++] = 237;     //R
                            _disparityData[dataIndex++] = 9;       //G
                            _disparityData[dataIndex++] = 144;    //B
                            _disparityData[dataIndex++] = 255;    //min-zero value
                        }
                        else
                        {
                            if (value <= min)                   //is pixel under the min-value
                            {
                                _disparityData[dataIndex++] = 0;     //R
                                _disparityData[dataIndex++] = 0;     //G
                                _disparityData[dataIndex++] = 0;     //B
                                _disparityData[dataIndex++] = 255;   //min-zero value
                            }
                            else if (value >= max)      //is pixel overshooting the max-value?
                            {
                                _disparityData[dataIndex++] = 255;
                                _disparityData[dataIndex++] = 255;
                                _disparityData[dataIndex++] = 255;
                                _disparityData[dataIndex++] = 255;  //min-zero value
                            }
                            else
                            {
                                var val = (byte)(255.0f * (value - min) / range);
                                _disparityData[dataIndex++] = val;
                                _disparityData[dataIndex++] = val;
                                _disparityData[dataIndex++] = val;
                                _disparityData[dataIndex++] = 255;
                            }
                        }
                    }
                    else
                    {
                        // Colour mode: invalid pixels become black, and every other value is
                        // placed on the five-stop gradient.
                        if (value == (ushort)image.InvalidDataValue)    //is invalid pixel?
                        {
                            _disparityData[dataIndex++] = 0;     //R
                            _disparityData[dataIndex++] = 0;     //G
                            _disparityData[dataIndex++] = 0;     //B
                            _disparityData[dataIndex++] = 255;    //min-zero value
                        }
                        else
                        {
                            double modifier = 0;
                            // A fraction of the bound span. When the bounds are equal, any value
                            // other than min gives plus or minus infinity, which lands on the last
                            // or first stop.
                            float val = (value - min) / range;    //get position between min & max

                            int colorId;
                            int colorId2;

                            // Equal bounds give 0 / 0 for a pixel on them, which counts as the lowest colour.
                            if (val <= 0.0f || float.IsNaN(val))
                                colorId = colorId2 = 0;
                            else if (val >= 1.0f)
                                colorId = colorId2 = (int)NumberOfColorIndizes;
                            else
                            {
                                // Here val is strictly between 0 and 1, so colorId is at most 3
                                // and colorId2 at most 4, the last index of _colorList. For
                                // example, min 100, max 300 and value 225 give 0.625*4 = 2.5,
                                // which means stop 2 (green), stop 3 (cyan) and a modifier of 0.5.
                                val *= NumberOfColorIndizes;
                                colorId = (int)val;
                                colorId2 = (colorId + 1);
                                modifier = val - colorId;
                            }

                            var r0 = _colorList[colorId].Red;
                            var g0 = _colorList[colorId].Green;
                            var b0 = _colorList[colorId].Blue;

                            var r1 = _colorList[colorId2].Red;
                            var g1 = _colorList[colorId2].Green;
                            var b1 = _colorList[colorId2].Blue;

                            // Linear blend between the two stops. In the example above this gives
                            // (0, 255, 127), halfway between green and cyan.
                            _disparityData[dataIndex++] = (byte)((r1 - r0) * modifier + r0);
                            _disparityData[dataIndex++] = (byte)((g1 - g0) * modifier + g0);
                            _disparityData[dataIndex++] = (byte)((b1 - b0) * modifier + b0);
                            _disparityData[dataIndex++] = 255;
                        }
                    }
                    #endregion

                    // Steps to the next 2-byte sample within the row.
                    xoffset += 2;
                }
            }

            #endregion

            #region Installing pixels and event

            // The array stays pinned until Skia calls the release delegate given to InstallPixels,
            // which frees the handle; the bitmap reads straight from _disparityData.
            GCHandle gc = GCHandle.Alloc(_disparityData, GCHandleType.Pinned);
            if (_skImageInfo.ColorType != SKColorType.Rgba8888 || image.Width != _skImageInfo.Width || image.Height != _skImageInfo.Height)
                _skImageInfo = new SKImageInfo(image.Width, image.Height, SKColorType.Rgba8888, SKAlphaType.Opaque);

            // Cleared so handlers do not show an earlier message over the new image.
            _cameraSwap.InformationText = string.Empty;
            // Brings the other bitmap to Current to take the new pixels. Swap returns without
            // swapping while the buffer's semaphore is held; in that case the pixels go into the
            // bitmap that was already current.
            _cameraSwap.Swap();
            var bmp = _cameraSwap.Current;
            try
            {
                // A false result raises no event, and the view stays on its earlier frame.
                var result = bmp.InstallPixels(_skImageInfo, gc.AddrOfPinnedObject(), _skImageInfo.RowBytes, delegate { gc.Free(); });
                if (result)    //write installed pixels to native memory
                    CameraDataChanged?.Invoke(_cameraSwap);

            }
            catch (OperationCanceledException) { }
            catch (Exception)
            {
            }
            #endregion
        }
        /// <summary>
        /// Installs the image's own data array, pinned, as a Gray8 bitmap without converting it.
        /// RowBytes equals the width, so the rows are read as tightly packed 8-bit pixels.
        /// </summary>
        private void DrawImage(Image image)
        {
            if (image == null)
            {
                DrawText(string.Format(TranslateManager.Instance["Message_NoSuitableImageWithParam"], _viewerControlService.ViewerControlModel.Current2DImageFormat));
                return;
            }

            int width = image.Width;
            int height = image.Height;

            // Pins the model's array itself, so the bitmap shows those bytes until Skia releases
            // them and the delegate frees the handle.
            GCHandle gc = GCHandle.Alloc(image.Data, GCHandleType.Pinned);
            if (_skImageInfo.ColorType != SKColorType.Gray8 || width != _skImageInfo.Width || height != _skImageInfo.Height)
                _skImageInfo = new SKImageInfo(width, height, SKColorType.Gray8, SKAlphaType.Opaque);

            _cameraSwap.InformationText = string.Empty;
            _cameraSwap.Swap();
            var bmp = _cameraSwap.Current;

            try
            {
                bool result = bmp.InstallPixels(_skImageInfo, gc.AddrOfPinnedObject(), _skImageInfo.RowBytes, delegate { gc.Free(); });

                if (result)    //write installed pixels to native memory
                    CameraDataChanged?.Invoke(_cameraSwap);
            }
            catch (OperationCanceledException) { }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Publishes the frame's value range as the Min/Max limits for the active view and pulls
        /// the lower bound into that range. For example, min 0 and max 1024 with a lower bound of
        /// 2000 set the lower bound to 1024. The upper bound is not clamped here. In 2D only
        /// Amplitude, Disparity and Distance are handled, and other formats return without any
        /// change.
        /// </summary>
        private void SetColorRange(int min, int max)
        {
            switch (_viewerControlService.ViewerControlModel.CurrentDimension)
            {
                case DimensionId.e2D:
                    {
                        switch (_viewerControlService.ViewerControlModel.Current2DImageFormat)
                        {
                            case e2DViewerImageTypes.Amplitude:
                                {
                                    if (_viewerControlService.ViewerControlModel.LowerValueAmplitude < min)
                                        _viewerControlService.ViewerControlModel.LowerValueAmplitude = min;

                                    if (_viewerControlService.ViewerControlModel.LowerValueAmplitude > max)
                                        _viewerControlService.ViewerControlModel.LowerValueAmplitude = max;


                                    _viewerControlService.ViewerControlModel.MinValueAmplitude = min;
                                    _viewerControlService.ViewerControlModel.MaxValueAmplitude = max;

                                    // Lower 0 with upper 1 is treated as a pair of bounds never
                                    // set, so both jump to the full range. For example, the first
                                    // Disparity frame with limits 0 to 1024 gives bounds 0 and
                                    // 1024.
                                    if (_viewerControlService.ViewerControlModel.LowerValueAmplitude == 0 && _viewerControlService.ViewerControlModel.UpperValueAmplitude == 1)
                                    {
                                        _viewerControlService.ViewerControlModel.LowerValueAmplitude = min;
                                        _viewerControlService.ViewerControlModel.UpperValueAmplitude = max;
                                    }
                                }
                                break;
                            case e2DViewerImageTypes.Disparity:
                                {
                                    if (_viewerControlService.ViewerControlModel.LowerValueDisparity < min)
                                        _viewerControlService.ViewerControlModel.LowerValueDisparity = min;

                                    if (_viewerControlService.ViewerControlModel.LowerValueDisparity > max)
                                        _viewerControlService.ViewerControlModel.LowerValueDisparity = max;

                                    _viewerControlService.ViewerControlModel.MinValueDisparity = min;
                                    _viewerControlService.ViewerControlModel.MaxValueDisparity = max;

                                    if (_viewerControlService.ViewerControlModel.LowerValueDisparity == 0 && _viewerControlService.ViewerControlModel.UpperValueDisparity == 1)
                                    {
                                        _viewerControlService.ViewerControlModel.LowerValueDisparity = min;
                                        _viewerControlService.ViewerControlModel.UpperValueDisparity = max;
                                    }
                                }
                                break;
                            case e2DViewerImageTypes.Distance:
                                {
                                    if (_viewerControlService.ViewerControlModel.LowerValueDistance < min)
                                        _viewerControlService.ViewerControlModel.LowerValueDistance = min;

                                    if (_viewerControlService.ViewerControlModel.LowerValueDistance > max)
                                        _viewerControlService.ViewerControlModel.LowerValueDistance = max;

                                    _viewerControlService.ViewerControlModel.MinValueDistance = min;
                                    _viewerControlService.ViewerControlModel.MaxValueDistance = max;

                                    if (_viewerControlService.ViewerControlModel.LowerValueDistance == 0 && _viewerControlService.ViewerControlModel.UpperValueDistance == 1)
                                    {
                                        _viewerControlService.ViewerControlModel.LowerValueDistance = min;
                                        _viewerControlService.ViewerControlModel.UpperValueDistance = max;
                                    }
                                }
                                break;
                            default:
                                {
                                    return;
                                }
                        }
                    }
                    break;

                // 3D uses one shared set of bounds for both disparity and calibrated data.
                case DimensionId.e3D:
                    {
                        if (_viewerControlService.ViewerControlModel.LowerValue3D < min)
                            _viewerControlService.ViewerControlModel.LowerValue3D = min;

                        if (_viewerControlService.ViewerControlModel.LowerValue3D > max)
                            _viewerControlService.ViewerControlModel.LowerValue3D = max;


                        _viewerControlService.ViewerControlModel.MinValue3D = min;
                        _viewerControlService.ViewerControlModel.MaxValue3D = max;

                        if (_viewerControlService.ViewerControlModel.LowerValue3D == 0 && _viewerControlService.ViewerControlModel.UpperValue3D == 1)
                        {
                            _viewerControlService.ViewerControlModel.LowerValue3D = min;
                            _viewerControlService.ViewerControlModel.UpperValue3D = max;
                        }

                    }
                    break;
            }
        }
        #endregion // Methods
    }
}
