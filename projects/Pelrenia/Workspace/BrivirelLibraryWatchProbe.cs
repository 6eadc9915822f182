namespace Pelrenia.Workspace;

/// <summary>
/// Checks whether the library folder's watch mutex exists, which it does while the GUI watches that folder; the probe only opens it and never takes the lock.
/// </summary>
public sealed class BrivirelLibraryWatchProbe : IBrivirelLibraryWatchProbe
{
    /// <inheritdoc />
    public bool IsWatched(string libraryFolder)
    {
        // An empty path can have no watch name, so it is reported as not watched.
        if (string.IsNullOrWhiteSpace(libraryFolder))
            return false;
        string name;
        try
        {
            // The name is derived from the folder path, so the probe and the watcher must use the
            // same prefix and path form.
            name = WorkMutexNames.ForFolder("Pelrenia_LibraryWatch_", libraryFolder);
        }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException)
        {
            // Not an absolute path of this machine → nothing was ever watched under it.
            return false;
        }
        try
        {
            // Only opening is tried; the mutex is disposed at once and never acquired, so the
            // watcher is undisturbed.
            using var mutex = System.Threading.Mutex.TryOpenExisting(name, out var under) ? under : null;
            return mutex is not null;
        }
        catch (UnauthorizedAccessException)
        {
            // The mutex exists, just not accessible to this user.
            return true;
        }
    }
}
