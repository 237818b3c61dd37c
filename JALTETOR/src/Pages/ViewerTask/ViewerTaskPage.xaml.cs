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
        /// The page disposes its image viewer when it leaves the navigation for good (its parent is
        /// cleared); a page hidden under another one is shown again with a working viewer.
        /// </summary>
        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent == null) Dispose();
        }
        
        public void Dispose()
        {
            ImageViewerView?.Dispose();
        }
    }
}
