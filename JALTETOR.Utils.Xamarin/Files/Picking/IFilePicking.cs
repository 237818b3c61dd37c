using System.Collections.Generic;
using System.Threading.Tasks;
using JALTETOR.Utils.Files.Picking;
using Xamarin.Essentials;

namespace JALTETOR.Utils.Xamarin.Files.Picking
{
    public interface IFilePicking
    {
        /// <summary>The picked file, or null when the user cancels.</summary>
        Task<FilePickingResult?> Pick(string pickerTitle, string initialDirPath,
            IDictionary<DevicePlatform, IEnumerable<string>> fileTypes);
    }
}
