using System.Reactive.Linq;
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using Brivirel.Business.Files;
using Brivirel.Models.Basic;
using Brivirel.Models.Files;
using Brivirel.Tests.ViewModels;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Files;
using Brivirel.ViewModels.Main;
using Brivirel.ViewModels.Pelrenia;
using ReactiveUI;

namespace Brivirel.Tests.Files;

/// <summary>
/// Data > file list through FilesListViewModel over FilesBusiness and the library's recycle bin, in a
/// temporary work folder.
/// </summary>
public sealed class FilesListTests : IDisposable, IClassFixture<Brivirel.Tests.Main.MainFixture>
{
    readonly string root = Directory.CreateTempSubdirectory("brivirel-files-").FullName;
    readonly ViewModelServices services = new();
    PoolBrivirel pool = null!;

    public void Dispose() => Directory.Delete(root, true);

    async Task<(FilesListViewModel files, FileWorkInfo data)> WorkWithDataAsync(Func<IModelInsertionHost?>? insertion = null, IFileServices? fileServices = null)
    {
        pool = new PoolBrivirel(new FileServices());
        pool.SetFolderUser(root);
        pool.SetWorkActive(Directory.CreateDirectory(Path.Combine(pool.FolderWorks!, "W")).FullName, null);
        var files = new FilesListViewModel(null!, new FilesBusiness(fileServices ?? new FileServices()), fileServices, insertion);
        await files.SetPool(pool);
        string data = Path.Combine(root, "quartz.xy");
        File.WriteAllText(data, "10 100\n10.02 120\n10.04 90\n");
        await files.ImportAsync([data]);
        return (files, Assert.Single(files.FilesToShow));
    }

    // Job: "Use in model" on a data file of the work writes its Experimental into the model.
    [Fact]
    public async Task A_data_file_used_in_the_model_gets_its_Experimental()
    {
        var model = new Library.MyCrystalsTests.WorkModel { Text = "// quartz\n" };
        var (files, data) = await WorkWithDataAsync(() => new ModelInsertionCoordinator(model));
        files.SetSelectedFiles([data]);

        await files.ChangeDataCommand.Execute();

        Assert.Contains("Experimental \"quartz.xy\"", model.Text);
        Assert.Equal(string.Empty, files.MTChangeDataResult);
    }

    // A CIF of the work goes into the model as a phase, and "Use in model" with another data file swaps the
    // Experimental's file (its phase kept); the model then interprets.
    [Fact]
    public async Task A_cif_phase_and_a_swapped_data_file_give_a_model_that_interprets()
    {
        var model = new Library.MyCrystalsTests.WorkModel { Text = "Experimental \"quartz.xy\"\n\tRadiation 1.5406 1\n\tChebyshev 100\n" };
        var (files, data) = await WorkWithDataAsync(() => new ModelInsertionCoordinator(model));
        File.WriteAllText(Path.Combine(data.GetFolder(), "halite.cif"), Pelrenia.CellTextTests.Halite);
        File.WriteAllText(Path.Combine(data.GetFolder(), "halite.xy"), "30 100\n31.7 900\n33 100\n");
        await files.UpdateFileToShowCommand.Execute();

        files.SetSelectedFiles(files.FilesToShow.Where(f => f.Type == FileWorkType.CIF));
        await files.AddModelPhaseCommand.Execute();
        files.SetSelectedFiles(files.FilesToShow.Where(f => f.GetFullName() == "halite.xy"));
        await files.ChangeDataCommand.Execute();

        Assert.Single(model.Text.Split('\n'), l => l.StartsWith("Experimental"));
        Assert.Contains("Experimental \"halite.xy\"", model.Text);
        Assert.Contains("Phase \"Halite\"", model.Text);
        var interpreter = new global::Pelrenia.Interpreter.Interpreter();
        interpreter.SetWorkFolder(data.GetFolder(), "work");
        await interpreter.ExecuteTaskAsync('I', model.Text);
        Assert.Empty(interpreter.GetErrors());
    }

    /// <summary>The file services' text reading, held at a Workfile.sin until Go is set.</summary>
    sealed class HeldRead : FileServicesText, IFileServicesText
    {
        public readonly TaskCompletionSource Go = new(TaskCreationOptions.RunContinuationsAsynchronously);
        public new async Task<string?> ReadTXTAsync(string path)
        {
            if (Path.GetFileName(path) == "Workfile.sin") await Go.Task;
            return await base.ReadTXTAsync(path);
        }
    }

    // A new work made with a data file while another is open - the Data page reads the new work's folder
    // (not awaited) as MainViewModel imports the chosen file, which is copied into the new work all the same.
    [Fact]
    public async Task A_new_work_gets_a_copy_of_its_data_file_while_the_page_reads_its_folder()
    {
        var held = new HeldRead();
        var (files, _) = await WorkWithDataAsync(fileServices: new FileServices(text: held));
        string work = Directory.CreateDirectory(Path.Combine(root, "N")).FullName;
        File.WriteAllText(Path.Combine(work, "Workfile.sin"), "// new work\n");

        pool.SetWorkActive(work, null);
        await files.ImportAsync([Path.Combine(root, "quartz.xy")]);
        held.Go.SetResult();
        await files.WhenAnyValue(x => x.IsUpdatingFileToShow).FirstAsync(x => !x);

        Assert.True(File.Exists(Path.Combine(work, "quartz.xy")));
    }

    // A zip whose name the work already holds is only copied once the user chose; cancelling keeps the old one.
    [Fact]
    public async Task A_zip_already_in_the_work_asks_before_it_is_copied()
    {
        var business = new FilesBusiness(new FileServices());
        string? asked = null;
        business.SetInitialAction(() => { }, (message, _) => { asked = message; return Task.FromResult<bool?>(null); }, _ => Task.CompletedTask);
        string work = Directory.CreateDirectory(Path.Combine(root, "W")).FullName, zip = Path.Combine(root, "scans.zip");
        File.WriteAllText(zip, "new");
        File.WriteAllText(Path.Combine(work, "scans.zip"), "old");

        Assert.False(await business.ProcessZIP(work, zip, false));
        Assert.Contains("scans.zip", asked);
        Assert.Equal(["scans.zip"], Directory.GetFiles(work).Select(Path.GetFileName));
        Assert.Equal("old", File.ReadAllText(Path.Combine(work, "scans.zip")));
    }

    /// <summary>The file services' "open with the default program", noting the path instead.</summary>
    sealed class Opened : FileServicesFile, IFileServicesFile
    {
        public string? Path;
        public new void OpenFile(string path, sbyte os) => Path = path;
    }

    // A broken CIF and a prose file imported with a data file are kept as text files, the data file is
    // data and the work still reloads; "Open Pelrenia File" opens the work's Workfile.sin.
    [Fact]
    public async Task A_broken_cif_and_a_prose_file_beside_data_leave_the_list_working()
    {
        var opened = new Opened();
        var (files, data) = await WorkWithDataAsync(fileServices: new FileServices(file: opened));
        string[] added = [Path.Combine(root, "broken.cif"), Path.Combine(root, "notes.md"), Path.Combine(root, "halite.xy")];
        File.WriteAllText(added[0], "data_broken\n_cell_length_a abc\n_cell_length_b 5.64\n");
        File.WriteAllText(added[1], "# Notes\n\nThe halite pattern was measured on Monday.\n");
        File.WriteAllText(added[2], "30 100\n31.7 900\n33 100\n");

        await files.ImportAsync(added);
        await files.UpdateFileToShowCommand.Execute();

        Assert.Equal([("broken.cif", FileWorkType.Text), ("halite.xy", FileWorkType.Data), ("notes.md", FileWorkType.Text), ("quartz.xy", FileWorkType.Data)],
            files.FilesToShow.Select(f => (f.GetFullName(), f.Type!.Value)).OrderBy(f => f.Item1));
        File.WriteAllText(Path.Combine(data.GetFolder(), "Workfile.sin"), "");
        await files.OpenFilePelreniaInProgramCommand.Execute();
        Assert.True(File.Exists(opened.Path));
    }

    // Job: a data file added to the work is listed as data; deleting it moves it to the recycle bin
    // and off the list.
    [Fact]
    public async Task A_data_file_is_added_to_the_work_and_deleted()
    {
        var (files, data) = await WorkWithDataAsync();
        var trash = new LibraryTrash(() => Path.Combine(root, "Library"));
        Locator.ConstantContainer.RegisterConstant<ILibraryTrash>(trash);

        Assert.Equal(FileWorkType.Data, data.Type);
        Assert.Equal(["quartz.xy"], files.DataFilesAmong(["quartz.xy", "notes.txt"]));
        files.SetSelectedFiles([data]);
        await files.DeleteFilesCommand.Execute();

        Assert.Empty(files.FilesToShow);
        Assert.True(files.NoFilesToShow);
        Assert.False(File.Exists(data.GetPathFile()));
        Assert.Single(trash.List());
    }
}
