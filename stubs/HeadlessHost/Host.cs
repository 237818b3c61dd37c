// Stand-in for the Xamarin.Forms platform head (the WPF head's MainWindow): composes the app in the same order as
// MainWindow, with AppModuleStageZero/One, a log file and the console's file picker/saver, and loads it into the
// headless platform. Tests start the app the same way.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Autofac;
using JALTETOR;
using JALTETOR.AppModules;
using JALTETOR.Helper;
using JALTETOR.Utils.Config;
using JALTETOR.Utils.Xamarin.Files.Picking;
using JALTETOR.Utils.Xamarin.Files.Saving;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Serilog;
using Serilog.Extensions.Logging;

namespace HeadlessHost
{
    public class Host : HeadlessSession
    {
        private static bool _formsLogForwarded;

        private Host(TextWriter output) : base(output)
        {
        }

        /// <summary>Where the app's log goes (the console shows the pages).</summary>
        public static string LogFile { get; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JALTETOR", "Logs", "HeadlessHost.log");

        public IContainer Container { get; private set; }

        /// <summary>
        /// Composes and starts the app, printing its pages to output. Commands are read from input on a
        /// thread of their own until quit or its end; with no input, drive the session with Execute.
        /// </summary>
        public static Host Start(TextReader input, TextWriter output)
        {
            var host = new Host(output);
            host.MainThread.Faulted += exception => Serilog.Log.Error(exception, "Unhandled on the main thread");
            try
            {
                host.Compose();
                host.Load(() => host.Container.Resolve<App>());
            }
            catch (Exception exception)
            {
                Serilog.Log.Fatal(exception, "Start");
                host.Dispose();
                throw;
            }
            if (input != null) new Thread(() => host.RunInput(input)) { IsBackground = true, Name = "Input" }.Start();
            return host;
        }

        private static IReadOnlyList<ConfigFile> ConfigFiles => new List<ConfigFile>
        {
            // The WPF head's own appsettings.json, embedded here too.
            new ConfigFileFromResources(typeof(Host).Assembly, "HeadlessHost.ConfigFiles.appsettings.json"),
        };

        private void Compose()
        {
            // AppModuleStageOne.Load logs through the static logger, so it is set up first.
            Log.Logger = new LoggerConfiguration().MinimumLevel.Debug().WriteTo.File(LogFile, shared: true).CreateLogger();
            if (!_formsLogForwarded)
            {
                Xamarin.Forms.Internals.Log.Listeners.Add(new Xamarin.Forms.Internals.DelegateLogListener((category, message) =>
                    Serilog.Log.Warning("Xamarin.Forms {category}: {message}", category, message)));
                _formsLogForwarded = true;
            }

            IConfiguration configuration;
            var stageZeroBuilder = new ContainerBuilder();
            stageZeroBuilder.RegisterModule<AppModuleStageZero>();
            using (var stageZero = stageZeroBuilder.Build())
                configuration = stageZero.Resolve<IConfigCreator>().Create(ConfigFiles);
            AppSettingsExtension.Configuration = configuration;

            var builder = new ContainerBuilder();
            builder.RegisterModule<AppModuleStageOne>();
            builder.RegisterInstance(configuration).As<IConfiguration>();
            builder.RegisterInstance(new SerilogLoggerFactory(Serilog.Log.Logger)).As<ILoggerFactory>();
            builder.RegisterGeneric(typeof(Logger<>)).As(typeof(ILogger<>)).SingleInstance();
            // Registered after the module, so the host's dialogs win over the module's.
            builder.RegisterInstance(new ConsoleFilePicking(this)).As<IFilePicking>();
            builder.RegisterInstance(new ConsoleFileSave(this)).As<IFileSave>();
            Container = builder.Build();
        }

        public override void Dispose()
        {
            base.Dispose();
            Container?.Dispose();
            Serilog.Log.CloseAndFlush();
        }
    }
}
