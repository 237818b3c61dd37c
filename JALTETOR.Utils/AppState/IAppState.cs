using System;
using System.Threading.Tasks;
using JALTETOR.Utils.UnitNS;

namespace JALTETOR.Utils.AppState
{
    /// <summary>
    /// Keyed application state that outlives the process.
    /// </summary>
    public interface IAppState
    {
        Task<Unit> PutObject<T>(string key, T value);

        /// <summary>Returns default(T) when nothing is stored under the key.</summary>
        Task<T> GetObject<T>(string key);

        /// <summary>Returns the stored value, or fetches, stores and returns it when missing.</summary>
        Task<T> GetOrFetchObject<T>(string key, Func<Task<T>> fetch);

        Task<Unit> InvalidateObject<T>(string key);
    }
}
