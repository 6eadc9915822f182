/*
 * Checks that settings written to Settings.xml by Closing are read back by a new settings object
 * pointed at the same temporary folder.
 */
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using Brivirel.Models.ToXML;

namespace Brivirel.Tests.BaseLibrary;

public class SettingsFileTests
{
    [Fact]
    public void SettingsAreWrittenOnClosingAndReadBack()
    {
        // Each settings object keeps its own file, so the text-file service is a factory.
        Locator.ConstantContainer.Register<IFileTXTIO>(() => new FileTXTIO());
        string folder = Directory.CreateTempSubdirectory("settings").FullName;
        try
        {
            var settings = new SettingsToXML();
            settings.SetFolder(folder);
            settings.ThemeIndex = 2;
            settings.IsTitlePage = true;
            // The file must exist after Closing. The second object picks up the values through
            // SetFolder alone, with no separate load call.
            settings.Closing();
            Assert.True(File.Exists(Path.Combine(folder, "Settings.xml")));

            var read = new SettingsToXML();
            read.SetFolder(folder);
            Assert.Equal(2, read.ThemeIndex);
            Assert.True(read.IsTitlePage);
        }
        finally
        {
            // The folder is deleted even when an assertion fails.
            Directory.Delete(folder, true);
        }
    }
}
