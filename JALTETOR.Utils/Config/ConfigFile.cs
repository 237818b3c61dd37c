using System.IO;

namespace JALTETOR.Utils.Config
{
    /// <summary>
    /// A JSON configuration file, wherever it is kept.
    /// </summary>
    public abstract class ConfigFile
    {
        public abstract Stream Open();
    }
}
