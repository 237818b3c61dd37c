/*
 * Opens every config file in input order and returns the streams as a list.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JALTETOR.Utils.Config;

namespace JALTETOR.Utils.Files.Opening
{
    public interface IMultiFilesOpener
    {
        /// <summary>Opens every file; the caller disposes the streams.</summary>
        IReadOnlyList<Stream> Open(IEnumerable<ConfigFile> files);
    }

    public class MultiFilesOpener : IMultiFilesOpener
    {
        /// <summary>
        /// ToList opens all files right away, not lazily when the caller enumerates the result.
        /// </summary>
        public IReadOnlyList<Stream> Open(IEnumerable<ConfigFile> files) => files.Select(file => file.Open()).ToList();
    }
}
