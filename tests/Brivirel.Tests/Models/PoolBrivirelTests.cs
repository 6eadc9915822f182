/*
 * Points HOME at a temporary folder for each test, builds the user paths over an environment that
 * reads the real process environment, and lets PoolBrivirel lay out the user folder. It checks
 * that every library folder is created and that the settings stored in the user folder move to the
 * control folder. It also checks that the Temporary folder is emptied. Dispose puts HOME back and
 * deletes the temporary tree.
 */
using BaseLibrary;
using Brivirel.Models.Basic;
using static BaseLibrary.SystemUtility;

namespace Brivirel.Tests.Models;

public class PoolBrivirelTests : IDisposable
{
    private readonly string home = Directory.CreateTempSubdirectory("home").FullName;
    /// <summary>
    /// Field initializers run before the constructor body, so this captures the original HOME
    /// before it is replaced.
    /// </summary>
    private readonly string? savedHome = Environment.GetEnvironmentVariable("HOME");

    public PoolBrivirelTests() => Environment.SetEnvironmentVariable("HOME", home);

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("HOME", savedHome);
        Directory.Delete(home, true);
    }

    [Fact]
    public void TheUserFolderUnderHomeGetsTheLayoutAndTheOldControlDataMoves()
    {
        // Outside Windows, with no Documents folder, the documents folder is HOME.
        Directory.CreateDirectory(Path.Combine(home, ".config"));
        // The test creates no Documents folder, so the documents folder resolves to HOME and the
        // user folder becomes "Brivirel User Files" directly under it.
        var paths = new UserPathsService(new Linux());
        string user = paths.GetDefaultUserFilesFolder(paths.GetDocumentsFolder());
        Assert.Equal(Path.Combine(home, "Brivirel User Files"), user);
        // The control folder lies under HOME, so the moved settings stay inside the temporary
        // tree.
        Assert.StartsWith(home, paths.ControlFolder);
        Directory.CreateDirectory(Path.Combine(user, "Settings"));
        File.WriteAllText(Path.Combine(user, "Settings", "Settings.xml"), "<SettingsToXML />");
        Directory.CreateDirectory(Path.Combine(user, "Library", "Temporary", "old"));
        File.WriteAllText(Path.Combine(user, "Library", "Temporary", "left.txt"), "");

        // The pool receives the control folder first and the user folder second, and the settings
        // move and temporary cleanup below follow from these two calls.
        var pool = new PoolBrivirel(new FileServices());
        pool.SetControlFolder(paths.ControlFolder);
        pool.SetFolderUser(user);

        foreach (string folder in new[] { pool.FolderSettings, pool.FolderExceptions, pool.FolderCOD, pool.FolderWorks,
                     pool.FolderDiffractometers, pool.FolderRadiation, pool.FolderSamples, pool.FolderMyCrystals, pool.FolderTemporary })
            Assert.True(Directory.Exists(folder), folder);
        Assert.Equal(Path.Combine(user, "Library", "Works"), pool.FolderWorks);
        Assert.Equal(Path.Combine(paths.ControlFolder, "COD", "cod.db"), pool.FileCODDatabase);
        // Settings.xml now sits in the control folder, and the user folder no longer has a
        // Settings folder.
        Assert.True(File.Exists(Path.Combine(paths.ControlFolder, "Settings", "Settings.xml")));
        Assert.False(Directory.Exists(Path.Combine(user, "Settings")));
        // Both the left-behind file and the old subfolder under Temporary are removed.
        Assert.Empty(Directory.GetFileSystemEntries(pool.FolderTemporary!));

        // A HOME nested under snap/brivirel/7 inside the real home still resolves the documents
        // folder back to that home.
        Environment.SetEnvironmentVariable("HOME", Path.Combine(home, "snap", "brivirel", "7"));
        Assert.Equal(home, paths.GetDocumentsFolder());
    }

    /// <summary>The process environment, seen as a Linux machine.</summary>
    private sealed class Linux : IEnvironmentService
    {
        public Version AppVersion => new(1, 0);
        public sbyte OS => 1;
        public bool Is64BitOperatingSystem => true;
        public WindowsVersion WindowsVersion => WindowsVersion.Unknown;
        public string OSVersionDescription => "Linux";
        public bool IsSnap => false;
        /// <summary>
        /// Folder and environment lookups go straight to the running process. A missing variable
        /// becomes an empty string instead of null.
        /// </summary>
        public string GetFolderPath(Environment.SpecialFolder folder) => Environment.GetFolderPath(folder);
        public string GetEnvironmentVariable(string name) => Environment.GetEnvironmentVariable(name) ?? string.Empty;
        public string UserName => Environment.UserName;
        public string BaseDirectory => AppContext.BaseDirectory;
    }
}
