/*
 * Layers the read buffer over the secure blob cache. Writes and invalidations go to the cache
 * first and then to the buffer. Reads try the buffer, fall back to the cache, and copy any cache
 * hit into the buffer, so the next read of that key stops at the buffer.
 */
using System;
using System.Threading.Tasks;
using Akavache;
using JALTETOR.Utils.Akavache.ContainerWrappers.Secure;
using JALTETOR.Utils.AppState;
using JALTETOR.Utils.AppState.ReadBuffering;
using JALTETOR.Utils.UnitNS;

namespace JALTETOR.Utils.Akavache
{
    /// <summary>
    /// App state in the secure (persisted) blob cache; reads go through the read buffer first.
    /// </summary>
    public class AkavacheAppState : IAppState
    {
        private readonly IBlobCache _cache;
        private readonly IReadBuffer _readBuffer;

        public AkavacheAppState(IAkavacheSecureBlobCache secureBlobCache, IReadBuffer readBuffer)
        {
            _cache = secureBlobCache.BlobCache;
            _readBuffer = readBuffer;
        }

        public async Task<Unit> PutObject<T>(string key, T value)
        {
            await _cache.InsertObject(key, value);
            await _readBuffer.Put(key, value);
            return Unit.Default;
        }

        /// <summary>
        /// A miss in both stores yields default(T), the value TryGetObject pairs with found false.
        /// </summary>
        public async Task<T> GetObject<T>(string key) => (await TryGet<T>(key)).value;

        public async Task<T> GetOrFetchObject<T>(string key, Func<Task<T>> fetch)
        {
            var (found, value) = await TryGet<T>(key);
            // The found flag decides, not a null check, so a stored null or default value is
            // returned without calling fetch.
            if (found) return value;
            var fetched = await fetch();
            // Stored through PutObject, so the fetched value lands in both the cache and the
            // buffer.
            await PutObject(key, fetched);
            return fetched;
        }

        public async Task<Unit> InvalidateObject<T>(string key)
        {
            await _cache.InvalidateObject<T>(key);
            await _readBuffer.Invalidate(key);
            return Unit.Default;
        }

        private async Task<(bool found, T value)> TryGet<T>(string key)
        {
            var buffered = await _readBuffer.TryGet<T>(key);
            if (buffered.found) return buffered;
            var stored = await _cache.TryGetObject<T>(key);
            if (stored.found) await _readBuffer.Put(key, stored.value);
            return stored;
        }
    }
}
