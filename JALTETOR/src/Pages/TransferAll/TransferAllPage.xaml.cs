/*
 * Builds the transfer-all page from its compiled XAML and passes the supplied view model to the
 * base page.
 */
using JALTETOR.Pages.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Pages.TransferAll
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransferAllPage : BasePage
    {
        public TransferAllPage(TransferAllPageViewModel viewModel) : 
                base(viewModel) {
            // Runs after the base constructor has received the view model.
            this.InitializeComponent();
        }
    }
}
