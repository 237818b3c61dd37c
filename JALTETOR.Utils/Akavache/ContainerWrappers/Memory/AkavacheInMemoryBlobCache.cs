using Akavache;

namespace JALTETOR.Utils.Akavache.ContainerWrappers.Memory
{
    /// <summary>
    /// The in-memory blob cache, under its own type so the container tells it from the secure one.
    /// </summary>
    public interface IAkavacheInMemoryBlobCache
    {
        IBlobCache BlobCache { get; }
    }

    public class AkavacheInMemoryBlobCache : IAkavacheInMemoryBlobCache
    {
        public AkavacheInMemoryBlobCache(IBlobCache blobCache) => BlobCache = blobCache;

        public IBlobCache BlobCache { get; }
    }
}
