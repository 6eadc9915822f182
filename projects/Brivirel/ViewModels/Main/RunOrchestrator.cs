using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using BaseLibrary;
using Brivirel.Models.Job;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Library;
using Brivirel.ViewModels.LiveCharts;
using Brivirel.ViewModels.Results;
using Brivirel.ViewModels.Pelrenia;
using ReactiveUI;
using ReactiveUI.Primitives.Concurrency;
using Pelrenia;
using Pelrenia.Results;
using Pelrenia.Runs;

namespace Brivirel.ViewModels.Main;

/// <summary>
/// Owns the run pipeline: the <see cref="IJobRunner"/> adapter and the
/// <c>RunAsync</c> sequence (interpret, save inscription, refresh the charts
/// and results). The diffractogram and chart parts show the data obtained
/// from this orchestrator.
/// </summary>
public sealed class RunOrchestrator : IDiffractogramToMain, IChartToMain,
    IRunResultProvider, IWorkSwitchGate, IObjectsReloader
{
    private readonly IRunHost host;

    // Created only when a run or the objects tree actually needs a job.
    private readonly IJobRunnerFactory jobRunnerFactory;
    private IJobRunner? job;

    // Quiesces the live-fit loop around every diffractogram redraw.
    private readonly FitLiveGate fitLive;
    // Last known diffractogram target, drawn by the live-fit loop.
    public IRunChartTarget? FitLiveTarget { get; set; }

    // Asks to stop a running pass before the active work switches.
    private readonly WorkSwitchInterruptGate workSwitchGate = new();

    // Scrubs the internal-failure details before they reach the clipboard,
    // the copy-details dialog and the error-list row.
    private readonly ITelemetryScrubber scrubber;

    // The exceptions of the last failed results pass, so they are reported once.
    private IReadOnlyList<Exception>? reportedResultsFailure;

    // Replays the current state to late subscribers.
    private readonly BehaviorSubject<bool> hasJob = new(false);
    /// <summary>
    /// Reflects the field directly; HasJobChanges only ever moves from false to true, since job is
    /// never cleared here.
    /// </summary>
    public bool HasJob => job != null;
    public IObservable<bool> HasJobChanges => hasJob;

    /// <summary>
    /// A missing job reads as not running, so callers need not call EnsureJob first.
    /// </summary>
    public bool IsRunning => job?.IsRunning ?? false;

    // Run announcements the run controls subscribe to.
    private readonly Subject<RunEvent> events = new();
    public IObservable<RunEvent> Events => events;

    // Raised when a results pass returns a result.
    private readonly Subject<Unit> resultsRead = new();
    public IObservable<Unit> ResultsRead => resultsRead;

    // An observer reading the stream must not take the run pipeline down.
    private void Publish(RunEvent runEvent)
    {
        try
        {
            events.OnNext(runEvent);
        }
        catch (Exception ex)
        {
            // Fire-and-forget: the report task is not awaited, so a failure to report cannot throw
            // back into the caller of Publish.
            host.ReportExceptionAsync(ex, $"[GOS] Run event {runEvent.GetType().Name}", null, false);
        }
    }

    public RunOrchestrator(IRunHost host, IJobRunnerFactory jobRunnerFactory,
        IScheduler? fitLiveScheduler = null, ITelemetryScrubber? scrubber = null)
    {
        this.host = host ?? throw new ArgumentNullException(nameof(host));
        this.jobRunnerFactory = jobRunnerFactory ?? throw new ArgumentNullException(nameof(jobRunnerFactory));
        // The hook only fires on a failing run, the one path that needs it.
        this.scrubber = scrubber ?? new TelemetryExportScrubber();
        // Live fit frames are rendered on the main thread unless a scheduler is injected, which
        // lets a test drive the gate deterministically.
        fitLive = new FitLiveGate(RenderFitLiveAsync, fitLiveScheduler ?? RxSchedulers.MainThreadScheduler.AsScheduler(),
            FitLiveGate.DefaultMinInterval,
            ex => host.ReportExceptionAsync(ex, "Telchar live Fit update", null, false));
    }

    // RunOrchestrator must not know PelreniaChart (only IRunChartTarget).
    private async Task RenderFitLiveAsync(global::Pelrenia.PelreniaChartData data)
    {
        // Read once so a target swapped mid-render still gets both calls on the same instance.
        var target = FitLiveTarget;
        if (target == null)
        {
            return;
        }
        await target.SetData(data);
        await target.UpdateChartLiveAsync();
    }

    // Created on first use, when EnsureJob is called.
    public void EnsureJob()
    {
        if (job != null)
        {
            return;
        }
        // The two callbacks are bound here, so progress and live updates route through this
        // instance for the life of the job.
        job = jobRunnerFactory.Create(TerminalUpdate, OnTelcharLiveUpdate);
        // Emitted only on the null-to-created transition; repeat calls return early and publish
        // nothing.
        hasJob.OnNext(true);
    }

    /// <summary>
    /// Points the job at the active work. The folder and the title identify
    /// the work.
    /// </summary>
    public void SetWork(string folder, string title)
    {
        EnsureJob();
        // EnsureJob just guaranteed a job, hence the null-forgiving access.
        job!.SetWork(folder, title);
    }

    public async Task RunAsync(char mode)
    {
        try
        {
            // Every failure of the core pass is caught here, so the command that awaits RunAsync
            // never faults.
            await RunInterpretCore(mode);
        }
        catch (Exception ex)
        {
            try
            {
                await host.ReportExceptionAsync(ex, "[GOS] RunInterpret", null, false);
                var notice = RunFailureText.Unexpected(mode);
                var details = RunFailureDetails.Build(new RunFailureContext(
                    host.FailureEnvironment, DateTimeOffset.Now, mode, null, notice,
                    "The model keeps the last accepted values.", ex), scrubber);
                // When the host does not take the failure itself, it falls back to a row in the
                // error list.
                if (!host.NotifyRunFailure(notice, details, ex))
                {
                    host.Terminal.AddRunFailure(new EditorDiagnostic(
                        DiagnosticSeverity.Error, null,
                        notice.What, notice.Why, notice.Next, details));
                }
            }
            catch
            {
                // A failing terminal or exceptions sink during the failure
                // report must not tear the command handler down.
            }
        }
    }

    /// <summary>
    /// Mode 'r' runs the same pipeline, but it skips formatting and never counts as producing a
    /// result.
    /// </summary>
    public Task ReloadObjectsAsync() => RunAsync('r');

    private async Task RunInterpretCore(char mode)
    {
        // With no job there is nothing to run: no flags, events or history change.
        if (job == null) return;

        // A stop ('W' while the work is running) only asks the running pass to
        // abort, so it must not change the editor.
        if (!job.IsRunning)
        {
            // Formatting is skipped for 'r' so a reload does not rewrite the author's text.
            if (host.Editor.IsAutoAdjustFormat && mode != 'r')
            {
                host.Editor.FormatDocument();
            }
            host.Editor.SaveCurrentDocumentText();
        }

        if (mode == 'T')
        {
            // Ask first, so declining a missing profile leaves the
            // diffractometer, chart and output of the last run untouched
            // rather than cleared for a run that never starts.
            if (!await host.Editor.EnsureTelcharOptionsBeforeRunAsync())
            {
                return;
            }

            // Telchar settings come from the work's options file.
            job.SetTelcharOptions(host.Editor.LoadTelcharWorkOptions());

            host.SetTelcharRunning(true);
            // Telchar inscriptions already change the editor during execution.
            // Hide the diffractogram panel, so the run shows as live model text.
            host.ShowEditorInsteadOfDiffractogram();
        }

        // Taken before any await, since IsRunning can change once the run is under way.
        bool isStop = mode == 'W' && job.IsRunning;
        host.SetRunning(true);
        bool finishedWithResult = false;
        double? finishedChi2 = null;
        float? finishedRwp = null;
        // Only a run that is actually starting, not a stop, tells its
        // observers it began.
        if (!isStop)
        {
            // RunStarted is sent before the try, so the finally's RunFinished always pairs with
            // it.
            Publish(new RunStarted(mode));
        }
        // Only Telchar runs post live fit updates.
        if (!isStop && mode == 'T')
        {
            fitLive.Open();
        }

        try
        {
            host.Terminal.ClearErrors();
            // Starting a run replaces the error list.

            host.Editor.IsEditorReadOnly = true;

            string pelreniaText = host.Editor.GetDocumentText();

            // Only the pass that actually starts a run owns its history; a
            // concurrent stop ('W' while running) shares that run.
            bool ownsRun = !isStop && !job.IsRunning;
            string? appliedText = null;
            try
            {
                try
                {
                    await job.RunInterpret(mode, pelreniaText);
                }
                catch (Exception ex)
                {
                    // Not awaited: the failure notice below must appear even if reporting is slow.
                    host.ReportExceptionAsync(ex, "[GOS] From Pelrenia", null, false);
                    // The engine failed without producing exceptions or a
                    // diagnostic of its own.
                    host.Notify(GOSMessageType.Error,
                        "The run stopped unexpectedly. An internal error occurred in the engine. It does not point to a line of your model. The model keeps the last accepted values. Copy the details and send them with Help > Send feedback.",
                        true);
                    host.Terminal.AddRunFailure(InternalFailure(mode, "The run stopped unexpectedly.",
                        "An internal error occurred in the engine. It does not point to a line of your model.",
                        "The model keeps the last accepted values. Copy the details and send them with Help > Send feedback.",
                        "The model keeps the last accepted values.", ex));
                    // For a stop the outer finally alone clears the flags, and a shared run's
                    // result state is left alone.
                    if (!isStop)
                    {
                        host.SetHasPelreniaResult(false);
                        host.SetRunning(false);
                        host.Editor.IsEditorReadOnly = false;
                    }
                    return;
                }
                finally
                {
                    // Runs before the early return above, so the editor is writable again on every
                    // path out of the engine call.
                    host.Editor.IsEditorReadOnly = false;
                }

                if (!isStop)
                {
                    var exceptionQueue = job.GetException();
                    var errors = job.GetErrors();
                    host.Terminal.SetErrors(errors);
                    // Picks the error with the lowest positive line; if every error has line 0 or
                    // less, it falls back to the first one. With lines 0, 12, 5, it picks 5.
                    var firstError = errors
                        .Where(e => e.Line > 0)
                        .MinBy(e => e.Line) ?? errors.FirstOrDefault();
                    if (firstError != null)
                    {
                        Publish(new RunFailed(mode, firstError.Line > 0 ? firstError.Line : null,
                            firstError.MessageError));
                    }

                    // Mode 'r' never yields a result, even when it runs clean.
                    bool hasResult = errors.Count == 0
                        && (exceptionQueue == null || exceptionQueue.Count == 0)
                        && mode != 'r';

                    if (exceptionQueue?.Count > 0)
                    {
                        // Copied first, then cleared, so the reports below cannot see exceptions
                        // from a later pass.
                        var exceptions = new List<Exception>(exceptionQueue.Count);
                        foreach (var current in exceptionQueue)
                        {
                            exceptions.Add(current);
                        }
                        exceptionQueue.Clear();

                        // Each exception gets its own report.
                        foreach (var current in exceptions)
                        {
                            host.ReportExceptionAsync(current, "[GOS] From Pelrenia", null, false);
                        }

                        // Outside the recoverable stages (after the calculation, in the results
                        // pass) the engine fault ends the run; in those stages what was produced is still drawn.
                        var stage = job.LastExceptionStage;
                        // Outside these two stages the run ends here: no text is applied and no
                        // chart is redrawn, though history and RunFinished still run in the
                        // finally blocks.
                        if (stage != WorkRunExceptionStage.AfterCalculation
                            && stage != WorkRunExceptionStage.Results)
                        {
                            host.Notify(GOSMessageType.Error,
                                "The run stopped unexpectedly. An internal error occurred in the engine. It does not point to a line of your model. The model keeps the last accepted values. Copy the details and send them with Help > Send feedback.",
                                false);
                            foreach (var current in exceptions)
                            {
                                host.Terminal.AddRunFailure(InternalFailure(mode,
                                        "The run stopped unexpectedly.",
                                        "An internal error occurred in the engine. It does not point to a line of your model.",
                                        "The model keeps the last accepted values. Copy the details and send them with Help > Send feedback.",
                                        "The model keeps the last accepted values.",
                                        current));
                            }
                            return;
                        }
                        host.Notify(GOSMessageType.Error,
                            "The results could not be generated. An internal error occurred while writing them. Run again; if it repeats, copy the details and send them with Help > Send feedback.",
                            false);
                        foreach (var current in exceptions)
                        {
                            host.Terminal.AddRunFailure(InternalFailure(mode, "The results could not be generated.",
                                "An internal error occurred while writing them.",
                                "Run again; if it repeats, copy the details and send them with Help > Send feedback.", null, current));
                        }
                    }

                    var decision = job.LastRunDecision;
                    // With no decision, an error-free non-reload run still writes the engine's
                    // text back to the editor.
                    if (decision?.SaveInscription == true
                        || (decision == null && mode != 'r' && errors.Count == 0))
                    {
                        // Also handed to the history record, so the history holds the text that
                        // was actually applied.
                        appliedText = job.GetSinText();
                        host.Editor.SetPelreniaText(appliedText);
                    }

                    if (decision?.RecordQuality == true)
                    {
                        host.RecordRunQuality(decision.Chi2, decision.Rwp);
                    }

                    var chartData = GetInterpretData();

                    // Live Fit progress must not overlap the final redraw:
                    // closing the gate stops the live updates first.
                    await fitLive.CloseAsync();

                    // Both charts redraw once, after all their data is set.
                    host.EditorChart.BeginDeferUpdate();
                    // Both charts are deferred before any data is set, so neither draws a
                    // half-updated state.
                    host.Diffractogram.BeginDeferUpdate();
                    try
                    {
                        // Both charts are given the same snapshot, taken before the live gate
                        // closed.
                        await host.EditorChart.SetData(chartData);
                        await host.Diffractogram.SetData(chartData);
                        if (host.Diffractogram.ShowPhases)
                        {
                            // Each overlay fails on its own, so a missing phase profile does not
                            // hide the other overlays.
                            try
                            {
                                await host.Diffractogram.SetOptionalData(await GetPhasesData());
                            }
                            catch (Exception ex)
                            {
                                await host.ReportExceptionAsync(ex, null,
                                    "Unable to retrieve phase profile data", true);
                            }
                        }
                        if (host.Diffractogram.ShowBackgrounds)
                        {
                            try
                            {
                                await host.Diffractogram.SetOptionalData(await GetBackgroundsData());
                            }
                            catch (Exception ex)
                            {
                                await host.ReportExceptionAsync(ex, null,
                                    "Unable to retrieve background profile data", true);
                            }
                        }
                        if (host.Diffractogram.ShowReflections)
                        {
                            try
                            {
                                await host.Diffractogram.SetOptionalData(await GetReflectionsData());
                            }
                            catch (Exception ex)
                            {
                                await host.ReportExceptionAsync(ex, null,
                                    "Unable to retrieve reflections data", true);
                            }
                        }
                        if (host.Diffractogram.ShowWhite)
                        {
                            try
                            {
                                await host.Diffractogram.SetOptionalData(await GetWhiteData());
                            }
                            catch (Exception ex)
                            {
                                await host.ReportExceptionAsync(ex, null,
                                    "Unable to retrieve white radiation data", true);
                            }
                        }
                        if (host.Diffractogram.ShowPhases ||
                            host.Diffractogram.ShowBackgrounds ||
                            host.Diffractogram.ShowReflections ||
                            host.Diffractogram.ShowWhite)
                        {
                            // Called only when an overlay is shown; the plain data needs just the
                            // flush below.
                            host.Diffractogram.UpdateChartPublic();
                        }
                    }
                    finally
                    {
                        // Runs even if SetData throws, so the charts are never left deferred.
                        host.EditorChart.EndDeferUpdateAndFlush();
                        host.Diffractogram.EndDeferUpdateAndFlush();
                    }

                    double chi2 = job.GetChi2();
                    // A chi² of 0 or NaN counts as no value, so the display shows nothing instead
                    // of 0.
                    host.SetChi2(chi2 != 0 && !double.IsNaN(chi2) ? chi2 : null);
                    host.SetHasPelreniaResult(hasResult);
                    finishedWithResult = hasResult;
                    finishedChi2 = chi2 != 0 && !double.IsNaN(chi2) ? chi2 : null;
                    // Rwp comes from the run decision, not from the chart data.
                    finishedRwp = job.LastRunDecision?.Rwp;
                }
            }
            finally
            {
                // A stop never writes history; the pass that started the run records it, even
                // after a failure.
                if (ownsRun)
                {
                    await CompleteRunHistoryAsync(appliedText);
                }
            }
        }
        finally
        {
            // Close the live-fit gate on every exit path.
            fitLive.CloseAsync();
            // Clear the flags even if the engine throws.
            host.SetTelcharRunning(false);
            host.SetRunning(false);

            // A stop (mode 'W' aborting a run) is not a run result.
            if (!isStop)
            {
                // Sent on every exit of a started run, including failures, with result false and
                // null metrics.
                Publish(new RunFinished(mode, finishedWithResult, finishedChi2, finishedRwp));
            }
        }
    }

    /// <summary>
    /// Prompts to stop a run before the active work switches, and waits for the
    /// gate to close on the current run or on its end.
    /// </summary>
    /// <returns>True if the switch can go ahead; false if the user keeps the current run.</returns>
    public Task<bool> ConfirmWorkSwitchWhileRunningAsync()
    {
        // Gives the running check, the prompt and the stop action to the gate, which decides when
        // to ask.
        return workSwitchGate.ConfirmAsync(
            () => job != null && job.IsRunning,
            () => host.ConfirmAsync(
                "A Pelrenia command is currently running on the active work. To switch to another work the current execution must be stopped."
                + "\r\n" + "\r\n"
                + "Do you want to stop the current execution and switch works?"),
            StopRunAndWaitAsync);
    }

    public async Task StopRunAndWaitAsync()
    {
        // Captured so the wait watches the job that was running when the stop was asked for.
        var current = job;
        if (current == null || !current.IsRunning)
        {
            return;
        }

        // Mode 'W' while the work runs is how the engine is asked to abort.
        RunAsync('W');
        // Completes on the first false value, so a run that ends before the subscription may need
        // IsRunningChanges to replay its state.
        await current.IsRunningChanges.Where(running => !running).Take(1).ToTask();
    }

    public void TerminalUpdate(PelreniaProgressArgument arg)
    {
        // Substring(0) gives back the same text; the line is appended as the engine sent it.
        host.Terminal.TerminalAppendLine(arg.Terminal.Substring(0));
    }

    public void OnTelcharLiveUpdate(string inscription, PelreniaChartData data)
    {
        bool scheduleInscription = false;
        bool scheduleChart = false;

        // Coalescing: newer values overwrite pending ones, and only one render loop per kind is
        // scheduled at a time.
        lock (liveLock)
        {
            // Only the latest inscription and chart data are kept.
            pendingInscription = inscription;
            if (!inscriptionRendering)
            {
                inscriptionRendering = true;
                scheduleInscription = true;
            }

            pendingChartData = data;
            if (!chartRendering)
            {
                chartRendering = true;
                scheduleChart = true;
            }
        }

        if (FitLiveTarget != null)
        {
            // The diffractogram receives every frame through the gate, which limits frames to its
            // minimum interval.
            fitLive.Post(data);
        }

        if (scheduleInscription)
        {
            RxSchedulers.MainThreadScheduler.Schedule(RenderInscriptionPending);
        }
        if (scheduleChart)
        {
            RxSchedulers.MainThreadScheduler.Schedule(() => _ = RenderChartPendingAsync());
        }
    }

    private void RenderInscriptionPending()
    {
        // Drains until nothing is pending; the rendering flag is cleared under the lock, so a
        // concurrent update either gets seen or schedules a new loop.
        while (true)
        {
            string? text;
            lock (liveLock)
            {
                if (pendingInscription == null)
                {
                    inscriptionRendering = false;
                    break;
                }

                text = pendingInscription;
                pendingInscription = null;
            }

            try
            {
                // One failed update is reported and the loop goes on, so the rendering flag is
                // never left set.
                host.Editor.SetPelreniaText(text);
            }
            catch (Exception ex)
            {
                host.ReportExceptionAsync(ex, "Telchar live model update", null, false);
            }
        }
    }

    // Latest live-update state, guarded by liveLock.
    private readonly object liveLock = new();
    private string? pendingInscription;
    private bool inscriptionRendering;
    private PelreniaChartData? pendingChartData;
    private bool chartRendering;

    private async Task RenderChartPendingAsync()
    {
        while (true)
        {
            PelreniaChartData? snap;
            lock (liveLock)
            {
                if (pendingChartData == null)
                {
                    chartRendering = false;
                    break;
                }

                snap = pendingChartData;
                pendingChartData = null;
            }

            try
            {
                await UpdatePelreniaChart(snap);
                // The same 0/NaN rule as the final chi², so live and final values agree.
                double chi2 = snap.Chi2;
                double? liveChi2 = chi2 != 0 && !double.IsNaN(chi2) ? chi2 : null;
                host.SetChi2(liveChi2);
                // The value travels in the event; a view never reads another
                // part's state back.
                Publish(new RunProgress('T', liveChi2));
            }
            catch (Exception ex)
            {
                try
                {
                    await host.ReportExceptionAsync(ex, "Telchar live chart update", null, false);
                }
                catch
                {
                    // A faulting exception sink must not leave the chart flag latched.
                }
            }
        }
    }

    private async Task UpdatePelreniaChart(PelreniaChartData data)
    {
        await host.EditorChart.SetData(data);
        await host.EditorChart.UpdateChartLiveAsync();
    }

    // A recording failure is reported and dropped.
    private async Task CompleteRunHistoryAsync(string? appliedText)
    {
        string? failure;
        try
        {
            // Both a returned message and a thrown exception count as failure; the run's own
            // outcome is kept.
            failure = await job!.CompleteRunHistoryAsync(appliedText);
        }
        catch (Exception ex)
        {
            failure = ex.Message;
        }

        if (failure == null)
        {
            return;
        }

        host.Notify(GOSMessageType.Warning,
            "The run was not recorded in the run history of the work. The history files in the work folder could not be written. The model and the results are not affected; check that the work folder can be written.",
            false);
    }

    // A failure the engine has no diagnostic for: an author-actionable
    // what/why/next summary on top, with the sanitized technical details
    // delivered to its View to copy to the clipboard. The engine reports no
    // line for these.
    private EditorDiagnostic InternalFailure(
        char? mode, string what, string why, string next,
        string? modelState, Exception exception)
    {
        var notice = new RunFailureNotice(GOSMessageType.Error, what, why, next);
        var details = RunFailureDetails.Build(new RunFailureContext(
            host.FailureEnvironment, DateTimeOffset.Now, mode, null, notice, modelState,
            exception), scrubber);
        return new EditorDiagnostic(
            DiagnosticSeverity.Error, null, what, why, next, details);
    }

    public bool ResultsPassFailed { get; private set; }

    public async Task<ResultsMain?> GetInterpretResult()
    {
        // Reset on every call, so the flag describes only the latest pass.
        ResultsPassFailed = false;
        if (job == null) return null;

        ResultsMain? result = null;
        try
        {
            var current = job;
            // Runs off the calling thread; the job is captured so a later swap of the field does
            // not affect this pass.
            result = await Task.Run(() => current.GetResults());
        }
        catch (ResultsPassException ex)
        {
            ResultsPassFailed = true;
            host.SetHasPelreniaResult(false);
            // Each failed pass is reported once.
            if (!ReferenceEquals(reportedResultsFailure, ex.Exceptions))
            {
                reportedResultsFailure = ex.Exceptions;
                foreach (var current in ex.Exceptions)
                {
                    host.ReportExceptionAsync(current, "[GOS] From Pelrenia", null, false);
                }
                host.Notify(GOSMessageType.Error,
                    "The results could not be generated. An internal error occurred while writing them. Run again; if it repeats, copy the details and send them with Help > Send feedback.",
                    false);
                foreach (var current in ex.Exceptions)
                {
                    host.Terminal.AddRunFailure(InternalFailure(null,
                        "The results could not be generated.",
                        "An internal error occurred while writing them.",
                        "Run again; if it repeats, copy the details and send them with Help > Send feedback.",
                        null, current));
                }
            }
            return null;
        }
        catch (Exception ex)
        {
            await host.ReportExceptionAsync(ex, null, null, true);
            return null;
        }

        if (result != null)
        {
            // Raised only for a non-null result; failures and empty passes stay silent.
            resultsRead.OnNext(Unit.Default);
        }

        return result;
    }

    public bool LastRunDiverged => job?.LastRunDiverged ?? false;

    public double[][][]? GetExperimentalErrors() => job?.GetExperimentalErrors();

    // The job runner only holds a result that it is safe to draw: one with no
    // recorded errors, or one whose engine fault stopped in one of the
    // recoverable stages.
    private static bool CanDraw([NotNullWhen(true)] IJobRunner? job)
    {
        // Same stage rule as the run pipeline: recoverable engine faults still draw.
        return job != null
            && (job.GetErrors().Count == 0
                || job.LastExceptionStage is
                    WorkRunExceptionStage.AfterCalculation
                    or WorkRunExceptionStage.Results);
    }

    // The latest result, for the main's chart part.
    public PelreniaChartData GetInterpretData()
    {
        if (!CanDraw(job))
        {
            // An empty chart with NaN chi², which reads as no value under the 0/NaN rule.
            return new PelreniaChartData(null, null, null, null, null, null, true, double.NaN);
        }
        return job!.GetChartData();
    }

    public async Task<PelreniaOptionalChartData> GetPhasesData()
    {
        if (!CanDraw(job))
        {
            // A failed or undrawable fetch returns an empty overlay of the same kind, so callers
            // never receive null.
            return PelreniaOptionalChartData.ForPhases(null, null);
        }

        try
        {
            return await job!.GetPhasesData();
        }
        catch (Exception ex)
        {
            await host.ReportExceptionAsync(ex, null, "Unable to retrieve phase profile data", true);
            return PelreniaOptionalChartData.ForPhases(null, null);
        }
    }

    public async Task<PelreniaOptionalChartData> GetBackgroundsData()
    {
        if (!CanDraw(job))
        {
            return PelreniaOptionalChartData.ForBackgrounds(null, null);
        }

        try
        {
            return await job!.GetBackgroundsData();
        }
        catch (Exception ex)
        {
            await host.ReportExceptionAsync(ex, null, "Unable to retrieve background profile data", true);
            return PelreniaOptionalChartData.ForBackgrounds(null, null);
        }
    }

    public async Task<PelreniaOptionalChartData> GetReflectionsData()
    {
        if (!CanDraw(job))
        {
            return PelreniaOptionalChartData.ForReflections(null, null, null);
        }

        try
        {
            return await job!.GetReflectionsData();
        }
        catch (Exception ex)
        {
            await host.ReportExceptionAsync(ex, null, "Unable to retrieve reflections data", true);
            return PelreniaOptionalChartData.ForReflections(null, null, null);
        }
    }

    public async Task<PelreniaOptionalChartData> GetWhiteData()
    {
        if (!CanDraw(job))
        {
            return PelreniaOptionalChartData.ForWhite(null, null);
        }

        try
        {
            return await job!.GetWhiteData();
        }
        catch (Exception ex)
        {
            await host.ReportExceptionAsync(ex, null, "Unable to retrieve white radiation data", true);
            return PelreniaOptionalChartData.ForWhite(null, null);
        }
    }
}
