/*
 * Xamarin.Forms page with build-time compiled XAML; it passes its injected view model to the base
 * page and loads its controls.
 */
using JALTETOR.Pages.Base;
using Microsoft.Extensions.Logging;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Pages.FactoryReset
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FactoryResetPage : BasePage
    {
        public FactoryResetPage(FactoryResetPageViewModel viewModel) : base(viewModel)
        {
            // The base constructor has already run, so base setup comes before the XAML controls
            // are built.
            InitializeComponent();
        }
    }
}
