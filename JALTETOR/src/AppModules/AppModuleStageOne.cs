/*
 * Registers with Autofac the app's infrastructure, pages, view models and helper services, each
 * with its own lifetime: SingleInstance entries share one object per container, the rest give a
 * new object per resolve. The data path is built from factory lambdas run at resolve time: a
 * ReadBuffer over the in-memory blob cache feeds AkavacheAppState together with the secure blob
 * cache, and XamarinFormsAppState wraps that singleton and is exposed as one shared object under
 * five interfaces. Because AkavacheAppState is a singleton, the per-resolve ReadBuffer it receives
 * is created once and kept. AllEnumValues<> is registered as an open generic, so any closed form
 * of it resolves.
 */
using System;
using System.Collections.Generic;
using Autofac;
using JALTETOR.Bootstrapping;
using JALTETOR.Controls.Header;
using JALTETOR.Controls.ImageViewer;
using JALTETOR.Controls.ImageViewer.Controls.Canvas;
using JALTETOR.Controls.ImageViewer.Controls.ControlBar;
using JALTETOR.Controls.ImageViewer.Controls.ImageBar;
using JALTETOR.Controls.ImageViewer.Controls.ImageBar.Controls;
using JALTETOR.Controls.ImageViewer.Controls.ImageBar.Controls.TimelineView;
using JALTETOR.Controls.ImageViewer.Controls.Sidebar;
using JALTETOR.Controls.IdentificationTags;
using JALTETOR.Controls.MainNavigation;
using JALTETOR.Controls.SubNavigation;
using JALTETOR.Model.AppModules;
using JALTETOR.Model.Models.Menu;
using JALTETOR.Model.Services;
using JALTETOR.Navigation;
using JALTETOR.Pages.AddDevice;
using JALTETOR.Pages.Base;
using JALTETOR.Pages.Dashboard;
using JALTETOR.Pages.DeviceInformation;
using JALTETOR.Pages.DeviceOverview;
using JALTETOR.Pages.DeviceOverview.Controls;
using JALTETOR.Pages.FactoryReset;
using JALTETOR.Pages.FirmwareUpdate;
using JALTETOR.Pages.Identification;
using JALTETOR.Pages.Legal;
using JALTETOR.Pages.Login;
using JALTETOR.Pages.NetworkSettings;
using JALTETOR.Pages.Software;
using JALTETOR.Pages.Splash;
using JALTETOR.Pages.TransferAll;
using JALTETOR.Pages.ViewerTask;
using JALTETOR.Pages.WizardStart;
using JALTETOR.Services.Settings;
using JALTETOR.Utils.Akavache;
using JALTETOR.Utils.Akavache.ContainerWrappers.Memory;
using JALTETOR.Utils.Akavache.ContainerWrappers.Secure;
using JALTETOR.Utils.AppState;
using JALTETOR.Utils.AppState.ReadBuffering;
using JALTETOR.Utils.Delay;
using JALTETOR.Utils.Exceptions.Handling;
using JALTETOR.Utils.Extensions.Enums;
using JALTETOR.Utils.Screen;
using JALTETOR.Utils.UI;
using JALTETOR.Utils.Xamarin.AppStateNS;
using JALTETOR.Utils.Xamarin.CurrentPageNS;
using JALTETOR.Utils.Xamarin.Files.Picking;
using JALTETOR.Utils.Xamarin.Files.Saving;
using JALTETOR.Utils.Xamarin.NavigationNS;
using JALTETOR.Utils.Xamarin.NavigationNS.Service;
using JALTETOR.Utils.Xamarin.Screen;
using JALTETOR.Utils.Xamarin.Threading.MainThreadNS;
using JALTETOR.ViewModels;
using Microsoft.Extensions.Logging;
using Serilog;
using Xamarin.Forms;

namespace JALTETOR.AppModules
{
    /// <summary>
    /// Autofac modile which registers items that do not need services
    /// </summary>
    public class AppModuleStageOne : Module
    {
        #region protected_methods

        /// <summary>
        /// Loads items for stage one
        /// </summary>
        /// <param name="builder">Container builder</param>
        protected override void Load(ContainerBuilder builder)
        {
            // Serilog message template; the named property _function_ is filled with "Load".
            Log.Information("{_function_}", "Load");

            // Exceptions
            builder.Register(context =>
                new UnhandledExceptionHandling(false, context.Resolve<ILogger<UnhandledExceptionHandling>>()))
                .As<IUnhandledExceptionHandling>().SingleInstance();

            // Delay
            builder.RegisterType<AsyncDelayer>().As<IAsyncDelayer>();

            // Navigation
            builder.RegisterType<NavigationService>().As<INavigationService>().SingleInstance();

            // Routing
            builder.RegisterType<Router>().As<IRouter>().SingleInstance();
        
            // XamarinThreading
            builder.RegisterType<BeginInvokeOnMainThreadService>().As<IBeginInvokeOnMainThreadService>()
                .SingleInstance();
        
            // Akavache
            builder.RegisterModule(new AkavacheModule());

            // Read Buffer
            builder
                .Register(context => new ReadBuffer(context.Resolve<IAkavacheInMemoryBlobCache>())).As<IReadBuffer>();

            // AppState
            builder.Register(
                    context => new AkavacheAppState(context.Resolve<IAkavacheSecureBlobCache>(),
                        context.Resolve<IReadBuffer>())).As<IAppState>()
                .SingleInstance();

            // XamarinFormsAppState
            builder.Register(context =>
                    new XamarinFormsAppState(context.Resolve<IAppState>(),
                        new List<string>())).As<IXamarinFormsAppState>()
                .As<IMutableCurrentPageProvider>().As<ICurrentPageProvider>().As<ICurrentPageChangedProvider>()
                .As<ICurrentNavigationProvider>()
                .SingleInstance();

            // App
            builder.RegisterType<App>().AsSelf();

            // Bootstrapper
            builder.RegisterType<Bootstrapper>().As<IBootstrapper>().SingleInstance();

            // ScreenProperties
            builder.RegisterType<ScreenProperties>().As<IScreenProperties>().SingleInstance();

            // AppModules
            builder.RegisterType<BasePageVMDependencies>().AsSelf().InstancePerDependency();
            // One MenuModel is shared by every consumer, so menu state set in one place is seen
            // everywhere.
            builder.RegisterType<MenuModel>().AsSelf().SingleInstance();
            // Splash page and view model get no ePage key, so they are reachable only by their
            // concrete types, with a new instance per resolve.
            builder.RegisterType<SplashPage>().AsSelf();
            builder.RegisterType<SplashPageViewModel>().AsSelf();
            // Adds the registrations of ModelModule to this same builder.
            builder.RegisterModule(new ModelModule());
            // The ePage key lets a lookup by enum value, such as ResolveKeyed or IIndex<ePage,
            // BasePage>, return a fresh AddDevicePage as BasePage; AsSelf is needed too, because a
            // keyed registration alone is not resolvable by its concrete type.
            builder.RegisterType<AddDevicePage>().InstancePerDependency().Keyed<BasePage>(ePage.AddDevicePage).AsSelf();
            // View models without a lifetime call use Autofac's default, a new instance each time
            // one is resolved.
            builder.RegisterType<AddDevicePageViewModel>().AsSelf();
            // Same pattern as above: each page type is keyed by its own ePage value, and two
            // registrations with one key would leave the last one winning.
            builder.RegisterType<DashboardPage>().InstancePerDependency().Keyed<BasePage>(ePage.DashboardPage).AsSelf();
            builder.RegisterType<DashboardPageViewModel>().AsSelf();
            builder.RegisterType<DeviceInformationPage>().InstancePerDependency().Keyed<BasePage>(ePage.DeviceInformationPage).AsSelf();
            builder.RegisterType<DeviceInformationPageViewModel>().AsSelf();
            builder.RegisterType<DeviceOverviewPage>().InstancePerDependency().Keyed<BasePage>(ePage.DeviceOverviewPage).AsSelf();
            builder.RegisterType<DeviceOverviewPageViewModel>().AsSelf();
            builder.RegisterType<FactoryResetPage>().InstancePerDependency().Keyed<BasePage>(ePage.FactoryResetPage).AsSelf();
            builder.RegisterType<FactoryResetPageViewModel>().AsSelf();
            builder.RegisterType<FirmwareUpdatePage>().InstancePerDependency().Keyed<BasePage>(ePage.FirmwareUpdatePage).AsSelf();
            builder.RegisterType<FirmwareUpdatePageViewModel>().AsSelf();
            builder.RegisterType<IdentificationPage>().InstancePerDependency().Keyed<BasePage>(ePage.IdentificationPage).AsSelf();
            builder.RegisterType<IdentificationPageViewModel>().AsSelf();
            builder.RegisterType<LegalPage>().InstancePerDependency().Keyed<BasePage>(ePage.LegalPage).AsSelf();
            builder.RegisterType<LegalPageViewModel>().AsSelf();
            // Unlike the other pages, LoginPage is a singleton: every lookup by ePage.LoginPage
            // returns the same page object, so anything it holds persists across navigation.
            builder.RegisterType<LoginPage>().SingleInstance().Keyed<BasePage>(ePage.LoginPage).AsSelf();
            // Its view model is also a singleton, so login state kept there outlives any single
            // visit to the page.
            builder.RegisterType<LoginPageViewModel>().SingleInstance().AsSelf();
            builder.RegisterType<NetworkSettingsPage>().InstancePerDependency().Keyed<BasePage>(ePage.NetworkSettingsPage).AsSelf();
            // The page is created anew each time, but every resolve of this view model returns the
            // same instance, so settings entered earlier remain on later visits.
            builder.RegisterType<NetworkSettingsPageViewModel>().SingleInstance().AsSelf();
            builder.RegisterType<SoftwarePage>().InstancePerDependency().Keyed<BasePage>(ePage.SoftwarePage).AsSelf();
            builder.RegisterType<SoftwarePageViewModel>().AsSelf();
            builder.RegisterType<TransferAllPage>().InstancePerDependency().Keyed<BasePage>(ePage.TransferAllPage).AsSelf();
            builder.RegisterType<TransferAllPageViewModel>().AsSelf();
            builder.RegisterType<ViewerTaskPage>().InstancePerDependency().Keyed<BasePage>(ePage.ViewerTaskPage).AsSelf();
            builder.RegisterType<ViewerTaskPageViewModel>().AsSelf();
            builder.RegisterType<WizardStartPage>().InstancePerDependency().Keyed<BasePage>(ePage.WizardStartPage).AsSelf();
            builder.RegisterType<WizardStartPageViewModel>().AsSelf();

            // Controls
            builder.RegisterType<CanvasViewModel>().AsSelf();
            // Shared across the image viewer: one ColorRangeViewModel serves every consumer, so a
            // range changed through one control is seen by all others.
            builder.RegisterType<ColorRangeViewModel>().AsSelf().SingleInstance();
            builder.RegisterType<ControlBarViewModel>().AsSelf();
            // One cursor info instance is shared in the same way, whatever control reads or
            // updates it.
            builder.RegisterType<CursorInfoViewModel>().AsSelf().SingleInstance();
            // Per-resolve entries such as this get a fresh object for each consumer and keep no
            // state between them.
            builder.RegisterType<DeviceViewModel>().AsSelf();
            builder.RegisterType<IdentificationTagsViewModel>().AsSelf();
            builder.RegisterType<ImageBarViewModel>().AsSelf();
            // Single shared image data instance, so all viewer parts resolving it work on the same
            // data.
            builder.RegisterType<ImageDataViewModel>().AsSelf().SingleInstance();
            builder.RegisterType<ImageViewerViewModel>().AsSelf();
            builder.RegisterType<JobViewModel>().AsSelf();
            builder.RegisterType<TemplateViewModel>().AsSelf();
            // One header view model for the whole app.
            builder.RegisterType<HeaderViewModel>().AsSelf().SingleInstance();
            builder.RegisterType<MainNavigationViewModel>().AsSelf();
            builder.RegisterType<ParameterViewModel>().AsSelf();
            builder.RegisterType<SidebarViewModel>().AsSelf();
            builder.RegisterType<SubNavigationViewModel>().AsSelf();
            // Singleton timeline; the other control view models in this block are created per
            // resolve.
            builder.RegisterType<TimelineViewModel>().AsSelf().SingleInstance();

            // Settings
            builder.RegisterType<SettingsService>().As<ISettingsService>();

            // Enums
            builder.RegisterGeneric(typeof(AllEnumValues<>)).As(typeof(AllEnumValues<>));

            // Files
            builder.RegisterType<FilePicking>().As<IFilePicking>().InstancePerDependency();
            // Like FilePicking, each consumer gets its own FileSave instance.
            builder.RegisterType<FileSave>().As<IFileSave>().InstancePerDependency();
        }
        #endregion
    }
}
