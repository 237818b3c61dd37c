using System;
using JALTETOR.Controls.ImageViewer;
using JALTETOR.Pages.Base;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Pages.ViewerTask
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewerTaskPage : BasePage, IDisposable
    {
        public ViewerTaskPage(ViewerTaskPageViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// The page disposes its image viewer whenever it disappears, so it is not meant to be
        /// shown again once hidden.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Dispose();
        }
        
        public void Dispose()
        {
            ImageViewerView?.Dispose();
        }
    }
}
