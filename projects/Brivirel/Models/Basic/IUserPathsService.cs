namespace Brivirel.Models.Basic;

/// <summary>
/// Resolves paths under the user profile. Pure resolution only - ensuring the folders
/// and reading the machine-wide Pool live elsewhere.
/// </summary>
public interface IUserPathsService
{
    /// <summary>
    /// ApplicationData/Brivirel (local to the OS; not stored in data)
    /// </summary>
    string ControlFolder { get; }

    /// <summary>
    /// The user's Documents folder; outside Windows it falls back to HOME, then to
    /// /home/ + the user name. May be empty when nothing can be resolved.
    /// </summary>
    string GetDocumentsFolder();

    /// <summary>
    /// Documents/Brivirel User Files
    /// </summary>
    string GetDefaultUserFilesFolder(string documentsFolder);

    /// <summary>
    /// Chains the fallback order for LastFolderOpened. Not trimmed: callers
    /// that need a real folder check existence themselves.
    /// </summary>
    string ResolveLastFolderOpened(string lastFolderOpened, string folderUser);
}
