/*
 * Immutable result of a file save: its full path, file name and directory, all set once in the
 * constructor.
 */
namespace JALTETOR.Utils.Files.Saving
{
    public class FileSaveResult
    {
        public FileSaveResult(string fullPath, string fileName, string dirPath)
        {
            FullPath = fullPath;
            FileName = fileName;
            DirPath = dirPath;
        }

        public string FullPath { get; }
        public string FileName { get; }
        public string DirPath { get; }
    }
}
