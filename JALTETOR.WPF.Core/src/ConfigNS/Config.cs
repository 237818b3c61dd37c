/*
 * Supplies the configuration sources for the WPF core, currently one JSON settings file embedded
 * as a resource in this assembly.
 */
using System.Collections.Generic;
using System.Reflection;
using JALTETOR.Utils.Config;

namespace JALTETOR.WPF.Core.ConfigNS
{
    internal static class Config
    {
        public static IReadOnlyList<ConfigFile> ConfigFiles
        {
            // A new list is built on every read, so callers never share or alter one instance.
            get { return new List<ConfigFile>()
            {
                new ConfigFileFromResources(Assembly.GetExecutingAssembly(), "JALTETOR.WPF.Core.ConfigFiles.appsettings.json"),

            };
            }
        }
    }
}
