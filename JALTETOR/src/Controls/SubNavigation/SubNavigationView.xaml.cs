/*
 * Code-behind for a Xamarin.Forms content view built from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Controls.SubNavigation
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SubNavigationView : ContentView
	{
		public SubNavigationView()
		{
			// Builds the XAML-defined children, so named elements exist only after this call.
			InitializeComponent();
		}
	}
}
