using System.Diagnostics;
using Pelrenia.Analysis;
using BaseLibrary;
using Pelrenia.Basic;
using Pelrenia.Objects;
using Pelrenia.Interpreter;
using Pelrenia.Results;
using Pelrenia.Telchar;
using Pelrenia.Workspace;

namespace Pelrenia.Runs;

/// <summary>
/// Shared orchestration for the run-sequence functions.
/// 
/// Owns the long-lived Interpreter and the optional Telchar display. Runs one command at a time
/// behind a gate; a work switched with <see cref="SetWork"/> is applied when the gate is free.
/// </summary>
public sealed partial class WorkRunner : IWorkRunner
{
    public IInterpreter Interpreter { get; }

    private readonly Func<ITelchar>? telcharFactory;
    private readonly IMeasurementTemperatureStore temperatureStore;
    private readonly IMeasurementTemperatureApplier temperatureApplier;
    private ITelchar? telchar;
    private string? folder;
    private string? name;
    private readonly SemaphoreSlim resultsGate = new(1, 1);
    private bool resultsPossible;
    private WorkResultsOutcome? resultsCache;

    private readonly object workLock = new();
    private (string Folder, string Name)? pendingWork;

    /// <param name="terminal">Main Pelrenia terminal that receives progress notifications.</param>
    /// <param name="interpreter">Optional host-owned interpreter.</param>
    /// <param name="telchar">Optional host-owned Telchar instance.</param>
    /// <param name="telcharFactory">Optional factory used to create Telchar lazily when needed.</param>
    /// <param name="temperatureStore">Optional per-work store for temperature points.</param>
    /// <param name="temperatureApplier">Optional section-temperature results applier.</param>
    public WorkRunner(Progress<PelreniaProgressArgument>? terminal = null, IInterpreter? interpreter = null,
       ITelchar? telchar = null, Func<ITelchar>? telcharFactory = null, IMeasurementTemperatureStore? temperatureStore = null,
       IMeasurementTemperatureApplier? temperatureApplier = null)
    {
        this.temperatureStore = temperatureStore ?? new MeasurementTemperatureStore();
        this.temperatureApplier = temperatureApplier ?? new MeasurementTemperatureApplier();

        Interpreter = interpreter ?? new Pelrenia.Interpreter.Interpreter();
        (Interpreter as Pelrenia.Interpreter.Interpreter)?.SetFunctionLimitReader(false);
        if (terminal is not null)
            Interpreter.SetProgressNotification(terminal);
        this.telchar = telchar;
        this.telcharFactory = telcharFactory;
    }

    /// <inheritdoc/>
    public void SetWork(string folder, string name)
    {
        lock (workLock)
        {
            pendingWork = (folder, name);
            resultsCache = null;
            resultsPossible = false;
        }

        // A zero timeout only succeeds when no command is running; the work is then applied at
        // once. Otherwise the holder applies it when it releases, so a switch never lands in the
        // middle of a command.
        if (resultsGate.Wait(0))
            ReleaseGate();
    }

    private void ApplyPendingWork()
    {
        (string Folder, string Name) work;
        lock (workLock)
        {
            // Only the newest SetWork survives: two switches made while a command runs collapse
            // into one, and nothing happens when no switch is pending.
            if (pendingWork is not { } pending) return;

            work = pending;
            pendingWork = null;
            // The cache is cleared here as well as in SetWork, so results read under the gate
            // never belong to a work other than the one now set.
            resultsCache = null;
            resultsPossible = false;
        }

        folder = work.Folder;
        name = work.Name;
        Interpreter.SetWorkFolder(folder, name);
        telchar?.SetWorkFolder(folder!, name!);
    }

    private void ReleaseGate()
    {
        try
        {
            ApplyPendingWork();
        }
        finally
        {
            resultsGate.Release();
        }

        // Release leaves the gate free, so a SetWork that arrived while the pending work was being
        // applied would otherwise stay unapplied until the next caller enters; taking the gate
        // again without waiting and recursing drains it. If another caller already holds the gate,
        // it applies the work itself.
        if (HasPendingWork && resultsGate.Wait(0))
            ReleaseGate();
    }

    private async Task EnterGateAsync(CancellationToken cancellationToken = default)
    {
        await resultsGate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try { ApplyPendingWork(); }
        catch { resultsGate.Release(); throw; }
    }

    /// <inheritdoc/>
    public async Task<WorkRunOutcome> RunAsync(WorkRunRequest request, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);

        // Cancellation applies to the command, not to waiting for the gate, so a queued run always
        // starts.
        await EnterGateAsync().ConfigureAwait(false);
        try { return await RunCoreAsync(request, cancellationToken).ConfigureAwait(false); }
        finally { ReleaseGate(); }
    }

    /// <inheritdoc/>
    public async Task<PelreniaOptionalChartData> GetOptionalChartDataAsync(char pass)
    {
        // Only passes '1' to '4' map to one of the four optional curves in ReadOptionalChartData.
        if (pass is not ('1' or '2' or '3' or '4'))
            throw new ArgumentOutOfRangeException(nameof(pass), pass, "Chart passes are '1' to '4'.");

        await EnterGateAsync().ConfigureAwait(false);
        try
        {
            await Interpreter.ExecuteTaskAsync(pass, null).ConfigureAwait(false);
            return ReadOptionalChartData(Interpreter, pass);
        }
        finally { ReleaseGate(); }
    }

    internal static PelreniaOptionalChartData ReadOptionalChartData(IInterpreter interpreter, char pass)
        => interpreter.GetOptionalChartData(
            differenceCurve: pass == '1',
            tickTraceCurve: pass == '2',
            reflections: pass == '3',
            processingTraceCurves: pass == '4');

    private async Task<WorkRunOutcome> HarvestAsync(WorkRunRequest request, int exceptionsBefore, bool telcharCanceled,
        string? telcharMessage, Stopwatch stopwatch, StartingPointProbe? startingPoint)
    {
        IReadOnlyList<Error> errors = Interpreter.GetErrors() is { } imposed ? imposed.ToArray() : Array.Empty<Error>();
        // Only exceptions beyond the count taken before the command count toward this run. If the
        // interpreter's list grew from 4 to 6, the two newest belong to it.
        IReadOnlyList<Exception> commandExceptions = NewExceptions(exceptionsBefore);
        int internalExceptions = commandExceptions.Count;
        bool completed = Interpreter.LastCalculationCompleted();
        // When a post-calculation exception is reported, one entry in the error list is that
        // exception's own error, so it does not count against the chart. With three errors and
        // that flag set, two remain, and the chart is skipped.
        int residualErrors = errors.Count - (Interpreter.HasPostCalculationExceptionError() && errors.Count > 0 ? 1 : 0);
        var stage = internalExceptions == 0
            ? WorkRunExceptionStage.None
            : completed ? WorkRunExceptionStage.AfterCalculation : WorkRunExceptionStage.Calculation;

        bool experimentalChanged = Interpreter.IsExperimentalChanged();
        var run = Interpreter.GetLastRunInfo();
        bool diverged = run?.Diverged ?? false;
        bool canceled = (run?.CanceledByUser ?? false) || telcharCanceled;
        bool bestCycleNotRecomputed = run?.BestCycleNotRecomputed ?? false;

        double chi2 = Interpreter.GetChi2();

        bool resultsPossibleThisRun = errors.Count == 0 && internalExceptions == 0 && WorkRunModes.ProducesResults(request.Mode);
        // This stored flag lets a later GetResultsAsync run the results pass on demand after a run
        // that did not harvest results; the results cached from an earlier run no longer hold.
        resultsPossible = resultsPossibleThisRun;
        resultsCache = null;
        double rwp = resultsPossibleThisRun ? Interpreter.GetRwp() : double.NaN;

        // The chart is still read when the solver completed and only post-calculation code threw,
        // whereas results also require zero errors and zero exceptions.
        bool chartPossible = residualErrors == 0 && (internalExceptions == 0 || completed) && WorkRunModes.ProducesResults(request.Mode);

        // The interactive post-run passes only where the data stayed clean.
        ResultsMain? results = null;
        IReadOnlyList<Exception> resultsPassExceptions = [];
        PelreniaOptionalChartData? reflections = null;
        PelreniaChartData? chart = null;
        double[][][]? experimentalErrors = null;
        double[][][]? experimentalWeights = null;

        if (resultsPossibleThisRun && request.HarvestResults)
        {
            (results, resultsPassExceptions) = await RunResultsPassAsync().ConfigureAwait(false);
            // Results from a run that failed in the results pass are cached too, so
            // GetResultsAsync returns the same exceptions without repeating the pass.
            resultsCache = new WorkResultsOutcome(results, resultsPassExceptions, false);
            if (resultsPassExceptions.Count > 0)
                stage = WorkRunExceptionStage.Results;
        }

        if (chartPossible)
        {
            // Reflection list from a dedicated interpreter pass — it is computed in neither the ordinary run nor the results pass.
            if (request.IncludeReflections)
            {
                // Pass '3' recomputes the reflection list. It runs before the chart is read, so
                // the chart comes from the interpreter state after this pass.
                await Interpreter.ExecuteTaskAsync('3', null).ConfigureAwait(false);
                reflections = Interpreter.GetOptionalChartData(false, false, true, false);
            }

            var full = Interpreter.GetChartData();
            // Snapshot is taken when the caller needs chart data that the shared interpreter's
            // next command will not overwrite.
            chart = request.SnapshotChart ? full.Snapshot() : full;

            experimentalErrors = Interpreter.GetExperimentalErrors();
            experimentalWeights = Interpreter.GetExperimentalWeights();
        }

        string? finalInscription = WorkRunModes.ProducesInscription(request.Mode) ? Interpreter.GetSinText() : null;

        stopwatch.Stop();

        return new WorkRunOutcome(chi2, diverged, canceled, errors, internalExceptions, experimentalChanged, stopwatch.ElapsedMilliseconds, results, chart, reflections,
            finalInscription, experimentalErrors, telcharMessage)
        {
            StartingPoint = startingPoint,
            ExperimentalWeights = experimentalWeights,
            Rwp = rwp,
            InternalExceptions = commandExceptions,
            ResultsPassExceptions = resultsPassExceptions,
            ExceptionStage = stage,
            BestCycleNotRecomputed = bestCycleNotRecomputed,
            Alerts = Interpreter.GetAlerts() is { } found ? found.ToArray() : [],
        };
    }

    /// <inheritdoc/>
    public async Task<WorkResultsOutcome> GetResultsAsync(CancellationToken cancellationToken = default)
    {
        // Loses the gate race to a concurrently starting run for the same work: reads a finished run's committed state,
        // which a run in progress has not produced yet. The caller just runs it again.
        await EnterGateAsync(cancellationToken).ConfigureAwait(false);

        try
        {
            if (resultsCache != null)
                return resultsCache;

            // Errors are checked again because the interpreter state may have changed since the
            // flag was set; an empty outcome marked unavailable is returned instead of running the
            // pass.
            if (!resultsPossible || Interpreter.GetErrors().Count != 0)
                return new WorkResultsOutcome(null, [], Unavailable: true);

            var (results, exceptions) = await RunResultsPassAsync().ConfigureAwait(false);
            // A switch made during the results pass would otherwise cache results of the old work
            // under the new one; the uncached empty answer lets the caller ask again.
            if (HasPendingWork)
                return new WorkResultsOutcome(null, [], Unavailable: true);

            resultsCache = new WorkResultsOutcome(results, exceptions, false);
            return resultsCache;
        }
        finally { ReleaseGate(); }
    }

    private async Task<(ResultsMain? results, IReadOnlyList<Exception> exceptions)> RunResultsPassAsync()
    {
        int before = Interpreter.GetExceptions()?.Count ?? 0;
        await Interpreter.ExecuteTaskAsync('0', null).ConfigureAwait(false);

        {
            var found = NewExceptions(before);
            if (found.Count > 0)
                return (null, found);
        }

        var results = Interpreter.GetResults();
        // Temperatures are applied only when a work folder is set, since the store is read per
        // folder.
        if (results is not null && !string.IsNullOrWhiteSpace(folder))
        {
            try { temperatureApplier.Apply(results, temperatureStore.Read(folder)); }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                // Best-effort: a temperature point that fails to read must not fail a solved work's results pass.
            }
        }
        return (results, []);
    }

    private IReadOnlyList<Exception> NewExceptions(int before)
    {
        var fail = Interpreter.GetExceptions();
        IReadOnlyList<Exception> newer;

        if (fail is not null && fail.Count > before)
        {
            List<Exception> more = new();
            more.AddRange(fail.Skip(before));
            newer = more;
        }
        else newer = Array.Empty<Exception>();
        return newer;
    }

    private ITelchar GetTelchar()
    {
        if (telchar is not null) return telchar;
        telchar = telcharFactory?.Invoke() ?? new Pelrenia.Telchar.Telchar();
        // A display created lazily is given the current work, since ApplyPendingWork only updates
        // a display that already exists.
        if (folder is not null || name is not null)
            telchar.SetWorkFolder(folder, name);
        return telchar!;
    }
}

/// <summary>What happened on a <see cref="WorkRunner"/> run, in the terms a caller decides on: did anything run, and did the
/// Pelrenia code calculate anything.</summary>
public sealed record WorkRunFacts(bool Completed, char Mode, double Chi2, double Rwp, bool Diverged,
    bool CanceledByUser, int ErrorCount, int InternalExceptionCount, bool HasFinalInscription,
    string? NotCompletedReason = null)
{
    public bool BestCycleNotRecomputed { get; init; }

    /// <summary>Facts from a run outcome; a missing outcome gives a not-completed entry with the given reason.</summary>
    public static WorkRunFacts From(char mode, WorkRunOutcome? outcome, string? notCompletedReason = null) => outcome is { } oc
        ? new WorkRunFacts(Completed: true, Mode: mode, oc.Chi2, oc.Rwp, oc.Diverged, oc.CanceledByUser,
            oc.Errors.Count, oc.InternalExceptionCount, oc.FinalInscription is not null)
        {
            BestCycleNotRecomputed = oc.BestCycleNotRecomputed,
        }
        : new WorkRunFacts(false, mode, double.NaN, double.NaN, false, false, 0, 0, false, notCompletedReason);
}
