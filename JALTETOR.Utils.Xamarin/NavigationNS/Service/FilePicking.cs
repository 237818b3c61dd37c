using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using JALTETOR.Utils.Files.Picking;
using JALTETOR.Utils.Xamarin.Files.Picking;
using Xamarin.Essentials;

namespace JALTETOR.Utils.Xamarin.NavigationNS.Service
{
    // Not in Files.Picking: WpfAppModuleStageOne imports that namespace beside its own FilePicking.
    /// <summary>
    /// Picks a file with the platform's picker (Xamarin.Essentials); the initial folder is not
    /// supported there.
    /// </summary>
    public class FilePicking : IFilePicking
    {
        public async Task<FilePickingResult?> Pick(string pickerTitle, string initialDirPath,
            IDictionary<DevicePlatform, IEnumerable<string>> fileTypes)
        {
            var result = await FilePicker.PickAsync(new PickOptions
            {
                PickerTitle = pickerTitle,
                FileTypes = new FilePickerFileType(fileTypes)
            });
            if (result == null) return null;
            var file = new FileInfo(result.FullPath);
            return new FilePickingResult(result.FullPath, result.FileName, file.Length, file.DirectoryName);
        }
    }
}
