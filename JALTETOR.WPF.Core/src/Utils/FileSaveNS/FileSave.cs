/*
 * Shows a WPF save-file dialog, optionally pre-filled with a starting folder and a suggested name.
 * It returns the chosen full path, file name and directory, or null if the dialog is not
 * confirmed. The filter is built the same way as in FilePicking. The dialog runs on the calling
 * thread, and the result comes back as an already completed task.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using JALTETOR.Utils.Files.Saving;
using JALTETOR.Utils.Xamarin.Files.Saving;
using Microsoft.Win32;
using MoreLinq.Extensions;
using Xamarin.Essentials;

namespace JALTETOR.WPF.Core.Utils.FileSaveNS
{
    public class FileSave : IFileSave
    {
        public Task<FileSaveResult> ChooseSaveLocationAndName(string pickerTitle, string initialDirPath,
            string fileName, IDictionary<DevicePlatform, IEnumerable<string>> fileTypes)
        {
            // First throws if there is no DevicePlatform.Unknown entry.
            var osFileTypes = fileTypes.First(x => x.Key == DevicePlatform.Unknown);
            var aggregated = osFileTypes.Value.AggregateRight((s, s1) => $"{s}|{s1}");
            var dialog = new SaveFileDialog()
            {
                Title = pickerTitle,
                Filter = aggregated
            };
            if (!string.IsNullOrEmpty(initialDirPath) && !string.IsNullOrWhiteSpace(initialDirPath))
            {
                dialog.InitialDirectory = initialDirPath;
            }

            // A blank or whitespace-only name leaves the dialog's file name box at its default.
            if (!string.IsNullOrEmpty(fileName) && !string.IsNullOrWhiteSpace(fileName))
            {
                dialog.FileName = fileName;
            }

            var dialogResult = dialog.ShowDialog();
            if (dialogResult != true)
                return Task.FromResult<FileSaveResult?>(null);

            // FileInfo only splits the path here, so the chosen file need not exist yet.
            var fi = new FileInfo(dialog.FileName);
            return Task.FromResult<FileSaveResult?>(new FileSaveResult(dialog.FileName,
                fi.Name, fi.Directory.FullName));
        }
    }
}
