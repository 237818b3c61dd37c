/*
 * XAML page code-behind whose view model comes through the constructor and goes to the base page.
 */
using Xamarin.Forms.Xaml;

namespace JALTETOR.Pages.NetworkSettings
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NetworkSettingsPage : JALTETOR.Pages.Base.BasePage
	{
		public NetworkSettingsPage(NetworkSettingsPageViewModel viewModel) : base(viewModel)
		{
			// Runs after the base constructor, so the view model is passed on first.
			InitializeComponent();
		}
	}
}
