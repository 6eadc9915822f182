using System.Reactive.Linq;
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using Brivirel.Business.Files;
using Brivirel.Models.Basic;
using Brivirel.Models.Files;
using Brivirel.Tests.ViewModels;
using Brivirel.ViewModels.Files;

namespace Brivirel.Tests.Files;

/// <summary>
/// Data > file list through FilesListViewModel over FilesBusiness and the library's recycle bin, in a
/// temporary work folder.
/// </summary>
public sealed class FilesListTests : IDisposable, IClassFixture<Brivirel.Tests.Main.MainFixture>
{
    readonly string root = Directory.CreateTempSubdirectory("brivirel-files-").FullName;
    readonly ViewModelServices services = new();

    public void Dispose() => Directory.Delete(root, true);

    // Job: a data file added to the work is listed as data; deleting it moves it to the recycle bin
    // and off the list.
    [Fact]
    public async Task A_data_file_is_added_to_the_work_and_deleted()
    {
        var pool = new PoolBrivirel(new FileServices());
        pool.SetFolderUser(root);
        string work = Directory.CreateDirectory(Path.Combine(pool.FolderWorks!, "W")).FullName;
        pool.SetWorkActive(work, null);
        Locator.ConstantContainer.RegisterConstant<ILibraryTrash>(new LibraryTrash(() => pool.FolderLibrary!));
        var files = new FilesListViewModel(null!, new FilesBusiness(new FileServices()));
        await files.SetPool(pool);
        Assert.True(files.NoFilesToShow);

        string data = Path.Combine(root, "quartz.xy");
        File.WriteAllText(data, "10 100\n10.02 120\n10.04 90\n");
        await files.ImportAsync([data]);

        var listed = Assert.Single(files.FilesToShow);
        Assert.Equal(FileWorkType.Data, listed.Type);
        Assert.Equal(["quartz.xy"], files.DataFilesAmong(["quartz.xy", "notes.txt"]));
        files.SetSelectedFiles([listed]);
        await files.DeleteFilesCommand.Execute();

        Assert.Empty(files.FilesToShow);
        Assert.False(File.Exists(Path.Combine(work, "quartz.xy")));
        Assert.Single(Locator.ConstantContainer.Resolve<ILibraryTrash>()!.List());
    }
}
