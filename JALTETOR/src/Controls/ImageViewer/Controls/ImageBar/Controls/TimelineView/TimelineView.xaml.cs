using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Controls.ImageViewer.Controls.ImageBar.Controls.TimelineView
{
    /// <summary>
    /// Timeline bar of the image viewer; its binding context is a TimelineViewModel.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimelineView : ContentView
    {
        public TimelineView()
        {
            InitializeComponent();
        }
    }
}
