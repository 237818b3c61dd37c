using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using JALTETOR.Utils.Files.Saving;
using JALTETOR.Utils.Xamarin.Files.Saving;
using Xamarin.Essentials;

namespace JALTETOR.Utils.Xamarin.NavigationNS.Service
{
    // Not in Files.Saving: WpfAppModuleStageOne imports that namespace beside its own FileSave.
    /// <summary>
    /// Forms has no save dialog: the file goes into the initial folder, or into the user's
    /// documents when that folder does not exist.
    /// </summary>
    public class FileSave : IFileSave
    {
        public Task<FileSaveResult> ChooseSaveLocationAndName(string pickerTitle, string initialDirPath, string fileName,
            IDictionary<DevicePlatform, IEnumerable<string>> fileTypes)
        {
            var dirPath = Directory.Exists(initialDirPath)
                ? initialDirPath
                : Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            return Task.FromResult(new FileSaveResult(Path.Combine(dirPath, fileName), fileName, dirPath));
        }
    }
}
