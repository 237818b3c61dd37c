// Stand-in for Akavache's JsonSerializationMixin object extensions (the Akavache package is not served here).
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Akavache
{
    public static class JsonSerializationMixin
    {
        public static Task InsertObject<T>(this IBlobCache blobCache, string key, T value) =>
            blobCache.Insert(key, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value)));

        /// <summary>Throws KeyNotFoundException when nothing is stored under the key.</summary>
        public static async Task<T> GetObject<T>(this IBlobCache blobCache, string key) =>
            JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(await blobCache.Get(key)));

        public static Task InvalidateObject<T>(this IBlobCache blobCache, string key) => blobCache.Invalidate(key);
    }
}
