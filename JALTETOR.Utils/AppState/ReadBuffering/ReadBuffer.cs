using System.Threading.Tasks;
using Akavache;
using JALTETOR.Utils.Akavache;
using JALTETOR.Utils.Akavache.ContainerWrappers.Memory;

namespace JALTETOR.Utils.AppState.ReadBuffering
{
    /// <summary>
    /// Keeps the values read from or written to the app state in memory, so a repeated read does
    /// not reach the persisted store.
    /// </summary>
    public interface IReadBuffer
    {
        Task<(bool found, T value)> TryGet<T>(string key);
        Task Put<T>(string key, T value);
        Task Invalidate(string key);
    }

    public class ReadBuffer : IReadBuffer
    {
        private readonly IBlobCache _cache;

        public ReadBuffer(IAkavacheInMemoryBlobCache inMemoryBlobCache)
        {
            _cache = inMemoryBlobCache.BlobCache;
        }

        public Task<(bool found, T value)> TryGet<T>(string key) => _cache.TryGetObject<T>(key);

        public Task Put<T>(string key, T value) => _cache.InsertObject(key, value);

        public Task Invalidate(string key) => _cache.Invalidate(key);
    }
}
