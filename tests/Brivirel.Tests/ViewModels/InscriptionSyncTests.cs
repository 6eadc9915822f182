using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Brivirel.Business.Files;
using Brivirel.ViewModels.Pelrenia;

namespace Brivirel.Tests.ViewModels;

public class InscriptionSyncTests
{
    // The open Workfile.sin changed on disk: with unsaved edits the editor keeps its text and the
    // disk text waits; a clean editor reloads; a running job's writes are left alone.
    [Fact]
    public void OutsideChangeReloadsOrWaitsBehindUnsavedEdits()
    {
        string file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Workfile.sin");
        File.WriteAllText(file, "a");
        using var sync = new InscriptionSyncController(new InscriptionFileWatcher(), null, null);
        sync.Open(file, "a");

        Assert.Equal(InscriptionReloadDecision.ConflictKeepEditor, sync.Decide(new(file, "b", DateTime.UtcNow), true, false, "a"));
        Assert.True(sync.HasConflict);
        Assert.Equal("b", sync.TakePendingExternalText());
        Assert.False(sync.HasConflict);

        Assert.Equal(InscriptionReloadDecision.Reload, sync.Decide(new(file, "c", DateTime.UtcNow), false, false, "b"));
        Assert.Equal(InscriptionReloadDecision.IgnoreRunActive, sync.Decide(new(file, "d", DateTime.UtcNow), false, true, "c"));
        Assert.Equal(InscriptionReloadDecision.Ignore, sync.Decide(new(file, "c", DateTime.UtcNow), false, false, "c"));
    }

    // A change to the file open before arrives after the editor opened another: it is not applied.
    [Fact]
    public void ChangeToThePreviousFileIsNotApplied()
    {
        string folder = Directory.CreateTempSubdirectory().FullName, old = Path.Combine(folder, "old.sin"), file = Path.Combine(folder, "Workfile.sin");
        File.WriteAllText(old, "a");
        File.WriteAllText(file, "b");
        using var sync = new InscriptionSyncController(new InscriptionFileWatcher(), null, null);
        sync.Open(old, "a");
        sync.Open(file, "b");

        Assert.Equal(InscriptionReloadDecision.Ignore, sync.Decide(new(old, "a2", DateTime.UtcNow), false, false, "b"));
    }

    // Watched without a known text, the file as it reads then is known: touching it unchanged is no
    // outside change, the next real change is.
    [Fact]
    public async Task WatchWithoutKnownTextTakesTheDiskText()
    {
        string file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Workfile.sin");
        File.WriteAllText(file, "a");
        using var watcher = new InscriptionFileWatcher(TimeSpan.FromMilliseconds(100));
        var first = watcher.Changes.FirstAsync().Timeout(TimeSpan.FromSeconds(10)).ToTask();
        watcher.Watch(file, null!);

        File.WriteAllText(file, "a");
        await Task.Delay(1000);
        File.WriteAllText(file, "b");

        Assert.Equal("b", (await first).Text);
    }
}
