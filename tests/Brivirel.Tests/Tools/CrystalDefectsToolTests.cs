using System.Collections.Concurrent;
using BaseLibrary;
using Brivirel.Tests.ViewModels;
using Brivirel.ViewModels.Tools.CrystalDefects;
using Pelrenia.CIF;
using Pelrenia.Objects.Crystallography.Defects;

namespace Brivirel.Tests.Tools;

public class CrystalDefectsToolTests
{
    // alpha-Po: simple cubic, one atom per cell.
    internal const string PoloniumCell = "Cell \"P m -3 m\" 3.35\n\tPo \"Po1\" 0 0 0 1 0.01\n";

    [Fact]
    public async Task ATypedCellIsBuiltAsAVacancyBlockWithOneSiteEmpty()
    {
        _ = new ViewModelServices();
        var tool = new CrystalDefectsToolViewModel(reader: new CellInscriptionReader());

        // A Cell typed in the editor is built after the typing pause (the default preset's block may come first).
        tool.CellText = PoloniumCell;
        for (int i = 0; i < 100 && tool.Block?.Atoms.All(a => a.Element == "Po") != true; i++)
            await Task.Delay(50);
        await tool.GenerateTask;

        Assert.Equal(DefectKind.Vacancy, tool.SelectedDefect!.Kind);
        Assert.NotNull(tool.Block);
        Assert.Equal(tool.CellsA * tool.CellsB * tool.CellsC - 1, tool.Block!.Atoms.Count);
        // The block is drawn: the scene of the 3D view holds it.
        tool.Structure.EnsureScene();
        Assert.NotNull(tool.Structure.Scene);
    }

    [Fact]
    public async Task TheToolComesBackWithTheDefectAndCellItClosedWith()
    {
        _ = new ViewModelServices();
        string folder = Directory.CreateTempSubdirectory().FullName;
        var tool = new CrystalDefectsToolViewModel(reader: new CellInscriptionReader());
        tool.SetSettingsFolder(folder);
        tool.CellText = PoloniumCell;
        tool.SelectedDefect = tool.Defects.First(d => d.Kind == DefectKind.EdgeDislocation && d.Mechanism is null);
        tool.Closing();

        var reopened = new CrystalDefectsToolViewModel(reader: new CellInscriptionReader());
        reopened.SetSettingsFolder(folder);

        Assert.Equal(DefectKind.EdgeDislocation, reopened.SelectedDefect!.Kind);
        Assert.Equal(PoloniumCell, reopened.CellText);
    }

    // The dissociation (a Copper block of 8192 atoms) draws its atoms in every frame: its frames were built under the
    // still scene's budget of 3000 atoms and came out empty.
    [Fact]
    public async Task TheDissociationDrawsItsAtomsInEveryFrame()
    {
        _ = new ViewModelServices();
        var tool = new CrystalDefectsToolViewModel(reader: new CellInscriptionReader());
        tool.Structure.EnsureScene();

        tool.SelectedDefect = tool.ModelItems!.First(d => d.Mechanism == DefectAnimationKind.Dissociation);
        for (int i = 0; i < 1200 && tool.Structure.Sequence is null; i++)
            await Task.Delay(50);

        Assert.NotNull(tool.Structure.Sequence);
        Assert.All(tool.Structure.Sequence!.Frames, frame => Assert.NotEmpty(frame.Items));
    }

    // A setting changed on the UI thread while a throttled rebuild is due (and waits for the UI thread) must not hang both:
    // restoring a saved edge dislocation on opening Tools did.
    [Fact]
    public async Task ChangingASettingWhileARebuildIsDueDoesNotHang()
    {
        _ = new ViewModelServices();
        var ui = new OwnUIThread();
        var tool = await ui.RunOnUIThreadAsync(() => new CrystalDefectsToolViewModel(reader: new CellInscriptionReader(), ui: ui));

        Task edit = ui.RunOnUIThreadAsync(() =>
        {
            tool.RelaxVacancy = !tool.RelaxVacancy;
            Thread.Sleep(CrystalDefectsToolViewModel.GenerateDelay * 3);
            tool.AnimationFrames += 1;
        });

        Assert.Same(edit, await Task.WhenAny(edit, Task.Delay(5000)));
    }

    /// <summary>A UI thread of its own: work from other threads is queued to it, RunOnUIThread waits for it.</summary>
    sealed class OwnUIThread : IUIThreadServices
    {
        readonly BlockingCollection<Action> queue = new();
        readonly Thread thread;
        public OwnUIThread()
        {
            thread = new Thread(() => { foreach (var action in queue.GetConsumingEnumerable()) action(); }) { IsBackground = true };
            thread.Start();
        }
        public bool IsOnUIThread => Thread.CurrentThread == thread;
        public void RunOnUIThread(Action action) { if (IsOnUIThread) action(); else RunOnUIThreadAsync(action).Wait(); }
        public T RunOnUIThread<T>(Func<T> function) => IsOnUIThread ? function() : RunOnUIThreadAsync(function).Result;
        public Task RunOnUIThreadAsync(Action action) => RunOnUIThreadAsync<object?>(() => { action(); return null; });
        public Task<T> RunOnUIThreadAsync<T>(Func<T> function)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            queue.Add(() => { try { done.SetResult(function()); } catch (Exception e) { done.SetException(e); } });
            return done.Task;
        }
    }
}
