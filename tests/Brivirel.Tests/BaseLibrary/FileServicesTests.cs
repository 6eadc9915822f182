/*
 * Exercises the file helpers in a temporary folder that xUnit creates for each test instance and
 * that Dispose deletes with its contents. The tests cover choosing a free file name, cutting
 * forbidden characters from titles, copying through a temporary folder, and the text-file reader
 * and writer with its optional backup.
 */
using BaseLibrary;

namespace Brivirel.Tests.BaseLibrary;

public class FileServicesTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("baselib").FullName;

    public void Dispose() => Directory.Delete(folder, true);

    [Fact]
    public void FileNameAvailableSkipsTakenNames()
    {
        var names = new FileServices().Name;
        string path = Path.Combine(folder, "Results.txt");
        // A name not yet on disk comes back unchanged. Once Results.txt and Results (1).txt exist,
        // the next free number is 2.
        Assert.Equal(path, names.FileNameAvailable(path));
        File.WriteAllText(path, "");
        File.WriteAllText(Path.Combine(folder, "Results (1).txt"), "");
        Assert.Equal(Path.Combine(folder, "Results (2).txt"), names.FileNameAvailable(path));
        // Given a character, the suffix is that character followed by a number, with no space or
        // brackets. ResultsI1 is returned because no name of that form exists yet.
        Assert.Equal(Path.Combine(folder, "ResultsI1.txt"), names.FileNameAvailable(path, 'I'));
        // Work titles become folder names: forbidden characters go, strict keeps plain ASCII only.
        Assert.Equal("ab cd.e", FileMethods.CutCharacterFileForbiden("a<b> c:d?.e"));
        Assert.Equal("Quartz-1", FileMethods.CutCharacterFileForbiden("Quartzα-1", true));
    }

    [Fact]
    public void CarefulCopyKeepsTheBytesAndLeavesNoTemporary()
    {
        var files = new FileServices().File;
        byte[] data = [0, 1, 2, 255, 10, 13];
        string source = Path.Combine(folder, "a.sin"), destination = Path.Combine(folder, "out", "a.sin"), temp = Path.Combine(folder, "tmp");
        File.WriteAllBytes(source, data);
        files.CopyFileCarefulEncription(source, destination, temp);
        // Copying twice onto the same destination must succeed. Afterwards the temporary folder
        // must hold no files.
        files.CopyFileCarefulEncription(source, destination, temp);
        Assert.Equal(data, File.ReadAllBytes(destination));
        Assert.Empty(Directory.GetFiles(temp));
        // A missing source throws FileNotFoundException.
        Assert.Throws<FileNotFoundException>(() => files.CopyFileCarefulEncription(Path.Combine(folder, "none"), destination, temp));
    }

    [Fact]
    public void TextFileWriteKeepsBackupOnlyWhenAsked()
    {
        string path = Path.Combine(folder, "Workfile.sin");
        File.WriteAllText(path, "old");
        var io = new FileTXTIO();
        // SetPathFile reads the file straight away, so TextFile and ViolatedRule are already
        // filled without a separate read.
        io.SetPathFile(path);
        Assert.Equal("old", io.TextFile);
        Assert.Null(io.ViolatedRule);
        Assert.True(io.WriteTXT("new"));
        // Without SetStayBak(true), a write leaves no .bak file. With it, the backup holds the
        // text that was on disk before the write: here "new", while the file itself becomes
        // "newer".
        Assert.False(File.Exists(path + ".bak"));
        io.SetStayBak(true);
        Assert.True(io.WriteTXT("newer"));
        Assert.Equal("new", File.ReadAllText(path + ".bak"));
        // A NUL character in the file makes the next SetPathFile set ViolatedRule.
        File.WriteAllText(path, "a\0b");
        io.SetPathFile(path);
        Assert.NotNull(io.ViolatedRule);
        io.SetPathFile(Path.Combine(folder, "missing.sin"));
        // A missing file makes ReadTXT return false and keeps the exception in eRead instead of
        // throwing it.
        Assert.False(io.ReadTXT());
        Assert.IsType<FileNotFoundException>(io.eRead);
    }
}
