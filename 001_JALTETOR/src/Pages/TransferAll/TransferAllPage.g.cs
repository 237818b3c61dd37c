#pragma warning disable
namespace JALTETOR.Pages.TransferAll {
    
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Pages\\TransferAll\\TransferAllPage.xaml")]
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class TransferAllPage : global::JALTETOR.Pages.Base.BasePage {
        public TransferAllPage(TransferAllPageViewModel viewModel) : 
                base(viewModel) {
            this.InitializeComponent();
        }
    }
}
#pragma warning restore
