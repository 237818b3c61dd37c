/*
 * Xamarin.Forms page that passes its view model to the base page, then builds its compiled XAML
 * layout.
 */
using JALTETOR.Pages.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Pages.AddDevice
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddDevicePage : BasePage
    {
        public AddDevicePage(AddDevicePageViewModel viewModel) : base(viewModel)
        {
            // Builds the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
