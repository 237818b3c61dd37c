/*
 * Compiled XAML page that passes its view model to the base page, then builds its markup.
 */
using JALTETOR.Pages.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Pages.FirmwareUpdate
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class FirmwareUpdatePage : BasePage
  {
    public FirmwareUpdatePage (FirmwareUpdatePageViewModel viewModel) : base (viewModel)
    {
      // Builds the controls declared in the paired XAML; the base constructor has already run.
      InitializeComponent();
    }
  }
}
