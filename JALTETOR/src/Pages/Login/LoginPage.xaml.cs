/*
 * Login page: hands its view model to the base page, then loads its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Pages.Login {
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class LoginPage : Base.BasePage{
		public LoginPage(LoginPageViewModel viewModel) : base(viewModel){
			InitializeComponent();
		}
	}
}
