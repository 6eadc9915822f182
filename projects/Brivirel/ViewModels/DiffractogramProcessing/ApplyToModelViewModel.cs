/*
 * Drives an "apply to model" button. Its command runs the supplied callback only while no
 * missing-input reason is pending, nothing is busy and the insertion host allows inserting.
 * IsApplied becomes true only when that callback returns true. Tip is recomputed whenever the
 * missing reason, the insertion block reason or StaleHint changes, and takes the first non-null of
 * them in that order, falling back to the ready text.
 */
using System.Reactive;
using Unit = ReactiveUI.Primitives.RxVoid;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Brivirel.ViewModels.Base;
using ReactiveUI;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>Reusable state for an "Apply to model" button: runs an apply callback,
/// tracks whether it has succeeded, and keeps a tip that names what blocks the apply
/// or, when nothing does, the ready text.</summary>
public sealed partial class ApplyToModelViewModel : ViewModelBase
{
    private readonly Func<Task<bool>> apply;

    public ApplyToModelViewModel(
        Func<Task<bool>> apply,
        IObservable<string?> missing,
        IObservable<bool> isBusy,
        string readyTip,
        Func<IModelInsertionHost?>? modelInsertion = null)
    {
        ArgumentNullException.ThrowIfNull(apply);
        ArgumentNullException.ThrowIfNull(missing);
        ArgumentNullException.ThrowIfNull(isBusy);
        this.apply = apply;
        Func<IModelInsertionHost?> modelInsertionResolver = modelInsertion ?? (() => ModelInsertionHostAccess.Resolve(null));
        var insertion = ModelInsertionHostAccess.BlockedReason(modelInsertionResolver);
        // CombineLatest emits only after all three sources have produced a value, so the command
        // stays disabled until each one has emitted.
        IObservable<bool> canApply = missing.CombineLatest(isBusy, ModelInsertionHostAccess.CanInsert(modelInsertionResolver), static (reason, busy, insert) => reason is null && !busy && insert);
        Command = ReactiveCommand.CreateFromTask(ApplyAsync, canApply);

        // Tip keeps its empty initial value until both missing and insertion have emitted;
        // WhenAnyValue supplies the current StaleHint at once.
        var tipSource = missing.CombineLatest(insertion, this.WhenAnyValue(x => x.StaleHint), (reason, blocked, stale) => reason ?? blocked ?? stale ?? readyTip);
        tipSource.Subscribe(tip => this.Tip = tip);
    }

    private async Task ApplyAsync()
    {
        // IsApplied is cleared before awaiting, so a callback that returns false or throws leaves
        // it false; ConfigureAwait(true) resumes on the captured context before setting it.
        this.IsApplied = false;
        if (await this.apply().ConfigureAwait(true))
        {
            this.IsApplied = true;
        }
    }

    public void Reset() => this.IsApplied = false;

    [Reactive]
    public partial bool IsApplied { get; private set; }

    [Reactive]
    public partial string? StaleHint { get; internal set; }

    [Reactive]
    public partial string Tip { get; private set; } = string.Empty;

    public ReactiveCommand<Unit, Unit> Command { get; }
}
