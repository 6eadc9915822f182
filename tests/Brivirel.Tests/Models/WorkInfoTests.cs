/*
 * Tests Library entries (projects, experiments and works) against real folders under a temporary
 * works tree. It covers reading Properties.xml, writing changed values back, recovering a folder
 * that has no properties, moving a wrongly named folder to a fresh code, and creating a new work's
 * folder when it gets a title. Storage carries out the folder operations directly on System.IO.
 * The constructor registers it in the global Locator with the file services, and all entries share
 * one PoolCodeID.
 */
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using Brivirel.Models.HubWorks;
using Pelrenia.Workspace;

namespace Brivirel.Tests.Models;

public class WorkInfoTests : IDisposable
{
    private readonly string works = Directory.CreateTempSubdirectory("works").FullName;
    private readonly PoolCodeID pool = new();
    private readonly Storage storage = new();

    public WorkInfoTests()
    {
        Locator.ConstantContainer.Register<IFileTXTIO>(() => new FileTXTIO());
        Locator.ConstantContainer.RegisterConstant<IFileServices>(new FileServices());
        Locator.ConstantContainer.RegisterConstant<IWorkStorageService>(storage);
    }

    public void Dispose() => Directory.Delete(works, true);

    [Fact]
    public void PropertiesXmlIsReadAndAChi2IsWrittenBack()
    {
        string folder = Directory.CreateDirectory(Path.Combine(works, "P0000000001", "E0000000001", "W0000000001")).FullName;
        string file = Path.Combine(folder, "Properties.xml");
        File.WriteAllText(file, PropertiesXml.WriteWork(new LibraryWorkProperties("Quartz", "Si O2 at 300 K",
            new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc), ["S0000000001"], [], 2.5f, 11.25f)));

        // The CodeID is taken from the folder name, and the work registers itself in the pool
        // under it.
        var work = new WorkInfo(false, folder, pool);
        Assert.Equal("W0000000001", work.CodeID);
        Assert.Equal(("Quartz", "Si O2 at 300 K", 2.5f, 11.25f), (work.Title, work.Description, work.Chi2, work.Rwp));
        Assert.Equal(["S0000000001"], work.RelatedSamplesToXml);
        Assert.Same(work, pool.Get("W0000000001"));
        // A work read from a valid Properties.xml is not marked as recovered.
        Assert.False(work.IsRecupered);

        // After these two calls, the file on disk already holds both new values.
        work.SetRwp(9.5f);
        work.Chi2 = 1.75f;
        Assert.True(PropertiesXml.TryReadWork(File.ReadAllText(file), out var read));
        Assert.Equal(("Quartz", 1.75f, 9.5f), (read!.Title, read.Chi2, read.Rwp));
        // The title timestamp round-trips as the same UTC instant.
        Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc), read.LastTitleChanged.ToUniversalTime());
        Assert.Equal(["S0000000001"], read.RelatedSamples);
    }

    [Fact]
    public void AnEntryWithoutPropertiesIsRecoveredAndABadCodeGetsANewFolder()
    {
        string folder = Directory.CreateDirectory(Path.Combine(works, "P0000000003")).FullName;
        // A folder with no Properties.xml gets the title RECOVERED, and a new Properties.xml is
        // written.
        var project = new ProjectInfo(false, folder, pool);
        Assert.Equal("RECOVERED", project.Title);
        Assert.True(project.IsRecupered);
        // Reading IsRecupered once clears it, so the second read is false.
        Assert.False(project.IsRecupered);
        Assert.True(PropertiesXml.TryReadProject(File.ReadAllText(Path.Combine(folder, "Properties.xml")), out var read));
        Assert.Equal("RECOVERED", read!.Title);

        string named = Directory.CreateDirectory(Path.Combine(works, "Tutorials")).FullName;
        // "Tutorials" is not a project code.
        File.WriteAllText(Path.Combine(named, "Properties.xml"), PropertiesXml.WriteProject(new LibraryProjectProperties("Tutorials", null, default, default, default)));
        var renamed = new ProjectInfo(false, named, pool);
        // Because the folder name is not a code, the folder is moved beside itself to a fresh
        // project code. The old path disappears, and the title is kept in the moved
        // Properties.xml.
        Assert.True(LibraryCodes.IsCodeOf(LibraryEntryKind.Project, renamed.CodeID));
        Assert.False(Directory.Exists(named));
        Assert.Equal(Path.Combine(works, renamed.CodeID), renamed.GetFolder());
        Assert.True(PropertiesXml.TryReadProject(File.ReadAllText(renamed.GetPropertiesFilePath()), out read));
        Assert.Equal("Tutorials", read!.Title);
        // A project created new over the works folder gets its folder directly under it.
        Assert.Equal(works, Path.GetDirectoryName(new ProjectInfo(works, pool).GetFolder()));
    }

    [Fact]
    public void ANewWorkGetsItsFolderAndPropertiesOnceTitled()
    {
        string experimentFolder = Directory.CreateDirectory(Path.Combine(works, "P0000000002", "E0000000002")).FullName;
        var experiment = new ExperimentInfo(false, experimentFolder, pool);
        var work = new WorkInfo(pool);
        experiment.Children.Add(work);
        // Adding a new work to an experiment does not create its folder yet.
        Assert.False(Directory.Exists(work.GetFolder()));

        // Setting the title trims it to "Corundum". It also links the work to its parent
        // experiment, creates the folder under the experiment named by the CodeID, writes
        // Properties.xml and registers the work in the pool.
        work.Title = "  Corundum ";
        Assert.Equal("Corundum", work.Title);
        Assert.Same(experiment, work.Parent);
        Assert.Equal(Path.Combine(experimentFolder, work.CodeID), work.GetFolder());
        Assert.True(PropertiesXml.TryReadWork(File.ReadAllText(work.GetPropertiesFilePath()), out var read));
        Assert.Equal("Corundum", read!.Title);
        Assert.True(pool.HasObject(work));
        Assert.Equal(1, experiment.CountWorks);
    }

    private sealed class Storage : IWorkStorageService
    {
        public bool DirectoryExists(string path) => Directory.Exists(path);
        public GOSResult MoveFolder(string source, string destination) { Directory.Move(source, destination); return new GOSResult(true); }
        public GOSResult DeleteWorkFolder(string folder) { Directory.Delete(folder, true); return new GOSResult(true); }
        /// <summary>
        /// Throws, so any copy attempted during these tests fails them.
        /// </summary>
        public void CopyDirectory(string source, string destination) => throw new NotSupportedException();
        public void CreateDirectory(string folder) => Directory.CreateDirectory(folder);
        public void MoveDirectory(string source, string destination) => Directory.Move(source, destination);
        public void DeleteDirectoryRecursive(string folder) => Directory.Delete(folder, true);
        public string[] GetSubdirectories(string folder) => Directory.GetDirectories(folder);
    }
}
