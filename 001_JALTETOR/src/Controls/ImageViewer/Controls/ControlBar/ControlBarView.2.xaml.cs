using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Controls.ImageViewer.Controls.ControlBar
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class ControlBarView : ContentView
    {
        public ControlBarView ()
        {
            // Builds the XAML-defined layout; named elements stay null until this runs.
            InitializeComponent ();
        }
    }
}
