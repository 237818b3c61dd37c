using System.Collections.Generic;
using System.Threading.Tasks;
using Akavache;

namespace JALTETOR.Utils.Akavache
{
    internal static class BlobCacheExtensions
    {
        /// <summary>The object stored under the key; found is false when there is none.</summary>
        public static async Task<(bool found, T value)> TryGetObject<T>(this IBlobCache cache, string key)
        {
            try
            {
                return (true, await cache.GetObject<T>(key));
            }
            catch (KeyNotFoundException)
            {
                return (false, default);
            }
        }
    }
}
