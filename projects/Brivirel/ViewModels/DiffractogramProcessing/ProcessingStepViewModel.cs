using System.Reactive;
using Unit = ReactiveUI.Primitives.RxVoid;
using System.Windows.Input;
using Brivirel.ViewModels.Base;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>The state of one processing step, with its tool tips and its commands.</summary>
public sealed partial class ProcessingStepViewModel : ViewModelBase
{
    /// <summary>
    /// Set once the run, step and clear commands are in place, so a second attachment is refused
    /// instead of swapping the commands under bound views.
    /// </summary>
    private bool commandsAttached;

    /// <summary>
    /// The stop factory gets the running flag as its can execute source, so stop is enabled only
    /// while the step runs; the other three commands come later through AttachCommands.
    /// </summary>
    internal ProcessingStepViewModel(ProcessingStepKind kind, string title, Func<IObservable<bool>, ReactiveCommand<Unit, Unit>> stopFactory)
    {
        ArgumentNullException.ThrowIfNull(title);
        ArgumentNullException.ThrowIfNull(stopFactory);

        Kind = kind;
        Title = title;
        // Built before the subscriptions below and never replaced, so views bound to StopCommand
        // keep the same command for the step's whole life.
        StopCommand = stopFactory(this.WhenAnyValue(x => x.IsRunning));

        // The label, the stale hint and the three state flags are computed from State with no
        // backing field, so each has to be announced again whenever State changes or bound views
        // keep the old value.
        this.WhenAnyValue(x => x.State).Subscribe(_ =>
        {
            this.RaisePropertyChanged(nameof(StateLabel));
            this.RaisePropertyChanged(nameof(StaleHint));
            this.RaisePropertyChanged(nameof(IsPending));
            this.RaisePropertyChanged(nameof(IsDone));
            this.RaisePropertyChanged(nameof(IsStale));
        });

        // CanRun and the run tool tip depend on both the reason and the running flag; a change to
        // either must refresh both.
        this.WhenAnyValue(x => x.DisabledReason, x => x.IsRunning).Subscribe(_ =>
        {
            this.RaisePropertyChanged(nameof(CanRun));
            this.RaisePropertyChanged(nameof(RunToolTip));
        });

        // The same for the single step command, which has its own reason, separate from the run
        // reason.
        this.WhenAnyValue(x => x.StepDisabledReason, x => x.IsRunning).Subscribe(_ =>
        {
            this.RaisePropertyChanged(nameof(CanStep));
            this.RaisePropertyChanged(nameof(StepToolTip));
        });

        // The title tool tip adds the method name only when one is set, so it must follow
        // MethodName.
        this.WhenAnyValue(x => x.MethodName).Subscribe(_ =>
            this.RaisePropertyChanged(nameof(TitleToolTip)));
    }

    /// <summary>Which processing step this describes.</summary>
    public ProcessingStepKind Kind { get; }

    /// <summary>Position of the step in the workflow, from 1.</summary>
    public int Number => (int)Kind;

    /// <summary>The name of the step itself, without its number.</summary>
    public string Title { get; }

    /// <summary>The step name with its number, for the displays that show the running number.</summary>
    public string NumberedTitle => $"{Number}. {Title}";

    /// <summary>The method chosen for this step.</summary>
    [Reactive]
    public partial string MethodName { get; internal set; }

    /// <summary>The lifecycle state of this step.</summary>
    [Reactive]
    public partial ProcessingStepState State { get; internal set; }

    /// <summary>The short label of that state, without the stale hint.</summary>
    public string StateLabel => State switch
    {
        ProcessingStepState.Running => "Running",
        ProcessingStepState.Done => "Done",
        ProcessingStepState.Stale => "Out of date",
        _ => "Pending"
    };

    /// <summary>Whether this step has not yet been done.</summary>
    public bool IsPending => State == ProcessingStepState.Pending;

    /// <summary>Whether this step has results to show.</summary>
    public bool IsDone => State == ProcessingStepState.Done;

    /// <summary>Whether this step's results are out of date, so the step has to be run again.</summary>
    public bool IsStale => State == ProcessingStepState.Stale;

    /// <summary>The step with its number and the method chosen for it.</summary>
    public string TitleToolTip => MethodName is null ? NumberedTitle : NumberedTitle + ", " + MethodName;

    /// <summary>The detailed line of the state, with the stale hint.</summary>
    [Reactive]
    public partial string StatusText { get; internal set; }

    /// <summary>Whether this step is running right now.</summary>
    [Reactive]
    public partial bool IsRunning { get; internal set; }

    /// <summary>Why running this step is blocked, or null when it can run.</summary>
    [Reactive]
    public partial string? DisabledReason { get; internal set; }

    /// <summary>Why running this step on its own is blocked, or null when it can run.</summary>
    [Reactive]
    public partial string? StepDisabledReason { get; internal set; }

    /// <summary>Whether this step can be run right now.</summary>
    public bool CanRun => DisabledReason is null && IsRunning == false;

    /// <summary>Whether this step can be run on its own right now.</summary>
    public bool CanStep => StepDisabledReason is null && IsRunning == false;

    /// <summary>The tool tip of the run command: what it does, or why it can't, for this step.</summary>
    public string RunToolTip => DisabledReason ?? (Kind == ProcessingStepKind.SearchMatch
        ? "Run: " + Action
        : "Run: " + Action + " on the selected files, running first every earlier step that is missing");

    /// <summary>The tool tip of the single step command: what it does, or why it can't, for this step.</summary>
    public string StepToolTip => StepDisabledReason ?? "Step: " + Action + " on the selected files, using only the earlier results that exist";

    /// <summary>The tool tip of the clear command: what it removes, for this step.</summary>
    public string ClearToolTip => Kind switch
    {
        ProcessingStepKind.ProfileFit => "Clear: remove the profile fit for the selected files",
        ProcessingStepKind.SearchMatch => "Clear: remove the chosen phases and every search match result",
        _ => "Clear: remove the " + Result + " and every step after it for the selected files"
    };

    /// <summary>The tool tip of the stop command: what it stops, for this step.</summary>
    public string StopToolTip => "Stop: stop " + Title + " and keep the steps already done";

    /// <summary>What running the step performs, for its tool tips.</summary>
    private string Action => Kind switch
    {
        ProcessingStepKind.Denoise => "denoise the data",
        ProcessingStepKind.Background => "estimate the background",
        ProcessingStepKind.KAlpha2 => "remove the Kα2 contribution",
        ProcessingStepKind.Peaks => "detect the peaks",
        ProcessingStepKind.ProfileFit => "fit the peak profiles",
        _ => "identify phases by matching the peak list against the databases"
    };

    /// <summary>The result the step leaves, for its tool tips.</summary>
    private string Result => Kind switch
    {
        ProcessingStepKind.Denoise => "denoised data",
        ProcessingStepKind.Background => "background",
        ProcessingStepKind.KAlpha2 => "Kα2 elimination",
        _ => "peak list"
    };

    /// <summary>The hint telling the user to run the step again, when its results are out of date.</summary>
    public string? StaleHint => State == ProcessingStepState.Stale ? $"Results are out of date: run step {Number} again" : null;

    /// <summary>The command that runs this step and every earlier step that is missing, for the selected files.</summary>
    public ICommand RunCommand { get; private set; }

    /// <summary>The command that performs this step on its own, for the selected files, using only the earlier results that exist.</summary>
    public ICommand StepCommand { get; private set; }

    /// <summary>The command that removes this step's result for the selected files.</summary>
    public ICommand ClearCommand { get; private set; }

    /// <summary>
    /// Must be called exactly once, after construction; until then the three command properties
    /// hold no command.
    /// </summary>
    internal void AttachCommands(ICommand run, ICommand step, ICommand clear)
    {
        // A second call throws and leaves the first commands in place.
        if (commandsAttached)
        {
            throw new InvalidOperationException("The step commands were already attached.");
        }

        // Marked before the assignments, which cannot fail, so the flag and the commands are
        // always set together.
        commandsAttached = true;
        RunCommand = run;
        StepCommand = step;
        ClearCommand = clear;
    }

    /// <summary>The command that stops this step and keeps the steps already done.</summary>
    public ReactiveCommand<Unit, Unit> StopCommand { get; }
}
