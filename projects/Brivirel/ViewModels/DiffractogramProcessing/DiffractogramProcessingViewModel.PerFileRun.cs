/*
 * Runs a processing tool over every ticked data file, and also keeps the analysis expanders acting
 * as an accordion, tears down the page on close, and routes the narrow host interfaces to
 * view-model members. RunPerSelectedFileAsync is the shared loop for tools. It replaces the one
 * shared cancellation source, raises IsBusy, opens a step-tracker lane, and after each successful
 * file rebuilds the chart series and marks results dirty. Every tool's Cancel bridge calls
 * CancelDenoise, so any tool's Cancel command cancels whichever run is active. The Search Match
 * handlers at the end change the chart layout and then either re-simulate restored phases or copy
 * the current peaks.
 */
using BaseLibrary;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive;
using Unit = ReactiveUI.Primitives.RxVoid;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Brivirel.Models.Basic;
using Brivirel.Models.DiffractogramProcessing;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Chart;
using ReactiveUI;
using ReactiveUI.Binding;
using ReactiveUI;
using global::Pelrenia.SearchMatch.Contracts;
using SkiaSharp;

namespace Brivirel.ViewModels.DiffractogramProcessing;

public sealed partial class DiffractogramProcessingViewModel : ViewModelPageBase,
    ISearchMatchHost, IProcessingSeriesHost, IProcessingPipelineHost, IProcessingPersistenceHost, IPeakMarkersHost,
    IChartAxesHost, ISearchMatchModeHost, ISearchMatchSeedSource, IDenoiseToolHost, IProcessingToolHost,
    IBackgroundToolHost, IKStripToolHost, IPeakDetectionToolHost, IProfileFitToolHost, ISearchMatchToolHost
{
    /// <summary>Palette assigned to the result curves so each step's output gets a distinct colour.</summary>
    private static readonly SKColor[] Palette =
    [
        new(0x21, 0x96, 0xF3), new(0xF4, 0x43, 0x36), new(0x4C, 0xAF, 0x50), new(0xFF, 0x98, 0x00),
        new(0x9C, 0x27, 0xB0), new(0x00, 0xBC, 0xD4), new(0xFF, 0xC1, 0x07), new(0x79, 0x55, 0x48),
        new(0x60, 0x7D, 0x8B), new(0xE9, 0x1E, 0x63)
    ];

    /// <summary>Experimental colours come from the shared theme palette.</summary>
    private static readonly SKColor ColorExpLight = new(
        BrivirelStatic.DiffractogramExperimentalColorLight[0],
        BrivirelStatic.DiffractogramExperimentalColorLight[1],
        BrivirelStatic.DiffractogramExperimentalColorLight[2]);

    /// <summary>
    /// Built like the light colour: the first three entries of the theme array are used as red,
    /// green and blue, so an array shorter than three would throw during type initialisation.
    /// </summary>
    private static readonly SKColor ColorExpDark = new(
        BrivirelStatic.DiffractogramExperimentalColorDark[0],
        BrivirelStatic.DiffractogramExperimentalColorDark[1],
        BrivirelStatic.DiffractogramExperimentalColorDark[2]);

    /// <summary>Matches a " (line N)" tag.</summary>
    private static readonly Regex LineTagRegex = new(@"\s*\(line\s+\d+\)");

    /// <summary>
    /// Runs `processOne` over the ticked data files — the one shared loop behind
    /// every tool's Run, busy indicator, cancellation and per-file error reporting.
    /// </summary>
    /// <param name="processOne">
    /// Processes one file; progress text set on the report shows in the status bar.
    /// </param>
    /// <param name="include">
    /// Optional per-file filter applied after the selection check.
    /// </param>
    private async Task<PerFileRunOutcome> RunPerSelectedFileAsync(string toolName, ProcessingStepKind step, Func<DiffractogramProcessingFileViewModel, IProgress<string>, CancellationToken, Task> processOne,
        Func<DiffractogramProcessingFileViewModel, bool>? include = null)
    {
        // Short-circuit && means include is called only for ticked files, and a null include
        // accepts every ticked file. ToList takes a snapshot, so changes to Files during the
        // awaits below do not change which files run.
        var selected = Files.Where(f => f.IsSelected && (include?.Invoke(f) ?? true)).ToList();

        if (selected.Count == 0)
        {
            // With nothing to process, the method returns before touching IsBusy, the step tracker
            // or the cancellation source.
            AddNotification(GOSMessageType.Warning, "Select at least one experimental data file to process.", showBallon: true);
            return PerFileRunOutcome.NothingSelected;
        }

        // Starts as Completed; a file failure lowers it to CompletedWithFailures and cancellation
        // overwrites it with Cancelled.
        var outcome = PerFileRunOutcome.Completed;
        var failedFiles = 0;

        // The previous source is disposed and replaced, so a Cancel issued before this run cannot
        // stop it.
        denoiseCts?.Dispose();
        denoiseCts = new CancellationTokenSource();
        // Every tool's Cancel bridge calls CancelDenoise, which cancels this source, so the token
        // stops whichever tool is running.
        var ct = denoiseCts.Token;

        IsBusy = true;
        // BeginRun opens the step's lane; each exit below must close it with EndRun, Failed or
        // Stopped.
        stepTracker.BeginRun(step);
        try
        {
            for (var i = 0; i < selected.Count; i++)
            {
                // Checked before each file, so a cancel between files skips all remaining ones;
                // processOne also gets the token to stop mid-file.
                ct.ThrowIfCancellationRequested();

                var file = selected[i];
                // The counter is one-based: the second of five files reads "(2/5)".
                StatusText = $"{toolName}: {file.DisplayName} ({i + 1}/{selected.Count})…";

                // Each file gets its own Progress whose closure holds that file, so its messages
                // carry the right name. Progress<T> posts callbacks to the synchronization context
                // captured when it is constructed.
                var progress = new Progress<string>(s => StatusText = $"{file.DisplayName}: {s}");

                try
                {
                    await processOne(file, progress, ct);
                    // Rebuilding and marking dirty after every file shows and saves partial
                    // results even if a later file fails or the run is cancelled.
                    RebuildSeries();
                    persistence.MarkResultsDirty();
                }
                catch (OperationCanceledException)
                {
                    // Rethrown so a cancel is not counted as a file failure; the outer catch
                    // handles it.
                    throw;
                }
                catch (Exception ex)
                {
                    // Any other error is counted and reported, and the loop goes on with the next
                    // file.
                    failedFiles++;
                    await SendException(ex, toolName, $"Failed to process {file.DisplayName}.", notifyUser: true);
                    outcome = PerFileRunOutcome.CompletedWithFailures;
                }
            }

            if (failedFiles > 0)
            {
                // With any failures the lane ends as Failed and the message gives the failed count
                // against the total, for example 2 of 5 files.
                stepTracker.Failed(step, $"{failedFiles} of {UiText.Count(selected.Count, "file")} could not be processed.");
            }
            else
            {
                stepTracker.EndRun(step);
            }

            // The completion status and notice appear even when some files failed; the failure
            // shows through the tracker and the per-file reports.
            StatusText = $"{toolName} complete.";
            AddNotification(GOSMessageType.Information, $"{toolName} complete for {UiText.Count(selected.Count, "file")}.", showBallon: true);
        }
        catch (OperationCanceledException)
        {
            // The lane is marked Stopped instead of Failed; files finished before the cancel keep
            // their results.
            stepTracker.Stopped(step);
            StatusText = "Operation cancelled.";
            AddNotification(GOSMessageType.Warning, "Operation cancelled.", showBallon: true);
            outcome = PerFileRunOutcome.Cancelled;
        }
        finally
        {
            // Covers exceptional exits: the step's lane must always reach a finished state.
            if (stepTracker.IsLaneActive(step))
            {
                // Reached only if the lane is still open, for example when an exception other than
                // cancellation escapes the try block.
                stepTracker.Failed(step, "The run did not finish.");
            }

            // Cleared on every exit path, so the Run commands become available again.
            IsBusy = false;

            // A pipeline step can land after the last accepted setting change (or even
            // be the last thing that changed selected files).
            persistence.MarkResultsDirty();
        }

        return outcome;
    }

    /// <summary>
    /// Despite the name, this is the cancel action for every per-file tool, because all share the
    /// one source.
    /// </summary>
    private void CancelDenoise() => denoiseCts?.Cancel();

    /// <summary>
    /// The accordion behaviour of the analysis' expanders: a panel's `IsExpanded` binding
    /// setter routes here instead of raising its own change notification. Opening a panel
    /// closes every other one — at most one stays open, so the column cannot overflow — and
    /// closing the last open panel is allowed (nothing to fall back to). The open panel is
    /// part of the project snapshot (see <see cref="ProcessingPersistenceService"/>).
    /// </summary>
    private void SetExclusiveExpander(ref bool field, bool value, [CallerMemberName] string? propertyName = null)
    {
        // RaiseAndSetIfChanged stores the value and raises the notification only when it differs
        // from the current one.
        this.RaiseAndSetIfChanged(ref field, value, propertyName);

        if (!value)
        {
            // Closing a panel never touches the others, so all panels can end up closed.
            return;
        }

        // Each assignment goes through that panel's own setter, which comes back here with false
        // and returns at once, so the cascade is one level deep. The name check keeps the panel
        // being opened from closing itself: opening DenoiseExpanded sets every panel except
        // Denoise to false.
        if (propertyName != nameof(InstrumentExpanded)) InstrumentExpanded = false;
        if (propertyName != nameof(DenoiseExpanded)) DenoiseExpanded = false;
        if (propertyName != nameof(BackgroundExpanded)) BackgroundExpanded = false;
        if (propertyName != nameof(KStripExpanded)) KStripExpanded = false;
        if (propertyName != nameof(PeakDetectionExpanded)) PeakDetectionExpanded = false;
        if (propertyName != nameof(ProfileFitExpanded)) ProfileFitExpanded = false;
    }

    /// <inheritdoc />
    public override void IsClosing()
    {
        // Base cleanup runs before the page's own resources are released.
        base.IsClosing();

        // Save unconditionally.
        persistence.Flush();

        // Unsubscribing stops the files business object from calling into a closed view model.
        filesBusiness.FilesChanged -= OnFilesChanged;
        Axes.Dispose();
        // Cancelled before it is disposed, so a running per-file loop sees the cancel on its
        // token.
        denoiseCts?.Cancel();
        denoiseCts?.Dispose();
        inscriptionCts?.Cancel();
        itemSubscriptions.Dispose();
        persistenceDisposables.Dispose();
        persistence.Dispose();
        SearchMatch.Dispose();
    }

    // The bridges below expose private members to the extracted controllers through the
    // narrow host contracts — the controllers never see the whole view model.
    #region Host bridges

    void IProcessingSeriesHost.RebuildSeries() => RebuildSeries();

    /// <summary>
    /// Returns the file that Search Match and the shared X range are based on; it may be null.
    /// </summary>
    DiffractogramProcessingFileViewModel? ISearchMatchHost.SelectedFileWithPeaks() => SelectedFileWithPeaks();

    bool ISearchMatchHost.IsSearchMatchMode => SearchMatchMode.IsSearchMatchMode;

    string ISearchMatchHost.ChebyshevFunction => Background.ChebyshevFunction;

    void ISearchMatchHost.SetPeaks(IReadOnlyList<(double angle, double intensity, double width)> peaks) => SearchMatch.SetPeaks(peaks);

    void ISearchMatchHost.ClearPreview() => ClearPreview();

    Task ISearchMatchHost.ApplyPreviewAsync(PreviewCurve curve) => ApplyPreviewAsync(curve);

    double[]? IProcessingPipelineHost.GetInputCurveForFile(DiffractogramProcessingFileViewModel file) => GetInputCurveForFile(file);

    double[]? IProcessingPipelineHost.StepBaselineInput(DiffractogramProcessingFileViewModel file) => StepBaselineInput(file);

    void IProcessingPipelineHost.MarkResultsDirty() => persistence.MarkResultsDirty();

    void IProcessingPipelineHost.MarkSettingsDirty() => persistence.MarkSettingsDirty();

    void IProcessingPersistenceHost.CaptureExpanders(Brivirel.Models.DiffractogramProcessing.DiffractogramProcessingSettings settings) => CaptureExpanders(settings);

    void IProcessingPersistenceHost.ApplyExpanders(Brivirel.Models.DiffractogramProcessing.DiffractogramProcessingSettings settings) => ApplyExpanders(settings);

    void IProcessingPersistenceHost.ClearPreview() => ClearPreview();

    void IProcessingPersistenceHost.ResetSearchMatchRuntime() => searchMatchCoordinator.ResetRuntime();
    /// <summary>
    /// Initial peaks are handed back only when the coordinator's stored peaks belong to the file
    /// asked for; any other file gets null.
    /// </summary>
    IReadOnlyList<(double TwoTheta, double Intensity, double Fwhm)>? IProcessingPersistenceHost.InitialPeaksOf(DiffractogramProcessingFileViewModel file) =>
        searchMatchCoordinator.InitialPeaksFile == file ? searchMatchCoordinator.InitialPeaks : null;

    void IPeakMarkersHost.ApplyAutoYZoom() => Axes.ApplyAutoYZoom();

    void IPeakMarkersHost.MarkResultsDirty() => persistence.MarkResultsDirty();

    bool IChartAxesHost.IsSearchMatchMode => SearchMatchMode.IsSearchMatchMode;

    IEnumerable<(double[] x, double[] y)> IChartAxesHost.VisibleCurves() => VisibleCurvesForAutoY();

    /// <summary>
    /// The shared X range comes from the X array of the selected file with peaks, and is null when
    /// there is no such file.
    /// </summary>
    double[]? IChartAxesHost.SharedRangeX => SelectedFileWithPeaks()?.X;

    Task ISearchMatchModeHost.WritePelreniaInscriptionAsync() => WritePelreniaInscriptionAsync();

    /// <summary>
    /// WhenAnyValue emits the current IsBusy value on subscribe and then every change.
    /// </summary>
    IObservable<bool> ISearchMatchModeHost.IsBusy => this.WhenAnyValue(x => x.IsBusy);

    Task<bool> ISearchMatchModeHost.DetectPeaksForSearchMatchAsync() => DetectPeaksForSearchMatchAsync();

    Task<bool> ISearchMatchModeHost.ApplyToModelAsync() => ApplyPhasesToModelAsync();

    double[] ISearchMatchSeedSource.InputCurve(DiffractogramProcessingFileViewModel file) => GetInputCurveForFile(file);

    PeakDetectionRequest ISearchMatchSeedSource.PeakRequest() => PeakDetection.ToRequest();

    /// <summary>
    /// Search Match peaks are projected to position, intensity and FWHM tuples. This always returns
    /// a list, possibly empty, never null.
    /// </summary>
    IReadOnlyList<(double angle, double intensity, double width)>? ISearchMatchSeedSource.SearchMatchPeaks()
        => [.. SearchMatch.Peaks.Select(p => (p.Position, p.Intensity, p.Fwhm))];

    /// <summary>
    /// The instrument's two wavelengths, tau and the monochromatic flag feed the profile request,
    /// so Search Match seeds use the same instrument model as the profile fit.
    /// </summary>
    ProfileFitRequest ISearchMatchSeedSource.ProfileRequest()
        => ProfileFit.ToRequest(Instrument.Lambda1, Instrument.Lambda2, Instrument.Tau, Instrument.IsMonochromatic);

    string ISearchMatchSeedSource.ChebyshevFunction => Background.ChebyshevFunction;

    /// <summary>
    /// Unlike ISearchMatchModeHost.IsBusy, this one exposes the isBusy field's observable directly.
    /// </summary>
    IObservable<bool> IProcessingToolHost.IsBusy => isBusy;

    Task IDenoiseToolHost.RunAsync() => RunSelectedDenoiseAsync();

    Task IDenoiseToolHost.StepAsync() => StepSelectedDenoiseAsync();

    /// <summary>
    /// Denoise, background, K-strip, peak detection and profile fit cancel through this same shared
    /// source.
    /// </summary>
    void IDenoiseToolHost.Cancel() => CancelDenoise();

    IObservable<bool> IDenoiseToolHost.CanRun => canRunIdle;

    IObservable<bool> IDenoiseToolHost.SessionModelAvailable => gr2rSessionAvailable;

    Task IDenoiseToolHost.TrainGr2rAsync() => RunGr2rTrainingAsync();

    Task IBackgroundToolHost.RunAsync() => RunSelectedBackgroundAsync();

    Task IBackgroundToolHost.StepAsync() => StepSelectedBackgroundAsync();

    void IBackgroundToolHost.Cancel() => CancelDenoise();

    IObservable<bool> IBackgroundToolHost.CanRun => canRunIdle;

    Task IBackgroundToolHost.SaveBaselineAsync() => SaveBaselineAsync();

    Task IBackgroundToolHost.CopyBackgroundFileAsync() => CopyBackgroundFileAsync();

    Task<bool> IBackgroundToolHost.ApplyBackgroundToModelAsync(string fragment) => ApplyBackgroundToModelAsync(fragment);

    Task<bool> IBackgroundToolHost.ApplyBackgroundFileToModelAsync() => ApplyBackgroundFileToModelAsync();

    Task IBackgroundToolHost.FitChebyshevAsync() => FitChebyshevAsync();

    IObservable<bool> IBackgroundToolHost.CanUseBaseline => canUseBaseline;

    void IBackgroundToolHost.DeletePoints(IReadOnlyList<BackgroundPointItemViewModel> points) => BackgroundPoints.Delete(points);

    Task IBackgroundToolHost.DetectPointsAsync() => AutoDetectBackgroundPointsAsync();

    Task IKStripToolHost.RunAsync() => RunSelectedKStripAsync();

    Task IKStripToolHost.StepAsync() => StepSelectedKStripAsync();

    void IKStripToolHost.Cancel() => CancelDenoise();

    /// <summary>
    /// K-strip has its own enable condition instead of the canRunIdle shared by the other per-file
    /// tools.
    /// </summary>
    IObservable<bool> IKStripToolHost.CanRun => canRunKStrip;

    Task IPeakDetectionToolHost.RunAsync() => RunSelectedPeakDetectionAsync();

    Task IPeakDetectionToolHost.StepAsync() => StepSelectedPeakDetectionAsync();

    void IPeakDetectionToolHost.Cancel() => CancelDenoise();

    IObservable<bool> IPeakDetectionToolHost.CanRun => canRunIdle;

    void IPeakDetectionToolHost.DeletePeaks(IReadOnlyList<PeakListItemViewModel> peaks) => PeakMarkers.Delete(peaks);

    Task IPeakDetectionToolHost.CopyInscriptionAsync() => CopyPeakInscriptionAsync();

    Task<bool> IPeakDetectionToolHost.ApplyPeaksToModelAsync() => ApplyPeaksToModelAsync();

    IObservable<bool> IPeakDetectionToolHost.CanCopyInscription => canCopyPeakInscription;

    Task IProfileFitToolHost.RunAsync() => RunSelectedProfileFitAsync();

    Task IProfileFitToolHost.StepAsync() => StepSelectedProfileFitAsync();

    void IProfileFitToolHost.Cancel() => CancelDenoise();

    IObservable<bool> IProfileFitToolHost.CanRun => canRunIdle;

    /// <summary>
    /// Profile fit is the only tool with a separate enable condition for single stepping.
    /// </summary>
    IObservable<bool> IProfileFitToolHost.CanStep => canStepBridge;

    /// <summary>
    /// Yields null when the fit can be applied. With a selection and a blank script it asks for a
    /// profile fit first; with no selection it asks for a data file, whatever the script holds.
    /// </summary>
    IObservable<string> IProfileFitToolHost.ApplyFitMissing => this.WhenAnyValue(x => x.HasSelection, x => x.SelectedFileFitScript,
        (selected, script) => selected
            ? (string.IsNullOrWhiteSpace(script) ? "Run the profile fit on the selected data file first." : null)
            : "Select a data file first.");

    Task<bool> IProfileFitToolHost.ApplyFitToModelAsync() => ApplyFitToModelAsync();

    Task ISearchMatchToolHost.RunSearchAsync() => RunSearchMatchCommandAsync();

    void ISearchMatchToolHost.ChoosePhase(SearchMatchPhase phase) => OnPhaseChosen(phase);

    void ISearchMatchToolHost.RemoveChosenPhase(SearchMatchPhase phase) => OnChosenRemoved(phase);

    Task ISearchMatchToolHost.ResetEnvironmentAsync() => ResetSearchMatchEnvironmentAsync();

    void ISearchMatchToolHost.RequestEntryCard(SearchMatchPhase phase) => OnEntryCardRequested(phase);

    void ISearchMatchToolHost.CancelProcessing() => CancelSearchMatchProcessing();

    IObservable<bool> ISearchMatchToolHost.CanRun => canRunSearch;

    #endregion

    #region Wiring helpers

    /// <summary>Whether any of the given selected files satisfies <paramref name="has"/>.</summary>
    private static bool SelectionHas(Func<DiffractogramProcessingFileViewModel, bool> has, IReadOnlyList<DiffractogramProcessingFileViewModel> selected)
        => selected.Count > 0 && selected.Any(has);

    private void SetHasPeaks(bool has)
    {
        // Guards calls that come before PeakDetection has been assigned.
        if (PeakDetection is not null)
        {
            PeakDetection.HasPeaks = has;
        }
    }

    private IAppState GetAppState() => AppState;

    /// <summary>
    /// Any instrument property change resets the apply-instrument state.
    /// </summary>
    private void OnInstrumentChanged(IReactivePropertyChangedEventArgs<IReactiveObject> change) => ApplyInstrument.Reset();

    private void SetHasCustomPoints(bool has) => Background.HasCustomPoints = has;

    private void OnDisplaySettingsChanged()
    {
        // Series are rebuilt before the Y zoom is re-applied, so the zoom reads the rebuilt curves
        // through the axes host.
        RebuildSeries();
        Axes.ApplyAutoYZoom();
        persistence.MarkSettingsDirty();
    }

    /// <summary>
    /// The command is enabled by the given observable and registered through TrackCommand.
    /// </summary>
    private ReactiveCommand<Unit, Unit> CreateCancelCommand(IObservable<bool> can)
        => TrackCommand(ReactiveCommand.Create(CancelDenoise, can));

    /// <summary>
    /// Cancels Search Match processing instead of the shared per-file source.
    /// </summary>
    private ReactiveCommand<Unit, Unit> CreateCancelSearchMatchCommand(IObservable<bool> can)
        => TrackCommand(ReactiveCommand.Create(CancelSearchMatchProcessing, can));

    private bool IsOnUIThread() => uiThreadServices.IsOnUIThread;

    private void SetCanSearchMatch(bool can) => SearchMatchMode.CanSearchMatch = can;

    private void SetPeakLambda(double lambda) => SearchMatch.PeakLambda = lambda;

    private void OnSeriesSourceChanged(object? sender, EventArgs e) => RebuildSeries();

    private void OnSettingValueChanged(double value) => persistence.MarkSettingsDirty();

    /// <summary>
    /// The argument is ignored; any notification leaves Search Match mode.
    /// </summary>
    private void LeaveSearchMatchMode(bool value) => SearchMatchMode.IsSearchMatchMode = false;

    /// <summary>
    /// The property values are ignored: true only in Search Match mode with at least one chosen
    /// phase.
    /// </summary>
    private bool HasChosenInSearchMatchMode(PropertyValues<SearchMatchFitModeItem, bool, bool, bool> values)
        => SearchMatchMode.IsSearchMatchMode && SearchMatch.Chosen.Count > 0;

    private void OnFitModeChanged(PropertyValues<SearchMatchFitModeItem, bool, bool, bool> values)
        => RequestSearchMatchParameterRecompute();

    /// <summary>
    /// Parameter changes trigger a recompute only in the two Rietveld fit modes, and only with
    /// chosen phases in Search Match mode.
    /// </summary>
    private bool ShouldRecomputeOnParameterChange(double value)
        => SearchMatchMode.IsSearchMatchMode && SearchMatch.Chosen.Count > 0
           && SearchMatch.SelectedFitMode?.Mode is SearchMatchFitMode.RietveldComplete or SearchMatchFitMode.RietveldThresholdPeaks;

    /// <summary>
    /// The throttled value can arrive off the UI thread, so the recompute request is marshalled
    /// onto it.
    /// </summary>
    private void OnSearchMatchParameterThrottled(double value)
        => uiThreadServices.RunOnUIThreadAsync(RequestSearchMatchParameterRecompute);

    private void CancelInscription() => inscriptionCts?.Cancel();

    /// <summary>A stage can be cleared while files are selected, nothing runs and the stage has a result.</summary>
    private IObservable<bool> CanClearStage(IObservable<bool> stageExists)
        => this.WhenAnyValue(x => x.HasSelection, x => x.IsBusy, (sel, busy) => sel && !busy)
            .CombineLatest(stageExists, (idle, exists) => idle & exists);

    /// <summary>
    /// Each clear method passes its stage to ClearStageAsync.
    /// </summary>
    private Task ClearDenoiseAsync() => ClearStageAsync(ProcessingStage.Denoise);

    private Task ClearBackgroundAsync() => ClearStageAsync(ProcessingStage.Background);

    private Task ClearKStripAsync() => ClearStageAsync(ProcessingStage.KStrip);

    private Task ClearPeaksAsync() => ClearStageAsync(ProcessingStage.Peaks);

    private Task ClearProfileFitAsync() => ClearStageAsync(ProcessingStage.ProfileFit);

    private void ReportWriteModelError(Exception ex)
    {
        try
        {
            // Reporting errors are swallowed so this error handler cannot itself throw into the
            // caller.
            SendException(ex, "Write model", "Unable to write the model.", notifyUser: true);
        }
        catch
        {
        }
    }

    private void ReportSearchMatchModeError(Exception ex)
    {
        try
        {
            // Same pattern as the write-model report: any exception from reporting is ignored.
            SendException(ex, "Search Match", "Unable to enter the Search Match mode.", notifyUser: true);
        }
        catch
        {
        }
    }

    private void ReportApplyPhasesError(Exception ex)
    {
        try
        {
            // Same pattern: a failure while reporting is ignored.
            SendException(ex, "Apply to model", "Unable to apply the chosen phases to the model.", notifyUser: true);
        }
        catch
        {
        }
    }

    #endregion

    #region Model insertion

    /// <summary>The Search Match mode's chart input: the same step-curve extraction as the main chart.</summary>
    private IReadOnlyList<ChartCurveData> SearchMatchSeriesForExport() => ChartCurveExtractor.From(Curves.Series);

    /// <summary>The active project's work folder (the export directory).</summary>
    private string? SearchMatchExportFolder() => ActiveWorkFolder;

    /// <summary>Default base name for the preview export: "&lt;source&gt;-search-match-preview".</summary>
    private string SearchMatchPreviewBaseName() => ChartExportBaseName() + "-search-match-preview";

    /// <summary>The preview overlay's chart input: the transient curves over the main chart.</summary>
    private IReadOnlyList<ChartCurveData> SearchMatchPreviewSeriesForExport() => ChartCurveExtractor.From(Curves.PreviewSeries);

    /// <summary>The active project's work folder (the export directory).</summary>
    private string? PreviewExportFolder() => ActiveWorkFolder;

    /// <summary>Shows the export outcome on the chart's status line.</summary>
    private void SetChartExportStatus(string status) => ChartExportStatus = status;

    /// <summary>The write host of the model-insertion contract, resolved from <see cref="ModelInsertion"/>.</summary>
    private IModelInsertionHost ModelInsertionApplyHost() => ModelInsertionHostAccess.Resolve(ModelInsertion);

    /// <summary>The write host of the model-insertion contract, resolved from <see cref="ModelInsertion"/>.</summary>
    private IModelInsertionHost SectionApply() => ModelInsertionHostAccess.Resolve(ModelInsertion);

    #endregion

    // ----- Search Match mode -------------------------------------------------------------

    private void OnItemChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Writing an inscription needs at least one chosen phase, and any change to the chosen set
        // means the model no longer matches what was applied.
        SearchMatchMode.CanWriteInscription = SearchMatch.Chosen.Count > 0;
        SearchMatchMode.IsApplied = false;
        persistence.MarkResultsDirty();
    }

    /// <summary>
    /// Switches the chart between normal and Search Match layout, rebuilds series, then either
    /// re-simulates restored chosen phases once or copies the current peaks; leaving the mode
    /// resets the main zoom.
    /// </summary>
    private void OnSearchMatchModeChanged(bool mode)
    {
        // In Search Match mode the left chart spans a single row.
        LeftChartRowSpan = mode ? 1 : 2;

        // The layout is applied before the series are rebuilt, so the rebuild sees the new mode.
        Axes.ApplySearchMatchLayout(mode);

        RebuildSeries();

        if (mode)
        {
            // The shared X range comes from the selected file with peaks.
            Axes.ApplySharedXRange();

            // Phases chosen in an earlier session of this mode are re-simulated once
            // after a restore; otherwise the current peaks are copied over.
            if (persistence.HasRestoredChosenPhases && SearchMatch.Chosen.Count > 0)
            {
                // The flag is cleared before the recompute starts, so restored phases are
                // re-simulated only once per restore.
                persistence.HasRestoredChosenPhases = false;
                RecomputeSearchMatchRoundsAsync(true);
            }
            else
            {
                // Without restored phases the mode starts from the current detected peaks.
                searchMatchCoordinator.CopyPeaksAsync();
            }
        }
        else
        {
            // Leaving the mode resets the main chart's zoom.
            Axes.ResetZoom();
        }

        // Both Y zooms are applied in either branch, after the layout and series changes.
        Axes.ApplyAutoYZoom();
        Axes.ApplyPreviewAutoYZoom();
    }

    /// <summary>
    /// Turning the overlay off passes null, which clears the preview of that phase.
    /// </summary>
    private void OnPreviewChanged((SearchMatchPhase Phase, bool Overlay) overlay)
        => searchMatchCoordinator.UpdatePreviewAsync(overlay.Overlay ? overlay.Phase : null);

    /// <summary>Whether an entry card can be opened for the phase.</summary>
    private bool CanOpenEntryCard(SearchMatchPhase? phase) => phase is not null && SearchMatchMode.EntryCard is not null;

    /// <summary>
    /// Opens the card through the same handler as the Search Match tool's entry-card request.
    /// </summary>
    private void OpenEntryCard(SearchMatchPhase phase) => OnEntryCardRequested(phase);

    /// <summary>Whether an entry card can be opened for a stored phase.</summary>
    private bool CanOpenStoredEntryCard(SearchMatchPhase? phase) => phase is not null && SearchMatchMode.EntryCard is not null;

    /// <summary>
    /// Stored phases open their card through the same handler as chosen ones.
    /// </summary>
    private void OpenStoredEntryCard(SearchMatchPhase phase) => OnEntryCardRequested(phase);
}
