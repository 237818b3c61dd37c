using System;
using JALTETOR.Model.Models.Parameter;
using JALTETOR.ViewModels;
using Xamarin.Forms;

namespace JALTETOR.Controls.v3DView
{
    /// <summary>
    /// The 3D surface of the image viewer. It relays the 3D events of its ImageDataViewModel
    /// (binding context) to the platform renderer (the WPF head's v3DViewViewRenderer), and the
    /// renderer's mouse clicks back to the view model.
    /// </summary>
    public class v3DView : View, IDisposable
    {
        private ImageDataViewModel _viewModel;

        public event Action<DoubleBuffer3D, float, float, ColorFormatId> ShowPointV3DViewWpf;
        public event Action<e3DCameraPosition> SetPositionWpf;
        public event Action<bool> SetVisibleWpf;

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            Dispose();
            _viewModel = BindingContext as ImageDataViewModel;
            if (_viewModel == null) return;
            _viewModel.Data3DChanged += OnData3DChanged;
            _viewModel.PositionChanged += OnPositionChanged;
            _viewModel.Data3DVisibleChanged += OnData3DVisibleChanged;
        }

        public void ViewerMouseClick() => _viewModel?.ViewerMouseClick();

        private void OnData3DChanged(DoubleBuffer3D data, float rangeMin, float rangeMax, ColorFormatId colorFormat) =>
            ShowPointV3DViewWpf?.Invoke(data, rangeMin, rangeMax, colorFormat);

        private void OnPositionChanged(e3DCameraPosition position) => SetPositionWpf?.Invoke(position);

        private void OnData3DVisibleChanged(bool visible) => SetVisibleWpf?.Invoke(visible);

        public void Dispose()
        {
            if (_viewModel == null) return;
            _viewModel.Data3DChanged -= OnData3DChanged;
            _viewModel.PositionChanged -= OnPositionChanged;
            _viewModel.Data3DVisibleChanged -= OnData3DVisibleChanged;
            _viewModel = null;
        }
    }
}
