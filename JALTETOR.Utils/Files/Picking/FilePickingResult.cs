/*
 * Immutable description of a picked file: its full path, file name, size in bytes and containing
 * directory, all set once in the constructor.
 */
namespace JALTETOR.Utils.Files.Picking
{
    public class FilePickingResult
    {
        public FilePickingResult(string path, string fileName, long lengthInBytes, string dirPath)
        {
            Path = path;
            FileName = fileName;
            LengthInBytes = lengthInBytes;
            DirPath = dirPath;
        }

        public string Path { get; }
        public string FileName { get; }
        public long LengthInBytes { get; }
        public string DirPath { get; }
    }
}
