/*
 * Turns a sequence of JSON streams into one configuration by adding each stream as a JSON source
 * of the injected builder and then building it.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.Configuration;

namespace JALTETOR.Utils.Config.Build
{
    public interface IConfigBuilderFromStreamsOfJsonConfigFiles
    {
        /// <summary>Reads the streams (in order) into a configuration; they may be closed afterwards.</summary>
        IConfiguration Build(IEnumerable<Stream> jsonStreams);
    }

    public class ConfigBuilderFromStreamsOfJsonConfigFiles : IConfigBuilderFromStreamsOfJsonConfigFiles
    {
        private readonly IConfigurationBuilder _configurationBuilder;

        public ConfigBuilderFromStreamsOfJsonConfigFiles(IConfigurationBuilder configurationBuilder)
        {
            _configurationBuilder = configurationBuilder;
        }

        public IConfiguration Build(IEnumerable<Stream> jsonStreams)
        {
            // Sources are added in stream order, so when several streams hold the same key, the
            // later stream's value wins.
            foreach (var stream in jsonStreams) _configurationBuilder.AddJsonStream(stream);
            // The JSON sources read their streams here, so the streams must still be open when
            // Build runs.
            return _configurationBuilder.Build();
        }
    }
}
