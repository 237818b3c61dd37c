// Stand-in for Akavache's persistent (SQLite) blob cache (the Akavache package is not served here):
// the entries are kept in one JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Akavache
{
    /// <summary>
    /// Blob cache kept in a file. Every call reads the file, so instances on the same file (also
    /// in later runs) see each other's entries.
    /// </summary>
    public class PersistentBlobCache : IBlobCache
    {
        private static readonly object FileLock = new object();
        private readonly string _filePath;

        public PersistentBlobCache(string filePath)
        {
            _filePath = filePath;
        }

        /// <summary>
        /// The file of the cache named <paramref name="name"/> of an application, under the user's
        /// app-data folder.
        /// </summary>
        public static string DefaultFilePath(string applicationName, string name) =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData,
                Environment.SpecialFolderOption.Create), applicationName, "BlobCache", name + ".db");

        public Task Insert(string key, byte[] data)
        {
            Change(entries => entries[key] = data);
            return Task.CompletedTask;
        }

        public Task<byte[]> Get(string key)
        {
            lock (FileLock)
            {
                return Read().TryGetValue(key, out var data)
                    ? Task.FromResult(data)
                    : Task.FromException<byte[]>(new KeyNotFoundException($"The given key '{key}' was not present in the cache."));
            }
        }

        public Task Invalidate(string key)
        {
            Change(entries => entries.Remove(key));
            return Task.CompletedTask;
        }

        private void Change(Action<Dictionary<string, byte[]>> change)
        {
            lock (FileLock)
            {
                var entries = Read();
                change(entries);
                Directory.CreateDirectory(Path.GetDirectoryName(_filePath));
                var tempPath = _filePath + ".tmp";
                File.WriteAllText(tempPath, JsonConvert.SerializeObject(entries));
                File.Move(tempPath, _filePath, true);
            }
        }

        private Dictionary<string, byte[]> Read() =>
            File.Exists(_filePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, byte[]>>(File.ReadAllText(_filePath)) ?? new Dictionary<string, byte[]>()
                : new Dictionary<string, byte[]>();
    }
}
