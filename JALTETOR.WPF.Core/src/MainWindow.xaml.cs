/*
 * Starts the WPF app in two container stages. A short-lived stage-zero container only creates the
 * configuration from the config files. The main container then gets that configuration, a
 * Serilog-backed logger factory and generic ILogger registrations. After that, Forms is
 * initialized and the resolved App is loaded.
 */
using Autofac;
using JALTETOR.Helper;
using JALTETOR.Utils.Config;
using JALTETOR.WPF.Core.AppModules;
using JALTETOR.WPF.Core.ConfigNS;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Serilog;
using Serilog.Extensions.Logging;
using Xamarin.Forms;
using Xamarin.Forms.Platform.WPF;

namespace JALTETOR.WPF.Core
{
    /// <summary>
    /// The main window: composes the app (configuration, container, logging) and loads it into Forms.
    /// </summary>
    public partial class MainWindow : FormsApplicationPage
    {
        public MainWindow()
        {
            InitializeComponent();

            // AppModuleStageOne.Load logs through the static logger, so it is set up first.
            Log.Logger = new LoggerConfiguration().MinimumLevel.Debug().WriteTo.Debug().CreateLogger();

            IConfiguration configuration;
            var stageZeroBuilder = new ContainerBuilder();
            stageZeroBuilder.RegisterModule<WpfAppModuleStageZero>();
            // The stage-zero container is disposed as soon as the configuration exists.
            using (var stageZero = stageZeroBuilder.Build())
                configuration = stageZero.Resolve<IConfigCreator>().Create(Config.ConfigFiles);
            // Set before the App is resolved and loaded, so AppSettings markup extensions read the
            // built configuration.
            AppSettingsExtension.Configuration = configuration;

            var builder = new ContainerBuilder();
            builder.RegisterModule<WpfAppModuleStageOne>();
            builder.RegisterInstance(configuration).As<IConfiguration>();
            builder.RegisterInstance(new SerilogLoggerFactory(Log.Logger)).As<ILoggerFactory>();
            // Each ILogger<T> resolves to one shared Logger<T>, which writes through the
            // registered Serilog factory.
            builder.RegisterGeneric(typeof(Logger<>)).As(typeof(ILogger<>)).SingleInstance();
            var container = builder.Build();

            Forms.Init();
            LoadApplication(container.Resolve<global::JALTETOR.App>());
        }
    }
}
