using BaseLibrary;

namespace Brivirel.Models.HubWorks
{
    /// <summary>
    /// The file-system operations the library performs on work folders (implemented by
    /// Brivirel.Business.Library.WorkStorageService).
    /// </summary>
    public interface IWorkStorageService
    {
        bool DirectoryExists(string path);
        GOSResult MoveFolder(string sourceFolder, string destinationFolder);
        GOSResult DeleteWorkFolder(string folder);
        void CopyDirectory(string sourceFolder, string destinationFolder);
        void CreateDirectory(string folder);
        void MoveDirectory(string sourceFolder, string destinationFolder);
        void DeleteDirectoryRecursive(string folder);
        string[] GetSubdirectories(string folderPath);
    }
}
