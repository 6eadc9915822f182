using BaseLibrary;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using SkiaSharp;
using Brivirel.Models.Basic;
using Brivirel.Models.COD;
using Brivirel.Models.DiffractogramProcessing;
using Brivirel.Models.Files;
using Brivirel.ViewModels.Base;
using global::Pelrenia.SearchMatch;
using Brivirel.ViewModels.Chart;

namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>
/// Diffractogram Processing: the viewer-analyzer page for a work's experimental data files, with an
/// explicit-stage processing pipeline (Denoise → Baseline → Kα2 → Peaks → Profile Fit), per-file step
/// tracking, clearing and reset, a Search Match mode, and manual background authoring.
/// </summary>
public sealed partial class DiffractogramProcessingViewModel : ViewModelPageBase, ISearchMatchHost,
    IProcessingSeriesHost, IProcessingPipelineHost, IProcessingPersistenceHost, IPeakMarkersHost,
    IChartAxesHost, ISearchMatchModeHost, ISearchMatchSeedSource, IDenoiseToolHost,
    IProcessingToolHost, IBackgroundToolHost, IKStripToolHost, IPeakDetectionToolHost,
    IProfileFitToolHost, ISearchMatchToolHost
{
    /// <summary>
    /// Wires one stage's Reactive auto-rerun pipeline into <see cref="persistenceDisposables"/>: params
    /// changed (while saving is not suppressed) ⇒ throttle 600 ms ⇒ on the UI thread, only if
    /// <paramref name="isExpanded"/>() and a file is selected, <see cref="PendingRerunLatch.Request"/>
    /// decides from the busy state whether <paramref name="recompute"/> runs now.
    /// </summary>
    private void WireStageAutoRerun(IObservable<Unit> paramsChanged, Func<bool> isExpanded,
        PendingRerunLatch latch, Func<Task> recompute)
    {
        // Each stage calls this once and the subscription lives in persistenceDisposables. Edits
        // made while a restore keeps saving suppressed are filtered out before the throttle, so a
        // restore does not trigger a re-run.
        persistenceDisposables.Add(paramsChanged
            .Where(_ => !persistence.IsSaveSuppressed)
            .Throttle(TimeSpan.FromMilliseconds(600), autoRunScheduler)
            .Subscribe(
                _ => uiThreadServices.RunOnUIThreadAsync(() =>
                {
                    // The check runs on the UI thread after the 600 ms quiet period, not when the
                    // edit was made. Collapsing the card or clearing the selection during the wait
                    // therefore drops the re-run.
                    if (!isExpanded() || !HasSelection)
                    {
                        return;
                    }

                    // The latch gets the current busy state and decides whether the recompute
                    // starts now. The recompute task is not awaited, so the UI callback returns at
                    // once.
                    if (latch.Request(IsBusy))
                    {
                        recompute();
                    }
                })));
    }

    /// <summary>
    /// Clears the per-stage auto-rerun latches (Denoise, Baseline, Kα2) so a queued re-run does not
    /// outlive a flushed Work / reset / Clear.
    /// </summary>
    private void ClearStageRerunLatches()
    {
        // Only the three stage latches are cleared here. Callers clear the peak and Search Match
        // latches themselves.
        denoiseRerunLatch.Clear();
        backgroundRerunLatch.Clear();
        kstripRerunLatch.Clear();
    }

    private bool isVisible;

    public override void ViewAppeared()
    {
        base.ViewAppeared();
        isVisible = true;
        // A null AppState gives a null folder. A mismatch against the persisted work folder,
        // including one side null, forces a full load instead of a revalidation.
        var workFolder = AppState?.FolderWorkActive;
        if (!string.Equals(persistence.WorkFolder, workFolder, StringComparison.OrdinalIgnoreCase))
        {
            // The load is started without awaiting because ViewAppeared is synchronous.
            // LoadFilesAsync catches its own exceptions and reports them.
            _ = LoadFilesAsync(force: true);
            return;
        }

        _ = RevalidateAndReapplyAsync();
    }

    // An Edit Data launch can rewrite this work's data files. Revalidate the metadata against the working
    // folder and reload from the business only when the experimental content actually changed.
    private async Task RevalidateAndReapplyAsync()
    {
        // Skipping while loading or busy keeps this reload from running over an in-flight load or
        // processing run, which would swap the file set beneath it.
        if (isLoading || IsBusy)
        {
            return;
        }

        try
        {
            // The returned flag is true only when the experimental content changed. A
            // metadata-only change keeps the current results untouched.
            var contentReloaded = await filesBusiness.RevalidateDataFilesAsync();

            // Reload only when no LoadFilesAsync is running, since it rebuilds the loaded set itself.
            if (contentReloaded && !isLoading)
            {
                ReloadFromBusinessFiles();
            }
        }
        catch (Exception error)
        {
            await SendException(error, "Diffractogram Processing",
                "Unable to reload the edited data files.", notifyUser: true);
        }
    }

    public override void ViewDisappeared()
    {
        base.ViewDisappeared();
        isVisible = false;
        // Pending settings are written out when the page hides, so nothing queued is lost if the
        // page never comes back.
        persistence.Flush();
    }

    private string? loadedFolder;

    protected override async Task WorkActiveChanged(string folderWorkActive)
    {
        // Every latch is cleared before the folder is dropped, so a re-run queued for the previous
        // work cannot fire against the new one.
        peakRerunLatch.Clear();
        searchMatchRerunLatch.Clear();
        ClearStageRerunLatches();
        persistence.Flush();
        // Nulling WorkFolder and loadedFolder makes the next ViewAppeared see a mismatch and do a
        // full load.
        persistence.WorkFolder = null;
        loadedFolder = null;
        UpdateHasDataFiles();
        uiThreadServices.RunOnUIThreadAsync(Axes.ResetZoom);
        // A hidden page defers loading; ViewAppeared picks it up through the folder mismatch.
        if (isVisible)
        {
            await LoadFilesAsync(force: true);
        }
    }

    // The chart series colors follow the theme, so repaint them on a theme change.
    protected override async Task ThemeChanged()
    {
        await base.ThemeChanged();
        uiThreadServices.RunOnUIThreadAsync(RebuildSeries);
    }

    /// <summary>The files changed; refresh the cached availability and, while idle, fold in the new files.</summary>
    private void OnFilesChanged()
    {
        uiThreadServices.RunOnUIThreadAsync(() =>
        {
            UpdateHasDataFiles();
            // A running load or reset revalidation rebuilds the set itself. Reloading here as well
            // would apply the same files twice and could mark results dirty a second time. Files of
            // another work than the one the page holds (the Data page re-reading the new work before
            // this page's WorkActiveChanged) are left to WorkActiveChanged and the next load; folding
            // them in would drop the held work's files, and the flush would store it with none.
            if (isLoading || isResetRevalidating
                || !string.Equals(persistence.WorkFolder, AppState?.FolderWorkActive, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            ReloadFromBusinessFiles();
        });
    }

    /// <summary>Refreshes whether the business holds any data file.</summary>
    private void UpdateHasDataFiles()
    {
        var files = filesBusiness.Files;
        HasDataFiles = files is not null && HasAnyDataFile(files);
    }

    /// <summary>Loads the work folder's data files, rebuilds the selection and restores the persisted state.</summary>
    private async Task LoadFilesAsync(bool force)
    {
        // A concurrent call is dropped, not queued, even with force set.
        if (isLoading)
        {
            return;
        }

        var folder = AppState?.FolderWorkActive;
        // Without force, a folder already loaded (compared case-insensitively) is not read again.
        if (!force && string.Equals(loadedFolder, folder, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        isLoading = true;
        IsBusy = true;
        StatusText = "Loading experimental data files…";
        try
        {
            // Set before GetFilesWork raises FilesChanged so OnFilesChanged can tell a different folder
            // from a re-read of the same one.
            persistence.WorkFolder = folder;

            // The business is asked to read the folder only when it holds no data file yet.
            // Otherwise the files already loaded are reused.
            if (!string.IsNullOrWhiteSpace(folder) && (filesBusiness.Files is null || !HasAnyDataFile(filesBusiness.Files)))
            {
                try
                {
                    // A failed read is swallowed so the page can still show whatever the business
                    // already had.
                    await filesBusiness.GetFilesWork(folder);
                }
                catch
                {
                    // Fall through: read whatever the business already had.
                }
            }

            try
            {
                // Metadata revalidation is best effort; a failure must not block applying the X/Y
                // data.
                await filesBusiness.RevalidateDataFilesAsync();
            }
            catch
            {
                // Fall through: prefer the loaded X/Y data over a metadata refresh.
            }

            var contentReplaced = ApplyLoadedFiles(ReadDataFiles());
            // This is computed before loadedFolder is overwritten. It decides whether the step
            // tracker and the search match keep their state across the restore.
            var sameWork = string.Equals(loadedFolder, folder, StringComparison.OrdinalIgnoreCase);
            loadedFolder = folder;
            UpdateHasDataFiles();
            ApplyPersistedStateToSteps(folder, sameWork);
            // Restored chosen phases come back without their lines (the saved results keep none); they get them once
            // here, so a search started before the mode is entered counts them too, not as explaining no peak.
            if (persistence.HasRestoredChosenPhases)
            {
                await searchMatchCoordinator.RebuildRestoredLinesAsync();
            }

            // The restored results were computed over replaced experimental data, so mark them dirty.
            if (contentReplaced)
            {
                // This runs after the restore so the dirty flag is not overwritten by the
                // persisted state.
                persistence.MarkResultsDirty();
            }
        }
        catch (Exception error)
        {
            await SendException(error, "Diffractogram Processing",
                "Unable to load experimental data files.", notifyUser: true);
        }
        finally
        {
            StatusText = null;
            IsBusy = false;
            isLoading = false;
        }
    }

    /// <summary>Rebuilds the selection from the business' current Files, the Edit Data / Work reload path.</summary>
    private void ReloadFromBusinessFiles()
    {
        // The result is marked dirty only when an already loaded file's content was replaced.
        // Files that are only added or removed keep their results.
        if (ApplyLoadedFiles(ReadDataFiles()))
        {
            persistence.MarkResultsDirty();
        }
    }

    /// <summary>Whether any file is tagged as a data file; no allocation.</summary>
    private static bool HasAnyDataFile(IReadOnlyList<FileWorkInfo> files)
    {
        // An index loop with no LINQ avoids an enumerator allocation. Null entries do not match
        // the pattern and are skipped.
        for (var i = 0; i < files.Count; i++)
        {
            if (files[i] is { Type: FileWorkType.Data })
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Snapshots every tagged data file's rows into plain arrays, so all selection and persistence
    /// work runs off the files business' <see cref="ObservableCollection{T}"/> rows.
    /// </summary>
    private List<(string Name, string Path, double[] X, double[] Y)> ReadDataFiles()
    {
        var raw = new List<(string Name, string Path, double[] X, double[] Y)>();
        var entries = filesBusiness.Files;
        if (entries is null)
        {
            return raw;
        }

        foreach (var entry in entries)
        {
            if (entry is not { Type: FileWorkType.Data })
            {
                continue;
            }

            // Files with no rows are left out, so every snapshot entry has at least one point and
            // X and Y of equal length.
            if (entry.Data is not { } data || data.Count == 0)
            {
                continue;
            }

            var x = new double[data.Count];
            var y = new double[data.Count];
            for (var i = 0; i < data.Count; i++)
            {
                x[i] = data[i].Item1;
                y[i] = data[i].Item2;
            }

            raw.Add((entry.GetFullName(), entry.GetPathFile(), x, y));
        }

        return raw;
    }

    /// <summary>
    /// Adopts a snapshot into the selection and per-selection processing state, reconciled against the
    /// loaded set. New files take the next palette colour. Returns whether any loaded file was replaced.
    /// </summary>
    private bool ApplyLoadedFiles(List<(string Name, string Path, double[] X, double[] Y)> raw)
    {
        // Reconcile runs against the current Files before they are cleared, so it can match the
        // existing items. The colour factory advances colorCounter only when it is called for a
        // new file. Example: a palette of 8 with the counter at 9 gives index 1.
        var reconciliation = LoadedFilesResolver.Reconcile(
            Files,
            raw,
            () => Palette[colorCounter++ % Palette.Length]);

        // Old item subscriptions are disposed first so no handler stays attached to a discarded
        // file view model.
        itemSubscriptions.Clear();
        Files.Clear();
        foreach (var rebuiltFile in reconciliation.Items)
        {
            Files.Add(rebuiltFile);
            // Skip(1) drops the value WhenAnyValue emits on subscribe, so building the list does
            // not fire a selection change for each file.
            itemSubscriptions.Add(rebuiltFile.WhenAnyValue(v => v.IsSelected).Skip(1)
                .Subscribe(_ => OnSelectionChanged()));

            // The fit-curve pill shows the selected file's persisted script (hidden when empty).
            itemSubscriptions.Add(rebuiltFile.WhenAnyValue(v => v.FitScript).Skip(1)
                .Subscribe(_ => UpdateSelectedFileFitScript()));
        }

        HasFiles = Files.Count > 0;
        HasSelection = Files.Any(f => f.IsSelected);
        UpdateSelectedFileFitScript();
        // Series are rebuilt before the steps are refreshed, matching the order in
        // OnSelectionChanged.
        RebuildSeries();
        RefreshStepsFromSelection();

        return reconciliation.ReplacedAny;
    }

    /// <summary>Sets the selected file's persisted best-fit script (empty hides the pill), show/hide only.</summary>
    private void UpdateSelectedFileFitScript() => SelectedFileFitScript = Files.FirstOrDefault(f => f.IsSelected)?.FitScript;

    private void OnSelectionChanged()
    {
        HasSelection = Files.Any(f => f.IsSelected);
        UpdateSelectedFileFitScript();
        RebuildSeries();
        RefreshStepsFromSelection();

        // A new selection resets the zoom and marks results dirty so the saved selection follows.
        Axes.ResetZoom();
        persistence.MarkResultsDirty();

        // In Search Match mode, copy the new selection's peaks to the search.
        if (SearchMatchMode.IsSearchMatchMode)
        {
            // This runs without awaiting; the coordinator handles its own result.
            _ = searchMatchCoordinator.CopyPeaksAsync();
        }
    }

    // Rebuilds the chart LineSeries collection from the selected files (originals + denoised overlays + peaks).
    private void RebuildSeries()
    {
        var selected = Files.Where(f => f.IsSelected).ToList();
        peaks.Rebuild(selected);

        // Required-peak markers are built only in Search Match mode; otherwise null clears them.
        requiredPeaks.Rebuild(SearchMatchMode.IsSearchMatchMode ? SelectedFileWithPeaks() : null, SearchMatch.RequiredPeakTwoThetas,
            f => GetInputCurveForFile(f));
        // The flags are applied before visibility is resolved, since the toggles read from Curves
        // may depend on them.
        Curves.ApplyFlags(ChartSeriesBuilder.ComputeFlags(selected, peaks.Count));
        var visibility = SeriesVisibility.Resolve(Curves.Toggles, SearchMatchMode.IsSearchMatchMode, Instrument.IsMonochromatic,
            DenoiseExpanded, BackgroundExpanded, KStripExpanded, PeakDetectionExpanded, ProfileFitExpanded);
        Curves.Publish(ChartSeriesBuilder.Build(new ChartSeriesInput(selected, visibility,
            ExperimentalColor, BackgroundExpanded && Background.IsCustom, customBg,
            peaks, SearchMatchMode.IsSearchMatchMode,
            searchMatchCoordinator.ModelX, searchMatchCoordinator.ModelY,
            SearchMatch.Chosen.Count) { RequiredPeaks = requiredPeaks, Palette = chartPalette?.Current }));
        // Without a chart palette the axes fall back to the default palette.
        Axes.ApplyPalette(chartPalette?.Current ?? ChartPalette.Default);

        // Keep Peak Detection's candidate-source label tracking the selected files' input curve.
        PeakDetection.PeakInputCurveLabel = PeakInputCurveResolver.ResolveLabel(selected, Instrument.IsMonochromatic);
    }

    // The visible curves of the files that the Y auto-zoom spans.
    private IEnumerable<(double[] X, double[] Y)> VisibleCurvesForAutoY() =>
        ChartAxesController.VisibleCurves(Files, Curves.Toggles);

    private async Task RunCustomBackgroundFitAsync()
    {
        Background.CustomFitError = null;
        // The persisted work folder is preferred, so the fit writes where the current state is
        // saved.
        var folder = persistence.WorkFolder ?? AppState?.FolderWorkActive;
        if (string.IsNullOrWhiteSpace(folder))
        {
            Background.CustomFitError = "No active work folder for the custom background fit.";
            return;
        }

        // With no function chosen, the fit defaults to a spline.
        var function = Background.SelectedCustomFunction?.Function ?? CustomBackgroundFunction.Chebyshev;
        var freeForm = function == CustomBackgroundFunction.FreeForm;
        if (freeForm && string.IsNullOrWhiteSpace(Background.CustomInscription))
        {
            Background.CustomFitError = "Write a model to optimize first.";
            return;
        }

        // A non-free-form fit needs two or more marked points; a free-form model needs only its
        // text.
        if (!freeForm && customBg.Count < 2)
        {
            Background.CustomFitError = "Mark at least two background points on the chart first (Shift+Left-click).";
            return;
        }

        // Read the marked points before the run, for the completion message.
        var pointCount = customBg.Count;
        // The custom fit, auto detection and training all reuse the denoise token source. Starting
        // one replaces the previous source without cancelling it.
        denoiseCts?.Dispose();
        denoiseCts = new CancellationTokenSource();
        var runToken = denoiseCts.Token;
        IsBusy = true;
        stepTracker.BeginRun(ProcessingStepKind.Background);
        try
        {
            var telcharProgress = new Progress<string>(s =>
            {
                StatusText = "Custom background: " + StripTelcharRecordFormatting(s);
            });

            var result = await customBg.FitAsync(folder, function, Background.CustomInscription,
                () => Files.FirstOrDefault(x => x.IsSelected)?.X, telcharProgress, runToken);
            // A run counts as a success only when it reports success and returns a non-empty
            // function. Anything else goes to the failure branch.
            if (result.Success && !string.IsNullOrWhiteSpace(result.Function))
            {
                Background.CustomFunctionText = result.Function;
                stepTracker.EndRun(ProcessingStepKind.Background);
                RebuildSeries();
                Axes.ApplyAutoYZoom();
                persistence.MarkSettingsDirty();
                StatusText = "Custom background fit complete.";
                AddNotification(GOSMessageType.Information,
                    freeForm ? "Custom model optimized."
                        : $"{function} fitted to {UiText.Count(pointCount, "background point")}.", true);
            }
            else
            {
                stepTracker.Failed(ProcessingStepKind.Background, "See the message in the card.");
                RebuildSeries();
                StatusText = "Custom background fit failed.";
                Background.CustomFitError = result.Message ?? "Could not fit the custom background (Telchar reported an error).";
            }
        }
        catch (OperationCanceledException)
        {
            stepTracker.Stopped(ProcessingStepKind.Background);
            StatusText = "Operation cancelled.";
            AddNotification(GOSMessageType.Warning, "Operation cancelled.", true);
        }
        catch (Exception error)
        {
            stepTracker.Failed(ProcessingStepKind.Background, "The custom background fit did not run.");
            await SendException(error, "Custom background fit",
                "Failed to fit the custom background function.", notifyUser: true);
        }
        finally
        {
            // If the lane is still active after the cancel and exception handlers, no terminal
            // state was recorded, so it is closed as failed and not left running.
            if (stepTracker.IsLaneActive(ProcessingStepKind.Background))
            {
                stepTracker.Failed(ProcessingStepKind.Background, "The run did not finish.");
            }

            IsBusy = false;
        }
    }

    // Auto: detects Count equally spaced background points on the selected experimental file from its
    // arPLS baseline. Run from the panel's Auto button.
    private async Task AutoDetectBackgroundPointsAsync()
    {
        Background.CustomFitError = null;
        var file = Files.FirstOrDefault(x => x.IsSelected);
        if (file is null)
        {
            AddNotification(GOSMessageType.Warning, "Select an experimental data file first.", true);
            return;
        }

        // A file with fewer than two points is skipped silently, with no notification.
        if (file.X.Length < 2)
        {
            return;
        }

        // The requested count is clamped to the range 3 to 500. Example: 1 becomes 3 and 1000
        // becomes 500.
        var count = Math.Clamp(Background.AutoPointCount, 3, 500);
        denoiseCts?.Dispose();
        denoiseCts = new CancellationTokenSource();
        var runToken = denoiseCts.Token;
        IsBusy = true;
        try
        {
            var progress = new Progress<string>(s =>
            {
                StatusText = "Auto background points: " + s;
            });

            var input = StepBaselineInput(file);
            var request = new BackgroundRequest
            {
                Method = BackgroundMethod.Arpls,
                Wavelength = Instrument.Lambda1,
                ArplsLambda = Math.Pow(10d, Background.ArplsLambdaExponent)
            };
            // Detection runs on the baseline input, which is the denoised curve when one exists,
            // so the points match what the baseline stage sees.
            await customBg.DetectAsync(file.X, input, file.DisplayName, request, count, progress, runToken);
            RebuildSeries();
            Axes.ApplyAutoYZoom();
            persistence.MarkSettingsDirty();
            StatusText = "Auto background points detected.";
            AddNotification(GOSMessageType.Information,
                "Detected " + UiText.Count(count, "equally spaced background point") + " from the arPLS baseline.", true);
        }
        catch (OperationCanceledException)
        {
            StatusText = "Operation cancelled.";
            AddNotification(GOSMessageType.Warning, "Operation cancelled.", true);
        }
        catch (Exception error)
        {
            await SendException(error, "Auto background points",
                "Failed to detect background points.", notifyUser: true);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private double[] GetInputCurveForFile(DiffractogramProcessingFileViewModel f) =>
        PeakInputCurveResolver.Resolve(f, Instrument.IsMonochromatic).Y;

    // The baseline works on the denoised curve when there is one, else on the original.
    private double[] StepBaselineInput(DiffractogramProcessingFileViewModel f) => f.DenoisedY ?? f.Y;

    private void CaptureExpanders(DiffractogramProcessingSettings s)
    {
        s.DenoiseExpanded = DenoiseExpanded;
        s.BackgroundExpanded = BackgroundExpanded;
        s.KStripExpanded = KStripExpanded;
        s.PeakDetectionExpanded = PeakDetectionExpanded;
        s.ProfileFitExpanded = ProfileFitExpanded;
        s.RightPanelWidth = RightPanelWidth;
    }

    private void ApplyExpanders(DiffractogramProcessingSettings s)
    {
        DenoiseExpanded = s.DenoiseExpanded;
        BackgroundExpanded = s.BackgroundExpanded;
        KStripExpanded = s.KStripExpanded;
        PeakDetectionExpanded = s.PeakDetectionExpanded;
        ProfileFitExpanded = s.ProfileFitExpanded;
        RightPanelWidth = s.RightPanelWidth;
    }

    [Reactive]
    private double _rightPanelWidth;

    private void ApplyPersistedStateToSteps(string? folder, bool sameWork)
    {
        // A different work keeps nothing of the previous work's search match or profile fit results;
        // its own stored chosen phases and fit come back in the restore.
        if (!sameWork)
        {
            persistence.ClearPreviousWorkResults();
        }

        // The flag stays set only during the restore, and the finally clears it even when the
        // restore throws.
        restoringPersistedState = true;
        try
        {
            RestorePersistedState(folder);
        }
        finally
        {
            restoringPersistedState = false;
        }

        // Step states are kept only when the same work is reloaded. A different work starts from a
        // clean tracker.
        if (!sameWork)
        {
            stepTracker.ResetAll();
        }

        RefreshStepsFromSelection();
    }

    private void RestorePersistedState(string? folder)
    {
        if (!persistence.TryRestore(folder))
        {
            return;
        }

        HasSelection = Files.Any(f => f.IsSelected);
        RebuildSeries();
        Axes.ApplyAutoYZoom();
    }

    /// <summary>Clears the results of <paramref name="from"/> and every later stage on the selected files, after confirmation.</summary>
    private async Task ClearStageAsync(ProcessingStage from)
    {
        var selectedCount = Files.Count(f => f.IsSelected);
        if (selectedCount == 0)
        {
            return;
        }

        var confirmed = await NamedConfirmDialog(ClearStageQuestion(from, selectedCount), "Clear results", "Cancel");
        // IsBusy is checked after the dialog because a run may have started while the user was
        // deciding.
        if (!confirmed.GetValueOrDefault() || IsBusy)
        {
            return;
        }

        peakRerunLatch.Clear();
        searchMatchRerunLatch.Clear();
        ClearStageRerunLatches();
        // The step tracker uses the count of files actually cleared, which may differ from the
        // number selected.
        var clearedCount = persistence.ClearStageAndDownstream(from);
        stepTracker.ClearFrom(StepOf(from));
        AddNotification(GOSMessageType.Information,
            $"Cleared the {StageList(from)} results of {UiText.Count(clearedCount, "file")}.", true);
    }

    internal static ProcessingStepKind StepOf(ProcessingStage stage) => stage switch
    {
        ProcessingStage.Denoise => ProcessingStepKind.Denoise,
        ProcessingStage.Background => ProcessingStepKind.Background,
        ProcessingStage.KStrip => ProcessingStepKind.KAlpha2,
        ProcessingStage.Peaks => ProcessingStepKind.Peaks,
        ProcessingStage.ProfileFit => ProcessingStepKind.ProfileFit,
        _ => throw new ArgumentOutOfRangeException(nameof(stage))
    };

    private static string ClearStageQuestion(ProcessingStage from, int fileCount) =>
        $"Clear the {StageList(from)} results of {UiText.Count(fileCount, "selected file")}? The tool settings and the custom background points are kept. This cannot be undone.";

    // The stage and every later one, as a readable list ("a, b and c").
    private static string StageList(ProcessingStage from)
    {
        // The array order must match the ProcessingStage values. The range slices from the chosen
        // stage, so Peaks gives "peak detection and profile fit".
        var stages = new[] { "denoise", "background", "Kα2 elimination", "peak detection", "profile fit" }[(int)from..];
        if (stages.Length != 1)
        {
            return string.Join(", ", stages[..^1]) + " and " + stages[^1];
        }

        return stages[0];
    }

    /// <summary>Returns the whole work to a clean initial state, after confirmation.</summary>
    private async Task ResetAllProcessingAsync()
    {
        var confirmed = await NamedConfirmDialog(
            "Reset the whole work to a clean initial state? All processing results (denoise, baseline, Kα2, peaks, profile fit), all marked points and detected peaks, the Search Match phases, and ALL processing model settings will be cleared and returned to their defaults. This cannot be undone.",
            "Reset work", "Cancel");
        if (!confirmed.GetValueOrDefault())
        {
            return;
        }

        searchMatchCoordinator.CancelPreview();
        searchMatchCts?.Cancel();
        peakRerunLatch.Clear();
        searchMatchRerunLatch.Clear();
        ClearStageRerunLatches();
        // This flag makes OnFilesChanged skip reloading during the revalidation. The explicit
        // ApplyLoadedFiles below does the single rebuild.
        isResetRevalidating = true;
        try
        {
            await filesBusiness.RevalidateDataFilesAsync();
        }
        catch
        {
            // Fall through: reset over the files already loaded.
        }
        finally
        {
            isResetRevalidating = false;
        }

        // Files are rebuilt before the persisted state resets, so the reset applies to the current
        // file set. ReplacedAny is ignored because everything is cleared anyway.
        ApplyLoadedFiles(ReadDataFiles());
        await persistence.ResetToCleanStateAsync();
        stepTracker.ResetAll();
        AddNotification(GOSMessageType.Information, "The work was reset to a clean initial state.", true);
    }

    private Task RunSelectedDenoiseAsync()
    {
        // With no method chosen, the default is embedded GR2R, which needs an available model.
        var method = Denoise.SelectedMethod?.Method ?? DenoiseMethod.Gr2rTrained;
        if (method == DenoiseMethod.Gr2rTrained && !trainedDenoiseService.IsAvailable)
        {
            AddNotification(GOSMessageType.Warning, "No embedded GR2R model is available.", true);
            return Task.CompletedTask;
        }

        // The trained variant needs a model trained in this session, not the embedded one.
        if (method == DenoiseMethod.Gr2rSelfTrained && !trainedDenoiseService.HasSessionModel)
        {
            AddNotification(GOSMessageType.Warning, "Train a GR2R model on your data first.", true);
            return Task.CompletedTask;
        }

        return RunPerSelectedFileAsync(DenoiseToolName(method), ProcessingStepKind.Denoise,
            (f, progress, ct) => pipeline.RunDenoiseAsync(f, method, progress, ct), null);
    }

    private Task StepSelectedDenoiseAsync() => RunSelectedDenoiseAsync();

    /// <summary>Trains a GR2R denoise model on the selected files and uses it for the session.</summary>
    private async Task RunGr2rTrainingAsync()
    {
        // Empty patterns are filtered out. Training uses only raw Y, never denoised curves.
        var selected = Files.Where(f => f.IsSelected).ToList();
        var patterns = selected
            .Where(f => f.Y is { Length: > 0 })
            .Select(f => (IReadOnlyList<double>)f.Y)
            .ToList();
        if (patterns.Count == 0)
        {
            AddNotification(GOSMessageType.Warning, "Select at least one experimental data file to train on.", true);
            return;
        }

        var parameters = Denoise.ToTrainParameters();
        denoiseCts?.Dispose();
        denoiseCts = new CancellationTokenSource();
        var runToken = denoiseCts.Token;
        IsBusy = true;
        Denoise.IsTraining = true;
        try
        {
            var progress = new Progress<string>(s =>
            {
                StatusText = s;
                Denoise.TrainingStatus = s;
            });

            StatusText = "Training GR2R on your data…";
            var model = await trainerService.TrainAsync(patterns, parameters, progress, runToken);
            // The trained model is installed before availability is announced, so subscribers that
            // enable Gr2rTrained find the model present.
            trainedDenoiseService.UseTrainedModel(model);
            gr2rSessionAvailable.OnNext(true);
            Denoise.TrainingStatus =
                $"Trained on {UiText.Count(patterns.Count, "file")}, {UiText.Count(parameters.Epochs, "epoch")}, now used for GR2R denoise.";
            StatusText = "GR2R training complete.";
            AddNotification(GOSMessageType.Information,
                "GR2R model trained on " + UiText.Count(patterns.Count, "file") + "; now used for denoise.", true);
        }
        catch (OperationCanceledException)
        {
            StatusText = "Training cancelled.";
            Denoise.TrainingStatus = "Training cancelled.";
            AddNotification(GOSMessageType.Warning, "GR2R training cancelled.", true);
        }
        catch (Exception error)
        {
            Denoise.TrainingStatus = "Training failed.";
            await SendException(error, "GR2R training",
                "Failed to train the GR2R model.", notifyUser: true);
        }
        finally
        {
            IsBusy = false;
            Denoise.IsTraining = false;
        }
    }

    /// <summary>
    /// true runs the Kα2 strip; false is the step variant.
    /// </summary>
    private Task RunSelectedKStripAsync() => ExecuteKStripAsync(true);

    private Task StepSelectedKStripAsync() => ExecuteKStripAsync(false);
}
