/*
 * Follows the ImageDataViewModel set as binding context and, each time it raises
 * CameraDataChanged, stores the delivered buffer in PaintImageBuffer and requests a redraw. The
 * subscription moves with each binding context change and is removed on Dispose.
 */
using System;
using System.Diagnostics;
using JALTETOR.ViewModels;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace JALTETOR.Controls.Skia
{
    /// <summary>   
    /// A SKCanvasView that repaints whenever the camera data of its view model changes. 
    /// </summary>
    class SKRenderView : SKCanvasView,IDisposable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private DoubleBuffer2D _paintImageBuffer;
        private ImageDataViewModel _viewModel;
        
        public DoubleBuffer2D PaintImageBuffer {
            get => _paintImageBuffer;
            set {
                // Setting the same buffer again raises no property change.
                if (Equals(_paintImageBuffer, value)) return;
                _paintImageBuffer = value;
                OnPropertyChanged();
            }
        }

        protected override void OnBindingContextChanged() {
            base.OnBindingContextChanged();
            // The old view model is unhooked first, so a replaced context stops driving repaints
            // and handlers are never attached twice.
            if (_viewModel != null) {
                _viewModel.CameraDataChanged -= _viewModel_CameraDataChanged;
            }

            _viewModel = BindingContext as ImageDataViewModel;
            if (_viewModel != null) _viewModel.CameraDataChanged += _viewModel_CameraDataChanged;
        }

        private void _viewModel_CameraDataChanged(DoubleBuffer2D dataBuffer) {
            PaintImageBuffer = dataBuffer;
            // The redraw is queued on the main thread, so the event can be raised from any thread.
            Device.BeginInvokeOnMainThread(InvalidateSurface);
        }
        public void Dispose() {
            // The buffer belongs to the shared ImageDataViewModel, so it is only let go here.
            PaintImageBuffer = null;
            if (_viewModel != null) _viewModel.CameraDataChanged -= _viewModel_CameraDataChanged;
        }
    }
}
