/*
 * Code-behind of the legal page; it builds the XAML and hands the view model to BasePage.
 */
using JALTETOR.Pages.Base;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Pages.Legal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LegalPage : BasePage
    {
        public LegalPage(LegalPageViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();
        }
    }
}
