/*
 * Drives camera acquisition and per-page viewer settings by writing trigger, output-mode and
 * illumination parameters in the Current set and by starting or stopping reading on the camera
 * service. SetPageSpecificSettings sets the view model's fields, applies page-specific parameters,
 * subscribes to trigger parameter models and ends in Play. ResetPageSpecificSettings pauses,
 * copies the changed parameters back from the Setup set and unsubscribes, so it is meant to follow
 * a matching Set call for the same page. The _isSnapshot flag is shared between the snapshot and
 * single-trigger sequences and the two change handlers. The handlers return early while it is set,
 * so the trigger writes made during those sequences neither restart reading nor recompute
 * Selftrigger.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using JALTETOR.Model.Models.Device;
using JALTETOR.Model.Models.Parameter;
using JALTETOR.Model.Services;
using JALTETOR.Utils.UnitNS;
using Microsoft.Extensions.Logging;

namespace JALTETOR.Model.Models.ViewerControl
{
    public class ViewerControlService : IViewerControlService
    {
        #region Fields

        private readonly IParameterService _parameterService;
        private readonly ICameraService _cameraService;

        /// <summary>
        /// Fetched on first need in SetPageSpecificSettings and then kept across pages. It stays
        /// null if the parameter service returns no model for the parameter.
        /// </summary>
        private ParameterModel _triggerSourceModel;
        private ParameterModel _triggerEnabledModel;
        private ILogger<ViewerControlService> _logger;

        /// <summary>
        /// True only while SetGrabberMode(Snapshot) or TriggerSingleContainer runs its trigger
        /// sequence. Both change handlers return at once while it is set.
        /// </summary>
        private bool _isSnapshot;

        #endregion

        #region C'tor

        public ViewerControlService(IParameterService parameterService, ICameraService cameraService, ILogger<ViewerControlService> logger)
        {
            _parameterService = parameterService;
            _cameraService = cameraService;
            _logger = logger;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Created once for the service's lifetime. The methods below rewrite its fields rather
        /// than replace the instance.
        /// </summary>
        public ViewerControlModel ViewerControlModel { get; } = new ViewerControlModel();

        #endregion

        #region Events

        private void TriggerSourceModel_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Keeps Selftrigger in line with the trigger source whenever the source value changes
            // while a page is active. The snapshot switches the source itself and keeps
            // Selftrigger off until it restores it.
            if (_isSnapshot)
                return;

            // Notifications about any other property of the model are ignored; only a new Value
            // recomputes Selftrigger.
            if (args.PropertyName == nameof(ParameterModel.Value))
            {
                // Compares text forms, so a change to Software turns Selftrigger on and a change
                // to Line1 turns it off.
                _cameraService.Selftrigger = _triggerSourceModel.Value.ToString() ==
                                             TriggerSourceId.Software.ToString();
            }
        }
        /// <summary>
        /// Mirrors the TriggerEnabled parameter into acquisition: true starts reading and shows
        /// Play, false stops reading and shows Pause. It is attached only while the Developer page
        /// is set up.
        /// </summary>
        private void TriggerEnableModel_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (_isSnapshot)
                return;

            if (args.PropertyName == nameof(ParameterModel.Value))
            {
                // The value is unboxed directly, so Value must hold a bool when this runs.
                if ((bool)_triggerEnabledModel.Value)
                {
                    // Reads the source through the parameter service instead of
                    // _triggerSourceModel. A missing parameter gives null through the ?. operator,
                    // so the comparison is false and Selftrigger is turned off.
                    _cameraService.Selftrigger = _parameterService.GetParameter(eParameterSet.Current, ParameterId.TriggerSource)?.ToString() == TriggerSourceId.Software.ToString();
                    _cameraService.StartReading();
                    ViewerControlModel.CurrentGrabberMode = GrabberMode.Play;
                }
                else
                {
                    _cameraService.StopReading();
                    ViewerControlModel.CurrentGrabberMode = GrabberMode.Pause;
                }
            }
        }
        
        #endregion

        #region Methods
        
        /// <summary>
        /// Records the requested mode on the view model first and then applies it. ExternalTrigger
        /// only records the mode and touches neither the camera nor the parameters.
        /// </summary>
        public void SetGrabberMode(GrabberMode grabberMode)
        {
            ViewerControlModel.CurrentGrabberMode = grabberMode;
            switch (grabberMode)
            {
                case GrabberMode.Play:
                    _cameraService.Selftrigger = _parameterService.GetParameter(eParameterSet.Current, ParameterId.TriggerSource)?.ToString() == TriggerSourceId.Software.ToString();
                    _cameraService.StartReading();
                    // When the Developer handler is attached, this write can reach
                    // TriggerEnableModel_PropertyChanged, which starts reading and sets Play a
                    // second time unless _isSnapshot is set.
                    _parameterService.SetParameterSync(eParameterSet.Current, ParameterId.TriggerEnabled, true);
                    break;
                case GrabberMode.Pause:
                    _cameraService.StopReading();
                    _parameterService.SetParameterSync(eParameterSet.Current, ParameterId.TriggerEnabled, false);
                    break;
                case GrabberMode.Snapshot:
                    // Selftrigger is saved and forced off, and reading is stopped, before any
                    // trigger parameter changes; the saved value is put back only at the end of
                    // the sequence.
                    var oldSelftrigger = _cameraService.Selftrigger;
                    _cameraService.Selftrigger = false;
                    _cameraService.StopReading();

                    // Set before the parameter writes below, so both handlers ignore the
                    // TriggerEnabled and TriggerSource changes the snapshot makes.
                    _isSnapshot = true;

                    _parameterService.SetParameterSync(eParameterSet.Current, ParameterId.TriggerEnabled, false);
                    // The current source is kept so it can be written back after the single frame.
                    // For example, a Line1 source is switched to Software for the shot and then
                    // returned to Line1.
                    var triggerMode = _parameterService.GetParameter(eParameterSet.Current, ParameterId.TriggerSource);
                    _parameterService.SetParameterSync(eParameterSet.Current, ParameterId.TriggerSource, TriggerSourceId.Software);
                    _parameterService.SetParameterSync(eParameterSet.Current, ParameterId.TriggerEnabled, true);

                    // The read is requested, with 2000 as its argument, before the software
                    // trigger command is written. Triggering is then disabled again.
                    _cameraService.ReadSingleContainer(2000);
                    _parameterService.SetParameterSync(eParameterSet.Current, ParameterId.TriggerSoftware, 1);
                    _parameterService.SetParameterSync(eParameterSet.Current, ParameterId.TriggerEnabled, false);

                    // The saved source is restored while _isSnapshot is still set, so the source
                    // handler does not recompute Selftrigger from it; the saved Selftrigger is
                    // applied directly afterwards.
                    _parameterService.SetParameterSync(eParameterSet.Current, ParameterId.TriggerSource, triggerMode);

                    _isSnapshot = false;

                    _cameraService.Selftrigger = oldSelftrigger;
                    break;
                case GrabberMode.ExternalTrigger:
                    break;
            }
        }

        /// <summary>
        /// Fires one trigger through the given command parameter while acquisition is paused, and
        /// returns the bool produced by the camera service's awaitable single read. Play is resumed
        /// only if it was the mode before the call.
        /// </summary>
        public bool TriggerSingleContainer(ParameterId triggerCommand)
        {
            var oldSelftrigger = _cameraService.Selftrigger;
            var oldGrabberMode = ViewerControlModel.CurrentGrabberMode;

            _cameraService.Selftrigger = false;
            
            // Set before pausing, so the TriggerEnabled write inside SetGrabberMode(Pause) is
            // ignored by the Developer handler and reading is not restarted.
            _isSnapshot = true;
            SetGrabberMode(GrabberMode.Pause);

            // The read task is started, with 1000 as its argument, before the command is written,
            // so it is already pending when the trigger fires.
            var triggerTask = _cameraService.ReadSingleContainerAwaitable(1000);
            _parameterService.SetParameterSync(eParameterSet.Current, triggerCommand, 1);

            // Blocks the calling thread until the read task completes; an exception from the task
            // surfaces here.
            var result = triggerTask.Result;

            _isSnapshot = false;

            _cameraService.Selftrigger = oldSelftrigger;

            // Only Play is resumed. If the earlier mode was Snapshot or ExternalTrigger, the view
            // model stays at the Pause set above.
            if (oldGrabberMode == GrabberMode.Play)
                SetGrabberMode(GrabberMode.Play);

            return result;
        }


        /// <summary>
        /// Writes the software trigger command only when the current source reads back as Software.
        /// A failed read or any other source returns without writing anything.
        /// </summary>
        public async Task<Unit> SendSoftwareTrigger()
        {
            var triggerMode = _parameterService.GetParameter<TriggerSourceId>(eParameterSet.Current, ParameterId.TriggerSource);

            if (!triggerMode.success)
                return Unit.Default;

            if (triggerMode.value == TriggerSourceId.Software)
                await _parameterService.SetParameter(eParameterSet.Current, ParameterId.TriggerSoftware, 1);

            return Unit.Default;
        }


        /// <summary>
        /// Called when a page opens. It sets sensor-based and page-based viewer defaults, writes
        /// page-specific parameters into the Current set, attaches the change handlers and always
        /// finishes by switching to Play.
        /// </summary>
        public void SetPageSpecificSettings(eTaskId pageName, DeviceModel.Sensortype sensortype)
        {
            // This is the sensor default for the 2D image, and a page case below can override it.
            // For example, DeviceInformation on a stereo sensor ends with Left instead of
            // Disparity.
            if (sensortype == DeviceModel.Sensortype.SR3D_STEREO)
                ViewerControlModel.Current2DImageFormat = e2DViewerImageTypes.Disparity;
            else if (sensortype == DeviceModel.Sensortype.SR3D_TOF)
                ViewerControlModel.Current2DImageFormat = e2DViewerImageTypes.Distance;

            if (_triggerSourceModel == null)
                _triggerSourceModel = _parameterService.GetParameterModel(eParameterSet.Current, ParameterId.TriggerSource);

            // A handler is added on every call and ResetPageSpecificSettings removes one. Set and
            // Reset calls therefore need to be paired to keep a single handler attached.
            if (_triggerSourceModel != null)
                _triggerSourceModel.PropertyChanged += TriggerSourceModel_PropertyChanged;

            ViewerControlModel.Current2DColorFormat = ColorFormatId.Color;
            ViewerControlModel.Current3DCameraPosition = e3DCameraPosition.Move;
            ViewerControlModel.Current3DColorFormat = ColorFormatId.Color;
            // Cleared for every page; SetTrigger, and SetupCamera on a TOF sensor, turn it back
            // on.
            ViewerControlModel.DisableDataControl = false;
            switch (pageName)
            {
                case eTaskId.DeviceInformation:
                    ViewerControlModel.CurrentDimension = DimensionId.e2D;
                    if (sensortype == DeviceModel.Sensortype.SR3D_STEREO)
                    {
                        _parameterService.SetParameterSync(eParameterSet.Current, ParameterId.OutputMode, OutputModeId.LeftRectified);
                        _parameterService.SetParameterSync(eParameterSet.Current, ParameterId.Illumination, IlluminationId.Onboard); 
                        ViewerControlModel.Current2DImageFormat = e2DViewerImageTypes.Left;
                    }
                    else if (sensortype == DeviceModel.Sensortype.SR3D_TOF)
                    {
                        _parameterService.SetParameterSync(eParameterSet.Current, ParameterId.OutputMode,OutputModeId.DistAmp);
                        ViewerControlModel.Current2DImageFormat = e2DViewerImageTypes.Amplitude;
                    }
                    var triggerMode =
                        _parameterService.GetParameter<TriggerSourceId>(eParameterSet.Current,
                            ParameterId.TriggerSource);

                    if (!triggerMode.success)
                        break;

                    // Only Line1 is changed to Software; other sources are left as they are.
                    // ResetPageSpecificSettings copies the Setup value of TriggerSource back for
                    // this page.
                    if (triggerMode.value == TriggerSourceId.Line1)
                        _parameterService.SetParameterSync(eParameterSet.Current, ParameterId.TriggerSource, TriggerSourceId.Software);
                    break;

                case eTaskId.Developer:
                    ViewerControlModel.CurrentDimension = DimensionId.e3D;
                    // TriggerEnabled is watched only on the Developer page; on other pages,
                    // changes to it neither start nor stop reading.
                    if (_triggerEnabledModel == null)
                        _triggerEnabledModel =
                            _parameterService.GetParameterModel(eParameterSet.Current, ParameterId.TriggerEnabled);

                    if (_triggerEnabledModel != null)
                        _triggerEnabledModel.PropertyChanged += TriggerEnableModel_PropertyChanged;
                    break;

                case eTaskId.Measurement:
                    ViewerControlModel.CurrentDimension = DimensionId.e3D;
                    _parameterService.SetParameterSync(eParameterSet.Current, ParameterId.OutputMode, OutputModeId.CalibratedABC_Grid);
                    break;

                case eTaskId.Filter:
                    ViewerControlModel.CurrentDimension = DimensionId.e3D;
                    _parameterService.SetParameterSync(eParameterSet.Current, ParameterId.OutputMode, OutputModeId.CalibratedABC_Grid);
                    break;

                case eTaskId.SetTrigger:
                    ViewerControlModel.CurrentDimension = DimensionId.e2D;
                    ViewerControlModel.DisableDataControl = true;

                    if (sensortype == DeviceModel.Sensortype.SR3D_STEREO)
                    {
                        _parameterService.SetParameterSync(eParameterSet.Current, ParameterId.OutputMode, OutputModeId.DisparityCAndRectified);
                        _parameterService.SetParameterSync(eParameterSet.Current, ParameterId.Illumination, IlluminationId.Onboard);
                        ViewerControlModel.Current2DImageFormat = e2DViewerImageTypes.Left;
                    }
                    else if (sensortype == DeviceModel.Sensortype.SR3D_TOF)
                    {
                        _parameterService.SetParameterSync(eParameterSet.Current, ParameterId.OutputMode, OutputModeId.CalibratedC_Amp);
                    }
                        
                    break;

                case eTaskId.SetupCamera:
                    ViewerControlModel.CurrentDimension = DimensionId.e2D;
                    // The stereo output mode and projector illumination are written whatever the
                    // sensor type; for TOF, data control is also disabled.
                    ViewerControlModel.Current2DImageFormat = e2DViewerImageTypes.Disparity;
                    if (sensortype == DeviceModel.Sensortype.SR3D_TOF)
                        ViewerControlModel.DisableDataControl = true;
                    _parameterService.SetParameterSync(eParameterSet.Current, ParameterId.OutputMode, OutputModeId.DisparityCAndRectified);
                    _parameterService.SetParameterSync(eParameterSet.Current, ParameterId.Illumination, IlluminationId.Projector);
                    break;

                case eTaskId.ImproveData:
                    ViewerControlModel.CurrentDimension = DimensionId.e3D;
                    if (sensortype == DeviceModel.Sensortype.SR3D_STEREO)
                        _parameterService.SetParameterSync(eParameterSet.Current, ParameterId.OutputMode, OutputModeId.DisparityCAndRectified);
                    else if (sensortype == DeviceModel.Sensortype.SR3D_TOF)
                        _parameterService.SetParameterSync(eParameterSet.Current, ParameterId.OutputMode, OutputModeId.DistAmp);
                    break;

                case eTaskId.OutputFormat:
                    break;

                case eTaskId.CheckResults:
                    ViewerControlModel.CurrentDimension = DimensionId.e2D;
                    break;

                case eTaskId.AdjustCamera:
                    break;

                case eTaskId.Show3DData:
                    break;

                case eTaskId.SetUpSubline2:
                    break;

                case eTaskId.SelectJob:
                    break;

                case eTaskId.SetViewport:
                    break;
            }
            
            // Runs for every page, including pages whose case does nothing. With the Developer
            // handler attached, its TriggerEnabled write also reaches
            // TriggerEnableModel_PropertyChanged.
            SetGrabberMode(GrabberMode.Play);
        }

        /// <summary>
        /// Pauses before restoring parameters. Each case then copies back from the Setup set the
        /// parameters that SetPageSpecificSettings changed for that page; for example,
        /// DeviceInformation restores OutputMode, TriggerSource and, on a stereo sensor,
        /// Illumination.
        /// </summary>
        public void ResetPageSpecificSettings(eTaskId pageName, DeviceModel.Sensortype sensortype)
        {
            SetGrabberMode(GrabberMode.Pause);            

            switch (pageName)
            {
                case eTaskId.DeviceInformation:
                    _parameterService.CopyParameterSync(eParameterSet.Setup, eParameterSet.Current, ParameterId.OutputMode);
                    _parameterService.CopyParameterSync(eParameterSet.Setup, eParameterSet.Current, ParameterId.TriggerSource);
                    if (sensortype == DeviceModel.Sensortype.SR3D_STEREO)
                        _parameterService.CopyParameterSync(eParameterSet.Setup, eParameterSet.Current, ParameterId.Illumination);
                    break;
                case eTaskId.Developer:
                    break;
                case eTaskId.Measurement:
                    _parameterService.CopyParameterSync(eParameterSet.Setup, eParameterSet.Current, ParameterId.OutputMode);
                    break;
                case eTaskId.Filter:
                    _parameterService.CopyParameterSync(eParameterSet.Setup, eParameterSet.Current, ParameterId.OutputMode);
                    break;
                case eTaskId.SetTrigger:
                    _parameterService.CopyParameterSync(eParameterSet.Setup, eParameterSet.Current, ParameterId.OutputMode);
                    if (sensortype == DeviceModel.Sensortype.SR3D_STEREO)
                        _parameterService.CopyParameterSync(eParameterSet.Setup, eParameterSet.Current, ParameterId.Illumination);
                    break;
                case eTaskId.SetupCamera:
                    _parameterService.CopyParameterSync(eParameterSet.Setup, eParameterSet.Current, ParameterId.OutputMode);
                    _parameterService.CopyParameterSync(eParameterSet.Setup, eParameterSet.Current, ParameterId.Illumination);
                    break;
                case eTaskId.ImproveData:
                    _parameterService.CopyParameterSync(eParameterSet.Setup, eParameterSet.Current, ParameterId.OutputMode);
                    break;
                case eTaskId.OutputFormat:
                    break;
                case eTaskId.CheckResults:
                    break;
                case eTaskId.AdjustCamera:
                    break;
                case eTaskId.Show3DData:
                    break;
                case eTaskId.SetUpSubline2:
                    break;
                case eTaskId.SelectJob:
                    break;
                case eTaskId.SetViewport:
                    break;
            }

            // The handlers are removed only after the pause, so the pause's TriggerEnabled write
            // still reaches the Developer handler. The cached models stay assigned for later
            // pages.
            if (_triggerSourceModel != null)
                _triggerSourceModel.PropertyChanged -= TriggerSourceModel_PropertyChanged;

            if (_triggerEnabledModel != null)
                _triggerEnabledModel.PropertyChanged -= TriggerEnableModel_PropertyChanged;
        }
        #endregion
    }
}
