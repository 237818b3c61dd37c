/*
 * Forwards the ImageDataViewModel of a CanvasViewModel binding context to both child views,
 * SkiaView and V3DView, so they share one image model, and disposes both children when this view
 * is disposed.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Controls.ImageViewer.Controls.Canvas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CanvasView : ContentView, IDisposable
    {
        private CanvasViewModel _viewModel;

        public CanvasView()
        {
            this.InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A context that is not a CanvasViewModel yields null here, and the children then keep
            // whatever contexts they had before.
            this._viewModel = this.BindingContext as CanvasViewModel;
            if (this._viewModel != null)
            {
                this.SkiaView.BindingContext = this._viewModel.ImageDataViewModel;
                this.V3DView.BindingContext = this._viewModel.ImageDataViewModel;
            }
        }

        public void Dispose()
        {
            this.SkiaView?.Dispose();
            this.V3DView?.Dispose();
        }
    }
}
