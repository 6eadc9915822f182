/*
 * Tests exporting a project tree holding one work to a zip and importing it into a second library.
 * The first import copies the work with its code, title and files, and adds its project. Importing
 * the same zip again returns a list of choices instead of succeeding, and confirming a choice of
 * ImportNew adds a second copy.
 */
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using Brivirel.Business.Library;
using Brivirel.Models.HubWorks;

namespace Brivirel.Tests.Business;

public sealed class LibraryWorkExportTests : IDisposable
{
    readonly string root = Directory.CreateTempSubdirectory("brivirel-export-").FullName;

    /// <summary>
    /// Before each test, registers on the shared locator the text-file factory and the file and
    /// work-storage services.
    /// </summary>
    public LibraryWorkExportTests()
    {
        Locator.ConstantContainer.Register<IFileTXTIO>(() => new FileTXTIO());
        Locator.ConstantContainer.RegisterConstant<IFileServices>(new FileServices());
        Locator.ConstantContainer.RegisterConstant<IWorkStorageService>(new WorkStorageService(new FileServices()));
    }

    public void Dispose() => Directory.Delete(root, true);

    /// <summary>
    /// Each call builds a new business object with two new task queues, so the export and the
    /// import run through separate instances.
    /// </summary>
    static LibraryWorkExportBusiness Business() => new(new FileServices(), new TaskQueue(), new TaskQueue());

    PoolCodeID Library(string name)
    {
        PoolCodeID pool = new();
        pool.SetFolderLibrary(Directory.CreateDirectory(Path.Combine(root, name)).FullName);
        return pool;
    }

    [Fact]
    public async Task A_work_exported_to_zip_is_imported_into_another_library_once()
    {
        PoolCodeID source = Library("A");
        // The project, experiment and work are linked through Children. The work's folder exists
        // once the work is created, since the data file is written straight into GetFolder().
        ProjectInfo project = new(source.FolderRootLibraryWork, source) { Title = "Minerals" };
        ExperimentInfo experiment = new(source);
        project.Children.Add(experiment);
        experiment.Title = "Room temperature";
        WorkInfo work = new(source);
        experiment.Children.Add(work);
        work.Title = "Quartz";
        File.WriteAllText(Path.Combine(work.GetFolder(), "quartz.xy"), "10 100");

        string zip = Path.Combine(root, "works.zip");
        Assert.True((await Business().ExportWorkEntries([project], zip)).Success);

        PoolCodeID target = Library("B");
        List<WorkInfoBase> projects = [];
        LibraryWorkExportBusiness import = Business();
        import.SetInitialObjects(target, projects);
        // SetInitialObjects hands the importer the target library and the project list it adds to,
        // which is why the list holds Minerals afterwards.
        var (same, imported, result) = await import.ImportWorkEntry(zip);
        Assert.True(result.Success);
        // Library B holds no work with this code yet, so no choice list comes back.
        Assert.Null(same);
        WorkInfo copy = Assert.Single(imported!.OfType<WorkInfo>());
        // The copy keeps the exported work's title and code.
        Assert.Equal(("Quartz", work.CodeID), (copy.Title, copy.CodeID));
        Assert.Equal("10 100", File.ReadAllText(Path.Combine(copy.GetFolder(), "quartz.xy")));
        Assert.Equal("Minerals", Assert.Single(projects).Title);

        // The same file again finds the work in the library and answers without waiting, so the user can choose;
        // a new copy is then imported under a code of its own.
        var (sameAgain, _, resultAgain) = await import.ImportWorkEntry(zip).WaitAsync(TimeSpan.FromSeconds(10));
        Assert.False(resultAgain.Success);
        SelectWorkToImportModel choice = Assert.Single(sameAgain!);
        Assert.Equal(copy.CodeID, choice.WorkLibrary.CodeID);
        choice.Choice = Choice.ImportNew;
        var (added, confirmed) = await import.ConfirmImportWork(sameAgain!);
        Assert.True(confirmed.Success);
        Assert.NotEqual(copy.CodeID, Assert.Single(added!.OfType<WorkInfo>()).CodeID);
    }
}
