/*
 * Content view whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Controls.ImageViewer.Controls.Sidebar
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SidebarView : ContentView
    {
        public SidebarView()
        {
            // Builds the XAML-defined child elements before anything can use them.
            InitializeComponent();
        }
    }
}
