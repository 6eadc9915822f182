/*
 * Resolves user-profile paths from the injected IEnvironmentService and touches the file system
 * only through the overridable DirectoryExists check. GetDocumentsFolder and
 * ResolveLastFolderOpened each walk their own chain of fallback sources. Each failed step writes a
 * diagnostic line to the console.
 */
using System;
using System.IO;

namespace Brivirel.Models.Basic;

public class UserPathsService : IUserPathsService
{
    private readonly IEnvironmentService _environment;

    public UserPathsService(IEnvironmentService environment)
    {
        _environment = environment ?? throw new ArgumentNullException(nameof(environment));
    }


    #region Properties

    /// <summary>
    /// Computed on every read and not cached.
    /// </summary>
    public string ControlFolder => Path.Combine(
        _environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "Brivirel");

    #endregion


    #region Methods

    public string GetDocumentsFolder()
    {
        var documents = _environment.GetFolderPath(Environment.SpecialFolder.Personal);

        // OS code 0 returns Personal as it is, with no existence check and no fallback, even when
        // it is blank.
        if (_environment.OS == 0)
            return documents;

        var personal = _environment.GetFolderPath(Environment.SpecialFolder.Personal);
        // A non-blank Personal ends the search. It is returned only if the directory exists,
        // otherwise the result is empty, and HOME is never consulted.
        if (!string.IsNullOrWhiteSpace(personal))
            return DirectoryExists(personal) ? personal : string.Empty;

        Console.WriteLine("Personal is null or empty");

        var home = _environment.GetEnvironmentVariable("HOME");
        if (!string.IsNullOrWhiteSpace(home))
        {
            Console.WriteLine("Home from enviroment variable: " + home);
            // Only the part before the first "/snap/" is kept, so "/home/u/snap/app/1" becomes
            // "/home/u". HOME is returned without an existence check.
            if (home.Contains("/snap/"))
                home = home.Split("/snap/")[0];
            Console.WriteLine("Home: " + home);
            return home;
        }

        Console.WriteLine("Home from enviroment variable is null or empty");

        var userName = _environment.UserName;
        // Both user-name fallbacks build /home/<name> without checking that the directory exists.
        if (!string.IsNullOrWhiteSpace(userName))
            return Path.Combine("/home", userName);

        Console.WriteLine("UserName is null or empty");

        userName = _environment.GetEnvironmentVariable("USER");
        if (!string.IsNullOrWhiteSpace(userName))
            return Path.Combine("/home", userName);

        Console.WriteLine("UserName from enviroment variable is null or empty");

        return string.Empty;
    }

    public string GetDefaultUserFilesFolder(string documentsFolder)
    {
        return Path.Combine(documentsFolder, "Brivirel User Files");
    }

    public string ResolveLastFolderOpened(string lastFolderOpened, string folderUser)
    {
        // Each step below runs only while the current candidate is blank or missing, so the first
        // existing candidate wins. The order is lastFolderOpened, Personal, the parent of
        // folderUser, UserProfile, then folderUser itself.
        var result = lastFolderOpened;

        if (string.IsNullOrWhiteSpace(result) || !DirectoryExists(result))
        {
            Console.WriteLine("LastFolderOpened from pool don't exist: " + result);
            result = _environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }

        if (string.IsNullOrWhiteSpace(result) || !DirectoryExists(result))
        {
            Console.WriteLine("LastFolderOpened from Environment don't exist: " + result);
            // Path.GetDirectoryName can return null, for example for a root path, and the
            // following checks treat null as blank.
            if (!string.IsNullOrWhiteSpace(folderUser))
                result = Path.GetDirectoryName(folderUser);
        }

        if (string.IsNullOrWhiteSpace(result) || !DirectoryExists(result))
        {
            Console.WriteLine("LastFolderOpened from Pool.FolderUser don't exist: " + result);
            result = _environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        }

        // This last step assigns folderUser without checking that it exists. If folderUser is
        // blank, the last failing candidate is returned.
        if (string.IsNullOrWhiteSpace(result) || !DirectoryExists(result))
        {
            Console.WriteLine("LastFolderOpened from Environment.UserProfile don't exist: " + result);
            if (!string.IsNullOrWhiteSpace(folderUser))
                result = folderUser;
        }

        // A null left by GetDirectoryName becomes an empty string here.
        return result ?? string.Empty;
    }

    /// <summary>
    /// Virtual, so a subclass can replace the file-system check that both resolution methods use.
    /// </summary>
    protected virtual bool DirectoryExists(string path) => Directory.Exists(path);

    #endregion
}
