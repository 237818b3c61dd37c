using Akavache;
using Autofac;
using JALTETOR.Utils.Akavache.ContainerWrappers.Memory;
using JALTETOR.Utils.Akavache.ContainerWrappers.Secure;

namespace JALTETOR.Utils.Akavache
{
    /// <summary>
    /// Registers the in-memory blob cache and the secure one, persisted under the user's app-data folder.
    /// </summary>
    public class AkavacheModule : Module
    {
        private const string ApplicationName = "JALTETOR";

        protected override void Load(ContainerBuilder builder)
        {
            builder.Register(_ => new AkavacheInMemoryBlobCache(new InMemoryBlobCache()))
                .As<IAkavacheInMemoryBlobCache>().SingleInstance();
            builder.Register(_ => new AkavacheSecureBlobCache(
                    new PersistentBlobCache(PersistentBlobCache.DefaultFilePath(ApplicationName, "secret"))))
                .As<IAkavacheSecureBlobCache>().SingleInstance();
        }
    }
}
