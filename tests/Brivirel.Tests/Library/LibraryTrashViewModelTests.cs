/*
 * Checks the trash page: purging old items, listing the rest, restoring one and asking the library
 * to reload. LibraryTrash and the view model share one mutable Clock. This lets the test age the
 * first item by 35 days before the second is trashed.
 */
using System.Reactive.Linq;
using Brivirel.Business.Files;
using Brivirel.Tests.ViewModels;
using Brivirel.ViewModels.Library;

namespace Brivirel.Tests.Library;

/// <summary>Library > Trash through LibraryTrashViewModel over a LibraryTrash in a temporary library.</summary>
public sealed class LibraryTrashViewModelTests : IDisposable, IClassFixture<Brivirel.Tests.Main.MainFixture>
{
    /// <summary>
    /// TimeProvider whose UTC time is only what Now is set to, so the test moves time forward by
    /// assigning Now.
    /// </summary>
    sealed class Clock(DateTimeOffset now) : TimeProvider
    {
        public DateTimeOffset Now = now;
        public override DateTimeOffset GetUtcNow() => Now;
    }

    readonly string library = Directory.CreateTempSubdirectory("brivirel-trashvm-").FullName;
    readonly ViewModelServices services = new();
    public void Dispose() => Directory.Delete(library, true);

    string Work(string name)
    {
        string work = Directory.CreateDirectory(Path.Combine(library, "Project", "Experiment", name)).FullName;
        File.WriteAllText(Path.Combine(work, "quartz.xy"), "10 100");
        return work;
    }

    [Fact]
    public async Task Old_items_are_purged_and_a_listed_work_is_restored_and_the_library_reloaded()
    {
        Clock clock = new(new DateTimeOffset(2026, 5, 1, 12, 0, 0, TimeSpan.Zero));
        LibraryTrash trash = new(() => library, clock: clock);
        string old = Work("Old"), recent = Work("Recent");
        Assert.True(trash.MoveFolderToTrash(old, LibraryTrashKind.Work, "Old").Success);
        // Trashing the second work 35 days later leaves the first one 35 days older when the view
        // model purges at the same clock time.
        clock.Now = clock.Now.AddDays(35);
        Assert.True(trash.MoveFolderToTrash(recent, LibraryTrashKind.Work, "Recent").Success);

        LibraryTrashViewModel vm = new(trash, _clock: clock);
        int reloads = 0;
        vm.SetReloadLibrary(() => { reloads++; return Task.CompletedTask; });
        await vm.PurgeAndLoadAsync();

        TrashItemViewModel row = Assert.Single(vm.Items);
        Assert.Equal("Recent", row.Title);
        await vm.RestoreCommand.Execute(row);

        Assert.True(File.Exists(Path.Combine(recent, "quartz.xy")));
        // The old work was trashed and then purged, so its original folder stays gone; only the
        // restored work comes back.
        Assert.False(Directory.Exists(old));
        Assert.Empty(vm.Items);
        Assert.True(vm.IsEmpty);
        // One restore triggers exactly one reload through the callback set with SetReloadLibrary.
        Assert.Equal(1, reloads);
    }
}
