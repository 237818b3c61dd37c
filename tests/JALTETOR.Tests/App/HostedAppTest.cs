using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Autofac;
using JALTETOR.Model.Services;
using JALTETOR.Tests.Driver;
using Xamarin.Forms;
using Xunit;

namespace JALTETOR.Tests.App
{
    /// <summary>
    /// The app started as its headless start does it (the host's composition, the real container and pages) on freshly reset
    /// simulated sensors, with the persisted app state in a folder of its own.
    /// </summary>
    [Collection(DriverCollection.Name)]
    public abstract class HostedAppTest : SimulatedSensorTest, IDisposable
    {
        protected readonly StringWriter Output = new StringWriter();
        protected HeadlessHost.Host Host;

        static HostedAppTest()
        {
            // Each app started here keeps pool threads waiting for images after it is closed (a real run starts one app):
            // enough threads so that the later apps' work is not held up behind them.
            ThreadPool.SetMinThreads(128, 128);
        }

        protected HostedAppTest()
        {
            var appData = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), $"jaltetor-app-{Guid.NewGuid():N}")).FullName;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", appData);
            Start();
        }

        protected void Start()
        {
            Host = HeadlessHost.Host.Start(null, TextWriter.Synchronized(Output));
            Assert.True(Host.WaitIdle());
        }

        /// <summary>Runs a command as typed at the headless start, then waits until the app is idle.</summary>
        protected string Do(string line)
        {
            Host.Execute(line);
            Assert.True(Host.WaitIdle());
            return Host.Render();
        }

        /// <summary>Shows the task's page as its tile or menu item does, then waits until the app is idle.</summary>
        protected string Show(eTaskId task)
        {
            Host.RunOnMainThread(() => { _ = Host.Container.Resolve<IRouter>().GoPageDown(task); });
            Assert.True(Host.WaitIdle());
            return Host.Render();
        }

        protected string PageName => Host.CurrentPage.GetType().Name;

        protected static IEnumerable<Element> Descendants(Element element) =>
            element.LogicalChildren.SelectMany(child => new[] { child }.Concat(Descendants(child)));

        /// <summary>The value the sensor at ipAddress holds for the parameter, read over a connection of its own.</summary>
        protected static object SensorValue(string ipAddress, string parameterId)
        {
            using var driver = Connect(ipAddress).Result;
            return Value(driver, parameterId).Result;
        }

        public new void Dispose()
        {
            Host.Dispose();
            base.Dispose();
        }
    }
}
