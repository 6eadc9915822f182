using BaseLibrary;
using Brivirel.Models.Basic;

namespace Brivirel.Tests.Models;

public class PoolBrivirelTests : IDisposable
{
    private readonly string home = Directory.CreateTempSubdirectory("home").FullName;
    private readonly string? savedHome = Environment.GetEnvironmentVariable("HOME");

    public PoolBrivirelTests() => Environment.SetEnvironmentVariable("HOME", home);

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("HOME", savedHome);
        Directory.Delete(home, true);
    }

    [Fact]
    public void SettingTheUserFolderCreatesTheLayoutAndMovesOldControlData()
    {
        // The app's folders: ApplicationData/Brivirel for control data, HOME/Brivirel User Files for the user's.
        string control = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "Brivirel");
        string user = Path.Combine(home, "Brivirel User Files");
        Assert.StartsWith(home, control);
        Directory.CreateDirectory(Path.Combine(user, "Settings"));
        File.WriteAllText(Path.Combine(user, "Settings", "Settings.xml"), "<SettingsToXML />");
        Directory.CreateDirectory(Path.Combine(user, "Library", "Temporary", "old"));
        File.WriteAllText(Path.Combine(user, "Library", "Temporary", "left.txt"), "");

        var pool = new PoolBrivirel(new FileServices());
        pool.SetControlFolder(control);
        pool.SetFolderUser(user);

        foreach (string folder in new[] { pool.FolderSettings, pool.FolderExceptions, pool.FolderCOD, pool.FolderWorks,
                     pool.FolderDiffractometers, pool.FolderRadiation, pool.FolderSamples, pool.FolderMyCrystals, pool.FolderTemporary })
            Assert.True(Directory.Exists(folder), folder);
        Assert.Equal(Path.Combine(user, "Library", "Works"), pool.FolderWorks);
        Assert.Equal(Path.Combine(control, "COD", "cod.db"), pool.FileCODDatabase);
        Assert.True(File.Exists(Path.Combine(control, "Settings", "Settings.xml")));
        Assert.False(Directory.Exists(Path.Combine(user, "Settings")));
        Assert.Empty(Directory.GetFileSystemEntries(pool.FolderTemporary!));
    }
}
