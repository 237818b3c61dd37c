/*
 * Compiled XAML page that takes its view model through the constructor and passes it to BasePage.
 */
using JALTETOR.Pages.Base;

using Xamarin.Forms.Xaml;

namespace JALTETOR.Pages.DeviceOverview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceOverviewPage : BasePage
    {
        public DeviceOverviewPage(DeviceOverviewPageViewModel viewModel) : base(viewModel)
        {
            // Builds the XAML-declared controls, after the base constructor has received the view
            // model.
            InitializeComponent();
        }
    }
}
