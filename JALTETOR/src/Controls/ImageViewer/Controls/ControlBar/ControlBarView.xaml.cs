/*
 * Code-behind for a Xamarin.Forms view whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Controls.ImageViewer.Controls.ControlBar
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ControlBarView : ContentView
    {
        public ControlBarView()
        {
            // Loads the XAML-declared children; they don't exist until this returns.
            InitializeComponent();
        }
    }
}
