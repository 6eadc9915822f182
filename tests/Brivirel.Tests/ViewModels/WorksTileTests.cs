/*
 * Checks that a library tile's commands act through its host. Renaming opens an inline title edit
 * that refuses a blank title. Copy, delete and move reach the host with the tile's work, and
 * whether move is enabled depends on the kind of work.
 */
using Brivirel.Models.HubWorks;
using System.Reactive.Linq;
using Brivirel.ViewModels.Works;

namespace Brivirel.Tests.ViewModels;

public class WorksTileTests
{
    private sealed class Host : ITileCommandHost
    {
        /// <summary>
        /// Each call is recorded as a verb plus the title, so a test can check both order and
        /// target.
        /// </summary>
        public List<string> Calls { get; } = [];
        public Task CopyAsync(WorkInfoBase work) { Calls.Add("copy " + work.Title); return Task.CompletedTask; }
        public Task DeleteAsync(WorkInfoBase work) { Calls.Add("delete " + work.Title); return Task.CompletedTask; }
        public Task MoveAsync(WorkInfoBase work) { Calls.Add("move " + work.Title); return Task.CompletedTask; }
        public Task ExportAsync(WorkInfoBase work) { Calls.Add("export " + work.Title); return Task.CompletedTask; }
        /// <summary>
        /// A reported command error adds "error" to Calls, which would make the exact-list check
        /// below fail.
        /// </summary>
        public void ReportCommandError(Exception ex) => Calls.Add("error");
    }

    // A library tile: rename opens the inline edit on the title and a blank title keeps it open;
    // copy and delete go to the host, and a project can't be moved.
    [Fact]
    public async Task TileCommandsGoThroughTheHost()
    {
        var host = new Host();
        var project = new TileViewModel(new ProjectInfo { Title = "Quartz" }, host);

        // Subscribing to the reactive command's observable is what runs it. Edit mode can be
        // checked straight after.
        project.RenameCommand.Execute().Subscribe();
        Assert.True(project.TitleEdit.IsEditing);
        project.TitleEdit.Text = "  ";
        // A title of only spaces counts as blank. Commit returns false, the editor stays open and
        // the stored title is unchanged.
        Assert.False(project.TitleEdit.Commit());
        Assert.True(project.TitleEdit.IsEditing);
        Assert.Equal("Quartz", project.WorkInfoBase!.Title);

        await project.CopyCommand.Execute();
        await project.DeleteCommand.Execute();
        Assert.Equal(["copy Quartz", "delete Quartz"], host.Calls);
        // CanExecute is an observable, so FirstAsync reads its current value, which is false for a
        // project.
        Assert.False(await project.MoveCommand.CanExecute.FirstAsync());

        var work = new TileViewModel(new WorkInfo { Title = "Run 1" }, host);
        await work.MoveCommand.Execute();
        Assert.Equal("move Run 1", host.Calls[^1]);
    }
}
