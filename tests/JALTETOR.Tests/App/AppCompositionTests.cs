/*
 * Builds the application's container in the two stages that startup uses and checks that
 * everything in it resolves. The stage-zero container only turns an empty list of config files
 * into an IConfiguration, and that configuration is then registered by hand next to the stage-one
 * module, together with a null logger factory and a generic logger. The test then resolves the
 * App, every page and view-model type from the app assembly that the container registers, and
 * every keyed page. Each one must come back as the expected type.
 */
using System;
using System.Linq;
using Autofac;
using HeadlessHost;
using JALTETOR.AppModules;
using JALTETOR.Model.Models;
using JALTETOR.Model.Models.Device;
using JALTETOR.Model.Models.Parameter;
using JALTETOR.Model.Services;
using JALTETOR.Pages.Base;
using JALTETOR.Tests.Controls;
using JALTETOR.Utils.Config;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace JALTETOR.Tests.App
{
    /// <summary>The app composed as its start does it: stage zero builds the configuration, stage one the container, plus logging.</summary>
    public class AppCompositionTests
    {
        [Fact]
        public void EveryPageAndViewModelOfStageOneResolvesAndEachPageLoadsItsXaml()
        {
            // This setup comes before any resolve, because resolving App and the pages creates
            // Forms elements.
            TestPlatformServices.EnsureSet();
            DependencyService.Register<ISystemResourcesProvider, HeadlessSystemResourcesProvider>();
            IConfiguration configuration;
            var stageZero = new ContainerBuilder();
            stageZero.RegisterModule<AppModuleStageZero>();
            // The stage-zero container is disposed as soon as the configuration exists, and only
            // that IConfiguration object is carried into stage one.
            using (var container = stageZero.Build())
                configuration = container.Resolve<IConfigCreator>().Create(Array.Empty<ConfigFile>());
            var builder = new ContainerBuilder();
            builder.RegisterModule<AppModuleStageOne>();
            // Stage one gets its configuration and logging here by hand; without them, any
            // stage-one component that depends on them could not be built.
            builder.RegisterInstance(configuration).As<IConfiguration>();
            builder.RegisterInstance(NullLoggerFactory.Instance).As<ILoggerFactory>();
            // The open generic Logger<> serves ILogger<T> for any T, so each component gets its
            // own typed logger built on the null factory.
            builder.RegisterGeneric(typeof(Logger<>)).As(typeof(ILogger<>));
            using var app = builder.Build();

            // App.xaml's resources (the pages' styles) load first, as at the start.
            Assert.IsType<NavigationPage>(app.Resolve<global::JALTETOR.App>().MainPage);
            // Per-item view models (device cards, parameters) get their item as their factories pass it.
            var items = new[] { TypedParameter.From(new DeviceModel("Sensor", "SR3D_STEREO", DeviceStatus.Ok, "", "", "", "127.0.0.1", "", "")),
                TypedParameter.From(new ParameterModel(new LORVINOR.VsxDriver.Parameter(), eParameterSet.Current, "")) };
            // Collects the concrete types behind every registration from the app assembly that are
            // pages or whose names end in ViewModel; Distinct drops a type registered more than
            // once, for example once by type and once under a key.
            var appTypes = app.ComponentRegistry.Registrations.Select(r => r.Activator.LimitType)
                .Where(t => t.Assembly == typeof(global::JALTETOR.App).Assembly && (t.IsSubclassOf(typeof(Page)) || t.Name.EndsWith("ViewModel")))
                .Distinct().ToList();
            // Both typed parameters are offered to every resolve, and Autofac passes one only
            // where a constructor takes that type, so types that need no item simply ignore them.
            Assert.All(appTypes, t => Assert.IsType(t, app.Resolve(t, items)));
            // Every ePage value except Undefined must be keyed to a BasePage whose class name
            // equals the enum name, so a value X must give a class named X.
            foreach (var page in Enum.GetValues<ePage>().Where(p => p != ePage.Undefined))
                Assert.Equal(page.ToString(), app.ResolveKeyed<BasePage>(page).GetType().Name);
        }
    }
}
