/*
 * A Xamarin.Forms content view whose content is defined in its compiled XAML, with no code-behind
 * logic.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Controls.ImageViewer.Controls.ImageBar.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CursorInfoView: ContentView
    {
        public CursorInfoView()
        {
            // Builds the XAML-declared children, so named elements exist only after this call.
            InitializeComponent();
        }
    }
}
