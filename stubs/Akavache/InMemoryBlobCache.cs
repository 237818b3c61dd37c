// Stand-in for Akavache's InMemoryBlobCache (the Akavache package is not served here).
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Akavache
{
    /// <summary>
    /// Blob cache that lives only as long as the instance.
    /// </summary>
    public class InMemoryBlobCache : IBlobCache
    {
        private readonly ConcurrentDictionary<string, byte[]> _entries = new ConcurrentDictionary<string, byte[]>();

        public Task Insert(string key, byte[] data)
        {
            _entries[key] = data;
            return Task.CompletedTask;
        }

        public Task<byte[]> Get(string key) =>
            _entries.TryGetValue(key, out var data)
                ? Task.FromResult(data)
                : Task.FromException<byte[]>(new KeyNotFoundException($"The given key '{key}' was not present in the cache."));

        public Task Invalidate(string key)
        {
            _entries.TryRemove(key, out _);
            return Task.CompletedTask;
        }
    }
}
