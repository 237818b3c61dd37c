/*
 * Xamarin.Forms page with compiled XAML that hands its injected view model to the base page.
 */
using JALTETOR.Pages.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Pages.WizardStart
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WizardStartPage : BasePage
    {
        public WizardStartPage(WizardStartPageViewModel viewModel) : base(viewModel)
        {
            // Builds the XAML-defined controls, after the base constructor has taken the view
            // model.
            InitializeComponent();
        }
    }
}
