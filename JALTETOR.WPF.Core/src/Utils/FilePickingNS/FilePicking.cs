/*
 * Shows a WPF open-file dialog and reports the chosen file's full path, name, size in bytes and
 * directory. It returns null when the dialog is not confirmed. The dialog runs on the calling
 * thread, and the result comes back as an already completed task.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using JALTETOR.Utils.Files.Picking;
using JALTETOR.Utils.Xamarin.Files.Picking;
using Microsoft.Win32;
using MoreLinq.Extensions;
using Xamarin.Essentials;

namespace JALTETOR.WPF.Core.Utils.FilePickingNS
{
    public class FilePicking:IFilePicking
    {
        public Task<FilePickingResult?> Pick(string pickerTitle, string initialDirPath,
            IDictionary<DevicePlatform, IEnumerable<string>> fileTypes)
        {
            
            // Only the DevicePlatform.Unknown entry is used, and First throws if that key is
            // missing.
            var osFileTypes = fileTypes.First(x => x.Key == DevicePlatform.Unknown);
            // Joins the entries with '|'; for example ["Text|*.txt", "All|*.*"] gives
            // "Text|*.txt|All|*.*", the alternating description and pattern form that Filter
            // expects.
            var aggregated = osFileTypes.Value.AggregateRight((s, s1) => $"{s}|{s1}");
            var dialog = new OpenFileDialog()
            {
                Title = pickerTitle,
                Filter = aggregated
            };
            if (!string.IsNullOrEmpty(initialDirPath) && !string.IsNullOrWhiteSpace(initialDirPath))
            {
                dialog.InitialDirectory = initialDirPath;
            }

            var dialogResult = dialog.ShowDialog();
            // ShowDialog returns a nullable bool, and both false and null count as cancelled.
            if (dialogResult != true)
                return Task.FromResult<FilePickingResult?>(null);

            var fi = new FileInfo(dialog.FileName);
            return Task.FromResult<FilePickingResult?>(new FilePickingResult(dialog.FileName,
                Path.GetFileName(dialog.FileName), fi.Length, fi.Directory.FullName));

        }
    }
}
