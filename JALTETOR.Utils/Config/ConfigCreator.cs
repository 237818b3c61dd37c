/*
 * Creates the configuration by opening every config file to a stream, handing the list to the JSON
 * builder, and disposing each stream once building has finished or failed.
 */
using System.Collections.Generic;
using JALTETOR.Utils.Config.Build;
using JALTETOR.Utils.Files.Opening;
using Microsoft.Extensions.Configuration;

namespace JALTETOR.Utils.Config
{
    public interface IConfigCreator
    {
        IConfiguration Create(IReadOnlyList<ConfigFile> configFiles);
    }

    /// <summary>
    /// Builds the configuration from JSON config files; a later file overrides the keys of an earlier one.
    /// </summary>
    public class ConfigCreator : IConfigCreator
    {
        private readonly IMultiFilesOpener _filesOpener;
        private readonly IConfigBuilderFromStreamsOfJsonConfigFiles _configBuilder;

        public ConfigCreator(IMultiFilesOpener filesOpener, IConfigBuilderFromStreamsOfJsonConfigFiles configBuilder)
        {
            _filesOpener = filesOpener;
            _configBuilder = configBuilder;
        }

        public IConfiguration Create(IReadOnlyList<ConfigFile> configFiles)
        {
            // The opener returns a list it has already filled, so the builder and the cleanup
            // below work on the same stream objects.
            var streams = _filesOpener.Open(configFiles);
            try
            {
                return _configBuilder.Build(streams);
            }
            finally
            {
                // This runs after Build has read the streams, and also when Build throws.
                foreach (var stream in streams) stream.Dispose();
            }
        }
    }
}
