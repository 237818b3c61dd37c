/*
 * Sets up the app: registers unhandled-exception handling, loads the XAML, and shows the splash
 * page inside a navigation stack. From start, it records each appearing content page, other than
 * popups, as the current page, and it disconnects all devices when the app sleeps.
 */
using JALTETOR.Model.Services;
using JALTETOR.Pages.Splash;
using JALTETOR.Utils.Exceptions.Handling;
using JALTETOR.Utils.Xamarin.CurrentPageNS;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace JALTETOR {
    public partial class App : Application {
        private readonly IRouter _router;
        private readonly IDeviceManagerService _deviceService;
        private readonly IMutableCurrentPageProvider _mutableCurrentPageProvider;

        public App(IDeviceManagerService deviceService, IMutableCurrentPageProvider mutableCurrentPageProvider, IUnhandledExceptionHandling unhandledExceptionHandling,
                IRouter router, SplashPage splashPage) {
            // Runs first so that exceptions thrown during component initialization are also
            // handled.
            unhandledExceptionHandling.RegisterIfNotAlreadyRegistered();

            InitializeComponent();

            _router = router;
            _deviceService = deviceService;
            _mutableCurrentPageProvider = mutableCurrentPageProvider;

            MainPage = new NavigationPage(splashPage);
        }

        protected override void OnSleep() {
            _deviceService.DisconnectAll();
            base.OnSleep();
        }

        protected override void OnStart() {
            Current.PageAppearing += CurrentOnPageAppearing;
        }

        private void CurrentOnPageAppearing(object sender, Page page) {
            // Popup pages are content pages too, so they are excluded here, leaving the page
            // beneath them recorded as current.
            if (page is ContentPage contentPage && !(page is PopupPage)) {
                _mutableCurrentPageProvider.SetCurrentContentPage(contentPage);
            }
        }
    }
}
