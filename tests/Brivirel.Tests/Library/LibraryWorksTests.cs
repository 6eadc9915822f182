using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Reflection;
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using Brivirel.Business.Library;
using Brivirel.Models.Basic;
using Brivirel.Models.HubWorks;
using Brivirel.Tests.ViewModels;
using Brivirel.ViewModels.Library;
using Brivirel.ViewModels.Works;
using ElmeVex;

namespace Brivirel.Tests.Library;

/// <summary>
/// Library > Works through LibraryWorksViewModel with the business objects LibraryBootstrappers
/// registers, over a library in a temporary user folder.
/// </summary>
public sealed class LibraryWorksTests : IDisposable, IClassFixture<Brivirel.Tests.Main.MainFixture>
{
    readonly string root = Directory.CreateTempSubdirectory("brivirel-library-").FullName;
    readonly ViewModelServices services = new();

    // As LibraryBootstrappers registers it: the works' models reach their folders through it.
    public LibraryWorksTests() => Locator.ConstantContainer.RegisterConstant<IWorkStorageService>(new WorkStorageService(new FileServices()));

    public void Dispose() => Directory.Delete(root, true);

    /// <summary>The dialogs the user answers: the New work window gets files and "Create work", file pickers give <see cref="Picked"/>.</summary>
    public class User : DispatchProxy
    {
        public static string[] Picked = [];
        public static string Saved = "";
        public static string? NewExperiment;
        protected override object? Invoke(MethodInfo? method, object?[]? args)
        {
            switch (method!.Name)
            {
                case nameof(IDialogService.FromViewModelDialog):
                    if (args![0] is not NewWorkDialogViewModel dialog) return Task.FromResult<bool?>(true);
                    dialog.AddFiles(Picked);
                    if (NewExperiment is not null) (dialog.SelectedExperiment, dialog.NewExperimentTitle) = (dialog.Experiments[^1], NewExperiment);
                    return Task.FromResult<bool?>(true);
                case nameof(IDialogService.ConfirmDialog): return Task.FromResult<bool?>(true);
                case nameof(IDialogService.OpenFile): return Task.FromResult(Picked);
                case nameof(IDialogService.SaveFile): return Task.FromResult(Saved);
                default: return Task.FromResult<string>(null!);
            }
        }
    }

    /// <summary>What the view model reports as an error; the jobs expect none.</summary>
    sealed class Errors : List<Exception>, IExceptionServices
    {
        public Task SendException(Exception exception, bool keepWhenOffline, string? messageExtra, string? osVersion) { Add(exception); return Task.CompletedTask; }
        public bool IsConnectedToInternet() => false;
        public bool TelemetryEnabled { get; set; }
    }
    readonly Errors errors = [];

    PoolBrivirel pool = null!;

    async Task<LibraryWorksViewModel> Library(string name)
    {
        pool = new PoolBrivirel(new FileServices());
        pool.SetFolderUser(Directory.CreateDirectory(Path.Combine(root, name)).FullName);
        Directory.CreateDirectory(pool.FolderWorks!);
        var codes = new PoolCodeID();
        codes.SetFolderLibrary(pool.FolderWorks!);
        // As LibraryBootstrappers registers it: the view models and the entries read from disk share it.
        Locator.ConstantContainer.RegisterConstant<IPoolCodeID>(codes);
        var works = new LibraryWorksViewModel([], [], () => Task.CompletedTask, null,
            new LibraryWorkBusiness(codes, new FileTXTIO(), new WorkStorageService(new FileServices())),
            new LibraryWorkExportBusiness(new FileServices(), new TaskQueue(), new TaskQueue()),
            dialog: DispatchProxy.Create<IDialogService, User>(), exceptionServices: errors,
            libraryEventWatcher: new LibraryEventWatcher(useFileSystemWatcher: false));
        await works.SetPool(pool);
        await works.GetLibrary();
        return works;
    }

    // A new work from the dialog gets its folder and Properties.xml under a project and an
    // experiment, becomes the active work and hands its data file on.
    [Fact]
    public async Task A_new_work_is_written_opened_and_given_its_data_file()
    {
        var works = await Library("A");
        string data = Path.Combine(root, "quartz.xy");
        File.WriteAllText(data, "10 100\n10.02 120\n");
        (User.Picked, User.NewExperiment) = ([data], null);
        LibraryWorksViewModel.NewWorkResult? created = null;
        using var _ = works.WorkCreated.Subscribe(x => created = x);

        WorkInfo work = (await works.NewWorkAsync())!;
        Assert.Empty(errors);

        Assert.True(File.Exists(Path.Combine(work.GetFolder(), "Properties.xml")));
        Assert.IsType<ExperimentInfo>(work.GetParent());
        Assert.Equal([data], created!.Files);
        Assert.Same(work, created.Work);

        // The data file imported into the work after its pane was made counts in the size the pane shows
        // when the page comes back.
        works.IsPropertiesShow = true;
        for (int i = 0; i < 200 && works.PropertiesToShow?.WorkInfoBase != work; i++) await Task.Delay(25);
        var shown = works.PropertiesToShow;
        File.WriteAllText(Path.Combine(work.GetFolder(), "quartz.xy"), new string('1', 57000));
        works.ViewAppeared();
        for (int i = 0; i < 200 && works.PropertiesToShow == shown; i++) await Task.Delay(25);
        Assert.Equal("57 KB", works.PropertiesToShow!.SizeText);
    }

    // The works read from the library at start are ready to open (a work not ready shows only a loading ring).
    [Fact]
    public async Task The_works_read_at_start_are_ready()
    {
        var business = new LibraryWorkBusiness(new PoolCodeID(), new FileTXTIO(), new WorkStorageService(new FileServices()));
        var works = await Library("R");
        (User.Picked, User.NewExperiment) = ([], null);
        await works.NewWorkAsync();

        await business.GetLibrary(pool.FolderWorks!);
        Assert.All(business.SourceEnties.Items, entry => Assert.True(entry.IsReady));
    }

    // A project folder that lost its Properties.xml is read back as recovered, also with no notifier set.
    [Fact]
    public async Task A_project_without_its_properties_is_read_as_recovered()
    {
        var business = new LibraryWorkBusiness(new PoolCodeID(), new FileTXTIO(), new WorkStorageService(new FileServices()));
        string works = Directory.CreateDirectory(Path.Combine(root, "V")).FullName;
        Directory.CreateDirectory(Path.Combine(works, "P0000000001"));

        await business.GetLibrary(works);
        Assert.Equal("RECOVERED", Assert.Single(business.SourceEnties.Items).Title);
    }

    // Renaming writes the new title and moving carries the folder under the other experiment.
    [Fact]
    public async Task A_work_is_renamed_and_moved_to_another_experiment()
    {
        var works = await Library("B");
        (User.Picked, User.NewExperiment) = ([], null);
        WorkInfo work = (await works.NewWorkAsync())!;
        User.NewExperiment = "300 K";
        WorkInfo other = (await works.NewWorkAsync())!;
        User.NewExperiment = null;
        var target = (ExperimentInfo)other.GetParent()!;
        Assert.False(works.Rename(work, " "));
        Assert.True(works.Rename(work, "Quartz 300 K"));

        Assert.True(await works.MoveToAsync(work, target));

        Assert.Same(target, work.GetParent());
        Assert.StartsWith(target.GetFolder(), work.GetFolder());
        Assert.Contains("Quartz 300 K", File.ReadAllText(Path.Combine(work.GetFolder(), "Properties.xml")));
    }

    // A title typed in the properties pane with a pause after a space keeps that space: the save during the pause
    // does not take it out of the field, so "Quartz 30" is saved, not "Quartz30".
    [Fact]
    public async Task A_pause_after_a_space_in_the_properties_title_keeps_the_space()
    {
        var works = await Library("T");
        (User.Picked, User.NewExperiment) = ([], null);
        WorkInfo work = (await works.NewWorkAsync())!;
        var clock = new System.Reactive.Concurrency.HistoricalScheduler();
        var properties = new TilePropertiesViewModel(work, () => { }, clock);

        foreach (string typed in new[] { "Q", "Quartz", "Quartz " }) properties.Title = typed;
        clock.AdvanceBy(TimeSpan.FromSeconds(2));
        foreach (string typed in new[] { properties.Title + "3", properties.Title + "30" }) properties.Title = typed;
        clock.AdvanceBy(TimeSpan.FromSeconds(2));
        properties.IsClosing();

        Assert.Equal("Quartz 30", work.Title);
        Assert.Contains("Quartz 30", File.ReadAllText(Path.Combine(work.GetFolder(), "Properties.xml")));
    }

    // Move offers a work the experiments it may go to (not projects, which refuse a work) and moves it there,
    // in the tree too.
    [Fact]
    public async Task Move_offers_a_work_the_other_experiments_and_moves_it_to_the_one_chosen()
    {
        var works = await Library("G");
        (User.Picked, User.NewExperiment) = ([], null);
        WorkInfo work = (await works.NewWorkAsync())!;
        User.NewExperiment = "300 K";
        WorkInfo other = (await works.NewWorkAsync())!;
        User.NewExperiment = null;
        WorkInfoBase[] offered = [];
        works.SetViewInteractionInvoke((_, args) =>
        {
            offered = ((IEnumerable<WorkInfoBase>)((object[])args)[1]).ToArray();
            return Task.FromResult<object>(offered.FirstOrDefault()!);
        });

        await ((ITileCommandHost)works).MoveAsync(work);

        Assert.Equal([other.GetParent()!], offered);
        Assert.Same(other.GetParent(), work.GetParent());
        // The tree shows it at its new place.
        Assert.Same(other.GetParent(), works.Tree.NodeOf(work)!.Parent!.Model);
    }

    // The library exported to a zip comes back in another library with its data file, under
    // the same project.
    [Fact]
    public async Task Works_exported_to_zip_are_imported_into_another_library()
    {
        var source = await Library("C");
        string data = Path.Combine(root, "corundum.xy");
        File.WriteAllText(data, "20 50\n");
        (User.Picked, User.NewExperiment) = ([], null);
        WorkInfo work = (await source.NewWorkAsync())!;
        File.Copy(data, Path.Combine(work.GetFolder(), "corundum.xy"));
        User.Saved = Path.Combine(root, "library.zip");
        await source.ExportCommand.Execute();
        Assert.True(File.Exists(User.Saved));

        var target = await Library("D");
        User.Picked = [User.Saved];
        await target.ImportCommand.Execute();

        LibraryTreeNode project = Assert.Single(target.Tree.Roots);
        Assert.Equal(work.GetParent()!.GetParent()!.Title, project.Title);
        string copy = Assert.Single(Directory.GetFiles(Path.Combine(root, "D"), "corundum.xy", SearchOption.AllDirectories));
        Assert.Equal("20 50\n", File.ReadAllText(copy));
    }

    // Closing the active work clears it from the application state; at the next start
    // the library read from disk opens it again by its code, as Home's recent works do.
    [Fact]
    public async Task The_active_work_is_closed_and_reopened_from_the_library_on_disk()
    {
        var works = await Library("E");
        (User.Picked, User.NewExperiment) = ([], null);
        WorkInfo work = (await works.NewWorkAsync())!;
        Assert.Equal(work.GetFolder(), pool.FolderWorkActive);

        await works.CloseWorkCommand.Execute();
        Assert.Null(works.WorkActive);
        Assert.Null(pool.FolderWorkActive);

        var next = await Library("E");
        Assert.True(await next.OpenWorkByCodeAsync(work.CodeID));
        Assert.Equal((work.Title, work.GetFolder()), (next.WorkActive!.Title, pool.FolderWorkActive));
        Assert.Empty(errors);
    }

    // Read again from disk (Reload), the project's tile counts its work and the entries carry the last
    // write time of their files, as the Modified column and the recent works show it.
    [Fact]
    public async Task The_library_read_again_counts_and_dates_the_works()
    {
        var works = await Library("F");
        (User.Picked, User.NewExperiment) = ([], null);
        WorkInfo work = (await works.NewWorkAsync())!;
        string data = Path.Combine(work.GetFolder(), "quartz.xy");
        File.WriteAllText(data, "10 100\n");
        File.SetLastWriteTime(data, new DateTime(2030, 1, 2, 3, 4, 5));

        var again = await Library("F");
        // The tiles are made on the task pool.
        for (int i = 0; i < 200 && again.TilesToShow.Count == 0; i++) await Task.Delay(25);
        TileViewModel project = Assert.Single(again.TilesToShow);
        Assert.Equal("1 experiment, 1 work", project.CountText);
        Assert.Equal("2030-01-02", project.ModifiedText);
    }

    // Read again from disk, a project's size holds each file of its folder once (Salts showed 571 KB for 223 KB).
    [Fact]
    public async Task The_library_read_again_sizes_a_project_by_its_files_once()
    {
        var works = await Library("S");
        (User.Picked, User.NewExperiment) = ([], null);
        WorkInfo work = (await works.NewWorkAsync())!;
        File.WriteAllText(Path.Combine(work.GetFolder(), "quartz.xy"), new string('1', 57000));

        var again = await Library("S");
        for (int i = 0; i < 200 && again.TilesToShow.Count == 0; i++) await Task.Delay(25);
        WorkInfoBase project = Assert.Single(again.TilesToShow).WorkInfoBase!;
        long bytes = new DirectoryInfo(project.GetFolder()).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
        Assert.Equal(bytes / 1000d, project.Size, 6);
    }
}
