using Akavache;

namespace JALTETOR.Utils.Akavache.ContainerWrappers.Secure
{
    /// <summary>
    /// The persisted blob cache, under its own type so the container tells it from the in-memory one.
    /// </summary>
    public interface IAkavacheSecureBlobCache
    {
        IBlobCache BlobCache { get; }
    }

    public class AkavacheSecureBlobCache : IAkavacheSecureBlobCache
    {
        public AkavacheSecureBlobCache(IBlobCache blobCache) => BlobCache = blobCache;

        public IBlobCache BlobCache { get; }
    }
}
