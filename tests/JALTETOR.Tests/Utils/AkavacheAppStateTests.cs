using System;
using System.Threading.Tasks;
using Autofac;
using JALTETOR.Utils.Akavache;
using JALTETOR.Utils.Akavache.ContainerWrappers.Memory;
using JALTETOR.Utils.Akavache.ContainerWrappers.Secure;
using JALTETOR.Utils.AppState;
using JALTETOR.Utils.AppState.ReadBuffering;
using Xunit;

namespace JALTETOR.Tests.Utils
{
    public class AkavacheAppStateTests
    {
        // Registered as AppModuleStageOne registers the app state.
        private static IContainer BuildContainer()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule(new AkavacheModule());
            builder.Register(c => new ReadBuffer(c.Resolve<IAkavacheInMemoryBlobCache>())).As<IReadBuffer>();
            builder.Register(c => new AkavacheAppState(c.Resolve<IAkavacheSecureBlobCache>(), c.Resolve<IReadBuffer>()))
                .As<IAppState>().SingleInstance();
            return builder.Build();
        }

        [Fact]
        public async Task ValueIsKeptAcrossContainersUntilInvalidated()
        {
            var key = "JALTETOR.Tests_" + Guid.NewGuid();
            using (var first = BuildContainer())
                await first.Resolve<IAppState>().PutObject(key, "/tmp/last");

            using (var second = BuildContainer())
            {
                var appState = second.Resolve<IAppState>();
                Assert.Equal("/tmp/last", await appState.GetObject<string>(key));
                await appState.InvalidateObject<string>(key);
            }

            using (var third = BuildContainer())
            {
                var appState = third.Resolve<IAppState>();
                Assert.Null(await appState.GetObject<string>(key));
                Assert.Equal("fetched", await appState.GetOrFetchObject(key, () => Task.FromResult("fetched")));
                Assert.Equal("fetched", await appState.GetObject<string>(key));
                await appState.InvalidateObject<string>(key);
            }
        }
    }
}
