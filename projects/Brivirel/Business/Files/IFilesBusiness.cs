/*
 * Declares the file operations behind a work folder: loading and revalidating its file list,
 * copying files in or only onto the clipboard, deleting them directly or through a library trash
 * and restoring them, and turning a CIF file into crystal records. A separate locked-files list is
 * managed through add, read, remove and clear calls, with reads and removals by index.
 */
using BaseLibrary;

using Brivirel.Models.Files;

using Pelrenia.CIF;

namespace Brivirel.Business.Files;

public interface IFilesBusiness
{
    #region Properties

    List<FileWorkInfo> Files { get; }
    event Action? FilesChanged;

    string WorkFileName { get; }

    string FilePropertiersName { get; }

    bool isCustomFolder { get; set; }

    #endregion

    /// <summary>
    /// The UI hooks the implementation calls back: a refresh action, a dialog taking text and a
    /// flag that answers with a nullable boolean, and a clipboard writer.
    /// </summary>
    void SetInitialAction(Action update,
        Func<string, bool, Task<bool?>> dialog,
        Func<string, Task> clipBoard);

    Task<bool> VerifyUpdateFiles(string folderWorkActive);

    Task<bool> RevalidateDataFilesAsync();

    Task GetFilesWork(string folderWorkActive);

    Task<GOSResult> DeleteFiles(FileWorkInfo[] filesToDelete);

    Task<GOSResult> MoveFilesToTrash(FileWorkInfo[] filesToTrash, ILibraryTrash trash, string workTitle);

    GOSResult RestoreFromTrash(ILibraryTrash trash, LibraryTrashItem item);

    Task AddFiles(string folderToCopy,
        string[] files,
        bool isOnlyToClipBoard
    );

    bool AddWorkInfoToFiles(string file, FileWorkType? type);

    Task<(List<string> errorList, string resultTxt, List<DBCrystal> crystalList)> CIFCellProcess(string file);

    void FilesLockingAdd(FileWorkInfo info);

    void FilesLockingClear();

    FileWorkInfo FilesLockingRead(int i);

    void FilesLockingRemoveIfContain(FileWorkInfo info);

    void FilesLockingRemoveIfContain(FileWorkInfo[] info);

    void FilesLockingRemoveAt(int i);

    void SetCrystalDatabase(ICifToCrystalDatabase value);

    GOSResult DeleteFilesSync(FileWorkInfo[] filesToDelete);

}
