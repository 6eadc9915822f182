/*
 * Tests SettingsToXML and MainWindowToXML against files in a temporary folder. The constructor
 * registers IFileTXTIO in the global Locator before each test, since reading and writing go
 * through it. The folder is deleted on Dispose.
 */
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using Brivirel.Models.ToXML;

namespace Brivirel.Tests.Models;

public class SettingsToXMLTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("settings").FullName;

    public SettingsToXMLTests() => Locator.ConstantContainer.Register<IFileTXTIO>(() => new FileTXTIO());

    public void Dispose() => Directory.Delete(folder, true);

    [Fact]
    public void SettingsWrittenOnClosingAreReadBackButTransparencyResets()
    {
        var saved = new SettingsToXML();
        saved.SetFolder(folder);
        saved.ThemeIndex = 2;
        saved.LastFolderOpened = "/data/xrd";
        saved.IsTelcharRunFinalMarathon = false;
        saved.IsAllTransparent = true;
        saved.TransparencyLevel = 30;
        // Closing is what writes Settings.xml into the folder given to SetFolder.
        saved.Closing();
        Assert.True(File.Exists(Path.Combine(folder, "Settings.xml")));

        var read = new SettingsToXML();
        read.SetFolder(folder);
        Assert.Equal(2, read.ThemeIndex);
        Assert.Equal("/data/xrd", read.LastFolderOpened);
        Assert.False(read.IsTelcharRunFinalMarathon);
        // The transparency values are not carried over. IsAllTransparent reads back false and
        // TransparencyLevel 75, not the saved true and 30.
        Assert.False(read.IsAllTransparent);
        Assert.Equal(75, read.TransparencyLevel);
    }

    [Fact]
    public void MembersMissingFromTheFileKeepTheirValuesAndABadFileIsDeleted()
    {
        string path = Path.Combine(folder, "MainWindow.xml");
        File.WriteAllText(path, "<?xml version=\"1.0\"?><MainWindowToXML><WindowState>2</WindowState></MainWindowToXML>");
        var window = new MainWindowToXML();
        window.SetFolder(folder);
        // A file holding only WindowState sets that one member, and the rest keep their defaults.
        Assert.Equal(2, window.WindowState);

        // "dark" cannot be read as an integer.
        File.WriteAllText(Path.Combine(folder, "Settings.xml"), "<SettingsToXML><ThemeIndex>dark</ThemeIndex></SettingsToXML>");
        var settings = new SettingsToXML();
        settings.SetFolder(folder);
        // The unreadable file leaves ThemeIndex at 0 and IsTransparent at true, and the file
        // itself is deleted.
        Assert.Equal(0, settings.ThemeIndex);
        Assert.True(settings.IsTransparent);
        Assert.False(File.Exists(Path.Combine(folder, "Settings.xml")));
    }
}
