/*
 * Dashboard page code-behind that takes its view model through the constructor and hands it to the
 * base constructor.
 */
using Xamarin.Forms.Xaml;

namespace JALTETOR.Pages.Dashboard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardPage
    {
        public DashboardPage(DashboardPageViewModel viewModel) : base(viewModel)
        {
            // Builds the controls declared in the page's XAML, which the attribute above compiles
            // at build time.
            InitializeComponent();
        }
    }
}
