// Stand-in for Akavache's IBlobCache (the Akavache package is not served here); Task-based instead of IObservable.
using System.Threading.Tasks;

namespace Akavache
{
    /// <summary>
    /// A key/value store of byte arrays.
    /// </summary>
    public interface IBlobCache
    {
        Task Insert(string key, byte[] data);

        /// <summary>Throws KeyNotFoundException when nothing is stored under the key.</summary>
        Task<byte[]> Get(string key);

        Task Invalidate(string key);
    }
}
