using System;
using JALTETOR.Model.Models.Parameter;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Controls.ImageViewer.Controls.ImageBar.Controls
{
    /// <summary>
    /// Colour range tab of the image bar; its binding context is a ColorRangeViewModel. The scale
    /// bar follows the view model's ColorChanged event until Dispose.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ColorRangeView : ContentView, IDisposable
    {
        private ColorRangeViewModel _viewModel;

        public ColorRangeView()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            Dispose();
            _viewModel = BindingContext as ColorRangeViewModel;
            if (_viewModel != null)
                _viewModel.ColorChanged += OnColorChanged;
        }

        private void OnColorChanged(ColorFormatId colorFormat)
        {
            Device.BeginInvokeOnMainThread(() =>
                ScaleBar.Background = (Brush)Resources[colorFormat == ColorFormatId.Color ? "ColorScale" : "GrayScale"]);
        }

        public void Dispose()
        {
            if (_viewModel != null)
                _viewModel.ColorChanged -= OnColorChanged;
            _viewModel = null;
        }
    }
}
