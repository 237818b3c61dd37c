/*
 * Mirrors the viewer control model's current dimension into two flags for a canvas view:
 * DataIsActive for 3D and CameraIsActive for 2D. OnAppearing starts the nested image data view
 * model, subscribes to the control model's change events and sets both flags. OnDisappearing stops
 * it and unsubscribes, so the two calls must be paired.
 */
using Microsoft.Extensions.Logging;
using System;
using System.ComponentModel;
using JALTETOR.Model.Services;
using JALTETOR.ViewModels;
using JALTETOR.Model.Models.Parameter;

namespace JALTETOR.Controls.ImageViewer.Controls.Canvas
{
    public class CanvasViewModel : BaseViewModel
    {
        #region Public Fields
        /// <summary>
        /// Built once from the injected factory in the constructor, then given every appearing and
        /// disappearing call.
        /// </summary>
        public readonly ImageDataViewModel ImageDataViewModel;
        #endregion

        #region Public Properties
        public bool DataIsActive
        {
            get => _dataIsActive;
            set
            {
                // Equal values return early, so no change notification is raised when nothing
                // changed.
                if (_dataIsActive == value) return;
                _dataIsActive = value;
                OnPropertyChanged();
            }
        }
        public bool CameraIsActive
        {
            get => _cameraIsActive;
            set
            {
                if (_cameraIsActive == value) return;
                _cameraIsActive = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Private Fields
        private bool _dataIsActive;
        private bool _cameraIsActive;
        private readonly ILogger<CanvasViewModel> _logger;
        private readonly IViewerControlService _viewerControlService;
        #endregion

        #region Public Constructors
        public CanvasViewModel(
            Func<ImageDataViewModel> imageDataViewModel,
            IViewerControlService viewerControlService,
            ILogger<CanvasViewModel> logger = null)
        {
            _logger = logger;
            ImageDataViewModel = imageDataViewModel.Invoke();
            _viewerControlService = viewerControlService;
        }
        #endregion

        #region Public Methods
        public void OnAppearing()
        {
            _logger?.LogDebug("[{_function_}] - Enter", nameof(OnAppearing));
                   
            ImageDataViewModel.OnAppearing();
            // Each call adds another subscription, so two OnAppearing calls without an
            // OnDisappearing make the handler run twice per change.
            _viewerControlService.ViewerControlModel.PropertyChanged += _viewerControlModel_PropertyChanged;
            // The flags are set here because the handler only reacts to later changes; 3D gives
            // DataIsActive true and CameraIsActive false, and a value that is neither 2D nor 3D
            // leaves both false.
            this.DataIsActive = _viewerControlService.ViewerControlModel.CurrentDimension == DimensionId.e3D;
            this.CameraIsActive = _viewerControlService.ViewerControlModel.CurrentDimension == DimensionId.e2D;
            RaisePropertyChanged(() => DataIsActive);
            RaisePropertyChanged(() => CameraIsActive);
          
            
            _logger?.LogDebug("[{_function_}] - Exit", nameof(OnAppearing));
        }
        public void OnDisappearing()
        {
            _logger?.LogDebug("[{_function_}] - Enter", nameof(OnDisappearing));

            ImageDataViewModel.OnDisappearing();
            // After unsubscribing, dimension changes no longer update this instance's flags.
            _viewerControlService.ViewerControlModel.PropertyChanged -= _viewerControlModel_PropertyChanged;
            _logger?.LogDebug("[{_function_}] - Exit", nameof(OnDisappearing));
        }

        private void _viewerControlModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only CurrentDimension changes matter; other property names are ignored.
            if (e.PropertyName == nameof(_viewerControlService.ViewerControlModel.CurrentDimension))
            {
                this.DataIsActive = _viewerControlService.ViewerControlModel.CurrentDimension == DimensionId.e3D;
                this.CameraIsActive = _viewerControlService.ViewerControlModel.CurrentDimension == DimensionId.e2D;
                RaisePropertyChanged(() => DataIsActive);
                RaisePropertyChanged(() => CameraIsActive);
            }
        }
        #endregion
    }
}
