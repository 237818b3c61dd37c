/*
 * Code-behind that loads this content view's layout from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Pages.DeviceOverview.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardView : ContentView
    {
        public CardView()
        {
            // Must run first so that elements declared in XAML exist.
            InitializeComponent();
        }
    }
}
