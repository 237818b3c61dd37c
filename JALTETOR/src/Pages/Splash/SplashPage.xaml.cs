using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Pages.Splash
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SplashPage : ContentPage
    {
        private readonly SplashPageViewModel _viewModel;

        public SplashPage(SplashPageViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
        }

        /// <summary>
        /// Starts the app (settings, services) and then leaves for the first page.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await _viewModel.OnAppearing();
        }
    }
}
