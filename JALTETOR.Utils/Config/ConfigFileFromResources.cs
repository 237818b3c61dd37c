/*
 * Opens a JSON configuration file embedded as a manifest resource of an assembly.
 */
using System.IO;
using System.Reflection;

namespace JALTETOR.Utils.Config
{
    /// <summary>
    /// A configuration file embedded as a resource of an assembly.
    /// </summary>
    public class ConfigFileFromResources : ConfigFile
    {
        private readonly Assembly _assembly;
        private readonly string _resourceName;

        public ConfigFileFromResources(Assembly assembly, string resourceName)
        {
            _assembly = assembly;
            _resourceName = resourceName;
        }

        /// <summary>
        /// GetManifestResourceStream gives null for an unknown name; that null becomes a
        /// FileNotFoundException naming both the resource and the assembly.
        /// </summary>
        public override Stream Open() =>
            _assembly.GetManifestResourceStream(_resourceName)
            ?? throw new FileNotFoundException($"Resource {_resourceName} not found in {_assembly.GetName().Name}");
    }
}
