using BaseLibrary;

namespace Brivirel.Business.Files;

/// <summary>
/// Controlled, hideable holding area for deleted library material.
/// </summary>
public interface ILibraryTrash
{
    /// <summary>
    /// Full path of the trash folder, or null when the owning folder is unknown.
    /// </summary>
    string TrashFolder { get; }

    /// <summary>
    /// Moves a visible library folder into the trash as a dated, titled entry.
    /// </summary>
    GOSResult MoveFolderToTrash(string folder, LibraryTrashKind kind, string title);

    /// <summary>
    /// Copies files into a dated, titled entry, then removes the originals.
    /// </summary>
    GOSResult MoveFilesToTrash(IReadOnlyList<string> files, string workTitle);

    /// <summary>
    /// Counts files under a folder (0 when it does not exist).
    /// </summary>
    int CountFiles(string folder);

    /// <summary>
    /// Lists trash entries, newest first.
    /// </summary>
    IReadOnlyList<LibraryTrashItem> List();

    /// <summary>
    /// Restores an entry back into the visible library.
    /// </summary>
    GOSResult Restore(LibraryTrashItem item);

    /// <summary>
    /// Permanently deletes one entry.
    /// </summary>
    GOSResult DeletePermanently(LibraryTrashItem item);

    /// <summary>
    /// Permanently deletes entries deleted longer ago than the given age.
    /// Returns how many were removed.
    /// </summary>
    int PurgeOlderThan(System.TimeSpan age);
}
