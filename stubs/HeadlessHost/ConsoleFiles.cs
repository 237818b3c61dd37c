// Stand-in for the WPF head's file dialogs (005 Utils/FilePickingNS/FilePicking, Utils/FileSaveNS/FileSave):
// the user answers the open / save dialog with a path typed on the host's input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using JALTETOR.Utils.Files.Picking;
using JALTETOR.Utils.Files.Saving;
using JALTETOR.Utils.Xamarin.Files.Picking;
using JALTETOR.Utils.Xamarin.Files.Saving;
using Xamarin.Essentials;

namespace HeadlessHost
{
    public class ConsoleFilePicking : IFilePicking
    {
        private readonly HeadlessSession _session;

        public ConsoleFilePicking(HeadlessSession session)
        {
            _session = session;
        }

        /// <summary>A path relative to initialDirPath (or absolute) of an existing file; an empty answer cancels.</summary>
        public async Task<FilePickingResult?> Pick(string pickerTitle, string initialDirPath,
            IDictionary<DevicePlatform, IEnumerable<string>> fileTypes)
        {
            var answer = await _session.Ask(
                $"OPEN FILE {pickerTitle} {ConsoleFiles.Filter(fileTypes)}\n  in {ConsoleFiles.Folder(initialDirPath)}\n  answer: path of an existing file, empty to cancel",
                line => line.Trim().Length == 0 || File.Exists(ConsoleFiles.FullPath(initialDirPath, line)));
            if (answer.Trim().Length == 0) return null;
            var file = new FileInfo(ConsoleFiles.FullPath(initialDirPath, answer));
            return new FilePickingResult(file.FullName, file.Name, file.Length, file.Directory.FullName);
        }
    }

    public class ConsoleFileSave : IFileSave
    {
        private readonly HeadlessSession _session;

        public ConsoleFileSave(HeadlessSession session)
        {
            _session = session;
        }

        /// <summary>A path (a folder keeps the proposed file name) whose folder exists; an empty answer cancels.</summary>
        public async Task<FileSaveResult> ChooseSaveLocationAndName(string pickerTitle, string initialDirPath, string fileName,
            IDictionary<DevicePlatform, IEnumerable<string>> fileTypes)
        {
            string Target(string line)
            {
                var path = ConsoleFiles.FullPath(initialDirPath, line);
                return Directory.Exists(path) && !string.IsNullOrWhiteSpace(fileName) ? Path.Combine(path, fileName) : path;
            }

            var answer = await _session.Ask(
                $"SAVE FILE {pickerTitle} {ConsoleFiles.Filter(fileTypes)}\n  in {ConsoleFiles.Folder(initialDirPath)} as {fileName}\n  answer: folder or path to save to, empty to cancel",
                line => line.Trim().Length == 0 || Directory.Exists(Path.GetDirectoryName(Target(line))));
            if (answer.Trim().Length == 0) return null;
            var file = new FileInfo(Target(answer));
            return new FileSaveResult(file.FullName, file.Name, file.Directory.FullName);
        }
    }

    internal static class ConsoleFiles
    {
        // As on the WPF head, the desktop filter comes from the DevicePlatform.Unknown entry ("label|pattern").
        public static string Filter(IDictionary<DevicePlatform, IEnumerable<string>> fileTypes) =>
            fileTypes != null && fileTypes.TryGetValue(DevicePlatform.Unknown, out var types) ? $"({string.Join(", ", types)})" : string.Empty;

        public static string Folder(string initialDirPath) =>
            string.IsNullOrWhiteSpace(initialDirPath) ? Directory.GetCurrentDirectory() : initialDirPath;

        public static string FullPath(string initialDirPath, string line)
        {
            var path = line.Trim();
            if (path == "~" || path.StartsWith("~/"))
                path = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + path.Substring(1);
            return Path.GetFullPath(Path.Combine(Folder(initialDirPath), path));
        }
    }
}
