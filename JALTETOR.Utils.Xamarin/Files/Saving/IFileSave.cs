using System.Collections.Generic;
using System.Threading.Tasks;
using JALTETOR.Utils.Files.Saving;
using Xamarin.Essentials;

namespace JALTETOR.Utils.Xamarin.Files.Saving
{
    public interface IFileSave
    {
        /// <summary>Where to save, or null when the user cancels.</summary>
        Task<FileSaveResult> ChooseSaveLocationAndName(string pickerTitle, string initialDirPath, string fileName,
            IDictionary<DevicePlatform, IEnumerable<string>> fileTypes);
    }
}
