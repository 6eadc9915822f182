using BaseLibrary;
using System.Collections.Concurrent;
using System.Reactive;
using BaseLibrary.DependencyInjection;
using LiveChartsCore;
using LiveChartsCore.Kernel;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.Measure;
using LiveChartsCore.Motion;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing;
using Brivirel.Models.COD;
using Brivirel.Models.DiffractogramProcessing;
using Brivirel.Models.Basic;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Chart;
using Brivirel.ViewModels.Library;
using global::Pelrenia.Basic;
using global::Pelrenia.SearchMatch;
using global::Pelrenia.SearchMatch.Contracts;
using global::Pelrenia.Services;
using global::Pelrenia.Telchar;
using SkiaSharp;

namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>
/// Drives the diffractogram-processing tab: a step workflow (denoise → background →
/// Kα2 → peaks → profile fit) over a set of selected files, with the results applied
/// to the model, saved to the work folder or copied to the clipboard.
/// Step execution lives in <see cref="ProcessingPipelineCoordinator"/>.
/// </summary>
public sealed partial class DiffractogramProcessingViewModel : ViewModelPageBase, ISearchMatchHost, IProcessingSeriesHost, IProcessingPipelineHost, IProcessingPersistenceHost, IPeakMarkersHost, IChartAxesHost, ISearchMatchModeHost, ISearchMatchSeedSource, IDenoiseToolHost, IProcessingToolHost, IBackgroundToolHost, IKStripToolHost, IPeakDetectionToolHost, IProfileFitToolHost, ISearchMatchToolHost
{
    private Task ExecuteKStripAsync(bool cascade)
    {
        return RunPerSelectedFileAsync(
            "Kα2 strip",
            ProcessingStepKind.KAlpha2,
            (file, progress, token) => pipeline.RunKStripAsync(file, cascade, progress, token));
    }

    private Task RunSelectedBackgroundAsync()
    {
        return ExecuteBackgroundAsync(cascade: true);
    }

    private Task StepSelectedBackgroundAsync()
    {
        return ExecuteBackgroundAsync(cascade: false);
    }

    private Task ExecuteBackgroundAsync(bool cascade)
    {
        // Re-running the stage clears a previously reported custom-fit error.
        Background.CustomFitError = null;
        // The custom background runs its own fit in place of the per-file pipeline, so the cascade
        // flag does not reach it.
        if (Background.IsCustom)
        {
            return RunCustomBackgroundFitAsync();
        }

        return RunPerSelectedFileAsync(
            "Background extraction",
            ProcessingStepKind.Background,
            (file, progress, token) => pipeline.RunBackgroundAsync(file, cascade, progress, token));
    }

    private Task RunSelectedPeakDetectionAsync() => ExecutePeakDetectionAsync(cascade: true);

    private Task StepSelectedPeakDetectionAsync() => ExecutePeakDetectionAsync(cascade: false);

    private Task<PerFileRunOutcome> ExecutePeakDetectionAsync(bool cascade)
    {
        return RunPerSelectedFileAsync(
            "Peak detection",
            ProcessingStepKind.Peaks,
            (file, progress, token) => pipeline.RunPeakDetectionAsync(file, cascade, progress, token));
    }

    private async Task<bool> DetectPeaksForSearchMatchAsync()
    {
        // Peak detection runs with cascade, so the earlier steps run too when the files need them.
        if (await ExecutePeakDetectionAsync(cascade: true) != PerFileRunOutcome.Completed)
        {
            return false;
        }

        // The peak run can report Completed while a rerun is still queued or the view is still
        // busy. In that state the cutoff would apply to peaks that are about to be replaced, so
        // search-match stops here.
        if (IsBusy || peakRerunLatch.HasPending)
        {
            return false;
        }

        // The cutoff applies only to the selected files. Its result decides whether search-match
        // goes on, so with no surviving peaks the caller gets false after the series and dirty
        // flag are refreshed.
        var peaksFound = SearchMatchPeakCutoff.Apply(
            Files.Where(file => file.IsSelected).ToList());
        RebuildSeries();
        persistence.MarkResultsDirty();
        if (!peaksFound)
        {
            AddNotification(GOSMessageType.Warning, "Peak detection found no peaks to search-match.");
        }

        return peaksFound;
    }

    // Recompute the peak picking on the selected files that already carry peaks, after a
    // peak parameter change, without cascading into the earlier steps.
    private Task RecomputeSelectedPeaksAsync()
    {
        // The recompute only runs when some selected file already carries peaks. The guard then
        // limits the run to those files.
        var hasPeaked = Files.Any(file => file.IsSelected && file.HasPeaks);
        if (!hasPeaked)
        {
            return Task.CompletedTask;
        }

        return RunPerSelectedFileAsync(
            "Peak detection",
            ProcessingStepKind.Peaks,
            (file, progress, token) => pipeline.RunPeakDetectionAsync(
                file, cascade: false, progress, token),
            include: file => file.HasPeaks);
    }

    // Recompute the denoising on the files that already carry denoised data, after a
    // denoise parameter change. The self-trained method is never re-run silently, and
    // 'Gr2rTrained' is left alone while the trained network is unavailable. Files without
    // denoised data keep their raw signal — only the ones a denoise has already reached
    // are touched.
    private Task RecomputeSelectedDenoiseAsync()
    {
        // With no selected method the value falls back to 'Gr2rTrained', so the availability check still
        // applies.
        var method = Denoise.SelectedMethod?.Method ?? DenoiseMethod.Gr2rTrained;
        // The self-trained method is never recomputed from a parameter change. 'Gr2rTrained' is skipped
        // while the trained service is unavailable, because it could otherwise settle on a
        // different method than the one that produced the stored data.
        if (method == DenoiseMethod.Gr2rSelfTrained
            || (method == DenoiseMethod.Gr2rTrained && !trainedDenoiseService.IsAvailable))
        {
            return Task.CompletedTask;
        }

        var hasDenoised = Files.Any(file => file.IsSelected && file.HasDenoised);
        if (!hasDenoised)
        {
            return Task.CompletedTask;
        }

        return RunPerSelectedFileAsync(
            DenoiseToolName(method),
            ProcessingStepKind.Denoise,
            (file, progress, token) => pipeline.RunDenoiseAsync(file, method, progress, token),
            include: file => file.HasDenoised);
    }

    // Recompute the polynomial baseline on the files that already carry a fit. The
    // custom baseline is never recomputed silently.
    private Task RecomputeSelectedBackgroundAsync()
    {
        // A custom baseline comes from a user fit, so a parameter change must not overwrite it.
        if (Background.IsCustom)
        {
            return Task.CompletedTask;
        }

        var hasBaselined = Files.Any(file => file.IsSelected && file.HasBackground);
        if (!hasBaselined)
        {
            return Task.CompletedTask;
        }

        // A clean cycle starts from no custom-fit error.
        Background.CustomFitError = null;
        return RunPerSelectedFileAsync(
            "Background extraction",
            ProcessingStepKind.Background,
            (file, progress, token) => pipeline.RunBackgroundAsync(file, cascade: false, progress, token),
            include: file => file.HasBackground);
    }

    // Recompute the Kα2 strip on the files that already carry a strip, without
    // cascading; on a monochromatic instrument nothing recomputes.
    private Task RecomputeSelectedKStripAsync()
    {
        var hasStripped = Files.Any(file => file.IsSelected && file.HasKStripped);
        // A monochromatic instrument has no Kα2 line to strip, so stripped files are left as they
        // are.
        if (Instrument.IsMonochromatic || !hasStripped)
        {
            return Task.CompletedTask;
        }

        return RunPerSelectedFileAsync(
            "Kα2 strip",
            ProcessingStepKind.KAlpha2,
            (file, progress, token) => pipeline.RunKStripAsync(file, cascade: false, progress, token),
            include: file => file.HasKStripped);
    }

    private Task RunSelectedProfileFitAsync() => ExecuteProfileFitAsync(cascade: true);

    private Task StepSelectedProfileFitAsync()
    {
        return ProfileFit.IsCustomMode ? ExecuteCustomScriptInterpretAsync() : ExecuteProfileFitAsync(cascade: false);
    }

    private async Task ExecuteCustomScriptInterpretAsync()
    {
        var workFolder = ActiveWorkFolder;
        if (string.IsNullOrWhiteSpace(workFolder))
        {
            AddNotification(
                GOSMessageType.Warning,
                "No active work folder. Open a data file first.");
            return;
        }

        var script = ProfileFit.CustomScript ?? string.Empty;
        if (string.IsNullOrWhiteSpace(script))
        {
            AddNotification(GOSMessageType.Warning, "Paste a Profile Fit model first.");
            return;
        }

        // Every long operation here shares one cancellation source. Starting a new one disposes
        // the previous source, so a cancel only reaches the run that is current.
        denoiseCts?.Dispose();
        denoiseCts = new CancellationTokenSource();
        var token = denoiseCts.Token;
        ProfileFit.ErrorMessage = null;
        // Busy before the tracker moves, like the parameterized runs.
        IsBusy = true;
        stepTracker.BeginRun(ProcessingStepKind.ProfileFit);
        try
        {
            var progress = new Progress<string>(s =>
            {
                StatusText = $"Profile fit: {StripTelcharRecordFormatting(s)}";
            });
            await pipeline.InterpretCustomScriptAsync(
                workFolder, script, progress, token);
            stepTracker.EndRun(ProcessingStepKind.ProfileFit);
        }
        catch (OperationCanceledException)
        {
            stepTracker.Stopped(ProcessingStepKind.ProfileFit);
            StatusText = "Cancelled.";
        }
        catch (Exception exception)
        {
            stepTracker.Failed(
                ProcessingStepKind.ProfileFit,
                "See the message in the card.");
            ProfileFit.ErrorMessage = exception.Message;
        }
        finally
        {
            // Every exit has to leave the lane closed. A path that ended neither through EndRun,
            // Stopped nor Failed is closed here as failed, so the tracker never stays running.
            if (stepTracker.IsLaneActive(ProcessingStepKind.ProfileFit))
            {
                stepTracker.Failed(ProcessingStepKind.ProfileFit, "The run did not finish.");
            }

            IsBusy = false;
        }
    }

    private async Task ExecuteProfileFitAsync(bool cascade)
    {
        var selected = Files.Where(f => f.IsSelected).ToList();
        if (selected.Count == 0)
        {
            AddNotification(GOSMessageType.Warning, "Select at least one experimental data file to process.");
            return;
        }

        var workFolder = ActiveWorkFolder;
        if (string.IsNullOrWhiteSpace(workFolder))
        {
            AddNotification(GOSMessageType.Warning, "No active work folder for the profile fit.");
            return;
        }

        denoiseCts?.Dispose();
        denoiseCts = new CancellationTokenSource();
        var token = denoiseCts.Token;
        // Busy before the tracker moves — see ExecuteCustomScriptInterpretAsync.
        IsBusy = true;
        stepTracker.BeginRun(ProcessingStepKind.ProfileFit);
        try
        {
            var progress = new Progress<string>(s =>
            {
                StatusText = $"Profile fit: {StripTelcharRecordFormatting(s)}";
            });
            // The one joint fitting session over the selected files.
            var result = await pipeline.FitProfileAsync(selected, workFolder, cascade, progress, token);
            // A null result means there were no peaks to fit. The lane is failed before returning,
            // and the finally block then finds it inactive.
            if (result is null)
            {
                stepTracker.Failed(ProcessingStepKind.ProfileFit, "No peaks to fit.");
                AddNotification(GOSMessageType.Warning, "No peaks to fit. Run peak detection first.");
                return;
            }

            stepTracker.EndRun(ProcessingStepKind.ProfileFit);
            RebuildSeries();
            persistence.MarkResultsDirty();
            StatusText = "Profile fit complete.";
            // A fit that reports errors still completes the lane. The errors only change the
            // notification to a warning.
            if (result.HasErrors)
            {
                AddNotification(
                    GOSMessageType.Warning,
                    $"Profile fit reported {UiText.Count(result.Errors.Count, "error")}.");
            }
            else
            {
                AddNotification(
                    GOSMessageType.Information,
                    $"Profile fit complete for {UiText.Count(selected.Count, "file")}.",
                    true);
            }
        }
        catch (OperationCanceledException)
        {
            stepTracker.Stopped(ProcessingStepKind.ProfileFit);
            StatusText = "Operation cancelled.";
            AddNotification(GOSMessageType.Warning, "Operation cancelled.");
        }
        catch (Exception exception)
        {
            stepTracker.Failed(ProcessingStepKind.ProfileFit, "The joint profile fit did not run.");
            await SendException(exception, "Profile fit", "Failed to run the joint profile fit.");
        }
        finally
        {
            // No exit leaves the lane running.
            if (stepTracker.IsLaneActive(ProcessingStepKind.ProfileFit))
            {
                stepTracker.Failed(ProcessingStepKind.ProfileFit, "The run did not finish.");
            }

            IsBusy = false;
            // The results are marked dirty on every exit, including cancel and failure, because a
            // partial fit may already have changed file state.
            persistence.MarkResultsDirty();
        }
    }

    /// <summary>Copies the built peak model as Pelrenia script.</summary>
    private Task CopyPeakInscriptionAsync()
    {
        return BuildSelectedPeakInscriptionAsync("Copy Pelrenia inscription", async built =>
        {
            await CopyToClipBoard(built.Script);
            StatusText = "Model copied.";
            AddNotification(
                GOSMessageType.Information,
                $"Model for {UiText.Count(built.PeakCount, "peak")} copied to the clipboard.");
        });
    }

    /// <summary>
    /// Builds the literal model from the selected files' detected peaks, or null — after
    /// a notification — when the pick is empty or the folder is gone.
    /// </summary>
    private async Task<ProcessingPipelineCoordinator.PeakInscription?> BuildSelectedPeakInscriptionAsync(string action, Func<ProcessingPipelineCoordinator.PeakInscription, Task> use)
    {
        var selected = Files.Where(f => f.IsSelected).ToList();
        if (selected.Count == 0)
        {
            AddNotification(GOSMessageType.Warning, "Select at least one experimental data file.");
            return null;
        }

        var workFolder = ActiveWorkFolder;
        if (string.IsNullOrWhiteSpace(workFolder))
        {
            AddNotification(GOSMessageType.Warning, "No active work folder for the model.");
            return null;
        }

        denoiseCts?.Dispose();
        denoiseCts = new CancellationTokenSource();
        var token = denoiseCts.Token;
        IsBusy = true;
        try
        {
            var progress = new Progress<string>(s =>
            {
                StatusText = $"Model: {StripTelcharRecordFormatting(s)}";
            });
            var built = await pipeline.BuildPeakInscriptionAsync(selected, workFolder, progress, token);
            if (built is null)
            {
                AddNotification(GOSMessageType.Warning, "No detected peaks to export. Run peak detection first.");
                return null;
            }

            await use(built);
            return built;
        }
        catch (OperationCanceledException)
        {
            StatusText = "Operation cancelled.";
            AddNotification(GOSMessageType.Warning, "Operation cancelled.");
            return null;
        }
        catch (Exception exception)
        {
            await SendException(exception, action, "Failed to build the model.");
            return null;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>Replaces the experimental's crystal-phase fragment.</summary>
    private async Task<bool> ApplyPeaksToModelAsync()
    {
        // Only the first selected file receives the phase fragment, even when the inscription was
        // built from several files.
        var file = Files.FirstOrDefault(f => f.IsSelected)?.DisplayName;
        ModelInsertionRequest? request = null;
        await BuildSelectedPeakInscriptionAsync("Apply to model", built =>
        {
            var (header, body) = ProcessingStepFragments.SplitPeakInscription(built.Script);
            // No request is made when the script has no body to split off, or when nothing is
            // selected, so the method returns false without inserting.
            if (body is not null && file is not null)
            {
                request = ModelInsertionRequest.ForPhasesOfFile(
                    file,
                    [new PhaseFragment(ProcessingStepFragments.PhaseName(body), body)],
                    header);
            }

            return Task.CompletedTask;
        });
        // The request is captured inside the callback. It stays null when the build fails, is
        // cancelled or finds no peaks.
        return request is not null && await InsertIntoModelAsync(request);
    }

    /// <summary>Replaces the experimental's instrument fragment.</summary>
    private Task<bool> ApplyInstrumentToModelAsync()
    {
        var file = Files.FirstOrDefault(f => f.IsSelected);
        // The instrument fragment is only inserted once the instrument reports its inscription is
        // ready. Otherwise the method returns false silently, with no notification.
        if (file is null || !Instrument.IsInscriptionReady)
        {
            return Task.FromResult(false);
        }

        var fragment = ProcessingStepFragments.Instrument(InstrumentSnapshot.From(Instrument));
        return InsertIntoModelAsync(
            ModelInsertionRequest.ForExperimentalChildren(
                file.DisplayName,
                fragment,
                ProcessingStepFragments.InstrumentClasses,
                "instrument"));
    }

    /// <summary>Restates the selected file's background over the freshly extracted baseline.</summary>
    private Task<bool> ApplyBackgroundToModelAsync(string fragment)
    {
        // The applying file is the first selected one that carries an extracted
        // baseline; without one, the first selected file.
        var file = SelectedWithBackground().FirstOrDefault()
            ?? Files.FirstOrDefault(f => f.IsSelected);
        if (file is null || string.IsNullOrWhiteSpace(fragment))
        {
            return Task.FromResult(false);
        }

        return InsertIntoModelAsync(
            ModelInsertionRequest.ForExperimentalChildren(
                file.DisplayName,
                fragment.Trim(),
                ProcessingStepFragments.BackgroundReplaceClasses(fragment),
                "background"));
    }

    /// <summary>
    /// Saves the selected file's extracted baseline into the work folder and inserts a
    /// BackgroundFile instruction referencing it into the experimental's background.
    /// </summary>
    private async Task<bool> ApplyBackgroundFileToModelAsync()
    {
        var file = SelectedWithBackground().FirstOrDefault();
        if (file is null)
        {
            AddNotification(GOSMessageType.Warning, "No extracted baseline. Run the Background tool first.");
            return false;
        }

        var workFolder = ActiveWorkFolder;
        if (string.IsNullOrWhiteSpace(workFolder))
        {
            AddNotification(GOSMessageType.Warning, "No active work folder for the BackgroundFile.");
            return false;
        }

        List<string> fileNames;
        try
        {
            // Only the one applying file's baseline is saved. Its first returned name becomes the
            // quoted BackgroundFile reference.
            fileNames = await pipeline.SaveBaselinesAsync([file], workFolder);
        }
        catch (Exception exception)
        {
            await SendException(exception, "Apply to model", "Failed to save the baseline for the BackgroundFile.");
            return false;
        }

        // When nothing was saved there is no name to reference, so the model is left unchanged.
        if (fileNames.Count == 0)
        {
            return false;
        }

        return await InsertIntoModelAsync(
            ModelInsertionRequest.ForExperimentalChildren(
                file.DisplayName,
                $"BackgroundFile \"{fileNames[0]}\"",
                ProcessingStepFragments.BackgroundClasses,
                "background"));
    }

    /// <summary>
    /// Restates the selected file's whole experimental from its profile-fit script.
    /// </summary>
    private Task<bool> ApplyFitToModelAsync()
    {
        var file = Files.FirstOrDefault(f => f.IsSelected);
        // A missing file or fit script yields an empty fragment, which stops the insertion before
        // the model is touched.
        var fragment = ProcessingStepFragments.ExperimentalChildren(file?.FitScript ?? string.Empty);
        if (file is null || fragment.Length == 0)
        {
            return Task.FromResult(false);
        }

        return InsertIntoModelAsync(
            ModelInsertionRequest.ForWholeExperimental(file.DisplayName, fragment, "profile fit"));
    }

    private async Task<bool> InsertIntoModelAsync(ModelInsertionRequest request)
    {
        // With no resolvable insertion host the result is simply false, with no notification.
        var host = ModelInsertionHostAccess.Resolve(ModelInsertion);
        if (host is null)
        {
            return false;
        }

        try
        {
            return await host.InsertAsync(request);
        }
        catch (Exception exception)
        {
            await SendException(exception, "Apply to model", "Unable to apply the result to the model.");
            return false;
        }
    }

    /// <summary>
    /// Strips the record-printing header (<c>[Line N] OPERATOR DATE TIME</c>) that the
    /// Pelrenia run appends to error-log entries, so a run error reads as a plain
    /// message instead of a console dump.
    /// </summary>
    private static string StripTelcharRecordFormatting(string message)
    {
        // Null or empty input comes back as it is, so a progress callback with no text leaves the
        // status suffix empty.
        if (string.IsNullOrEmpty(message))
        {
            return message;
        }

        var index = 0;
        while (index < message.Length && (message[index] == ' ' || message[index] == '\t'))
        {
            index++;
        }

        if (index < message.Length && message[index] == '[')
        {
            var closeBracket = message.IndexOf(']', index);
            if (closeBracket >= 0)
            {
                index = closeBracket + 1;
                while (index < message.Length && message[index] == ' ')
                {
                    index++;
                }
            }
        }

        // After an optional leading run of spaces or tabs and one bracketed header, the spaces
        // after the bracket are dropped, then any line tag the regex matches is removed from the
        // rest. For example "  [Line 4] OP 12:00 fit failed" drops the "[Line 4] " prefix and
        // keeps the text after it. Without a closing bracket the text is kept from the first
        // non-blank character.
        return LineTagRegex.Replace(message.Substring(index), string.Empty);
    }

    private List<DiffractogramProcessingFileViewModel> SelectedWithBackground()
    {
        // A file counts as having a baseline only if it is flagged and also holds baseline data. A
        // flag alone is not enough to save or fit.
        return Files
            .Where(f => f.IsSelected && f.HasBackground && f.BackgroundY != null)
            .ToList();
    }

    // The work folder a run, an insertion or an export applies to — the corpus' own
    // container folder first, the connection's active folder otherwise.
    private string? ActiveWorkFolder => persistence.WorkFolder ?? AppState?.FolderWorkActive;

    /// <summary>Saves the selected files' baseline traces into the work folder.</summary>
    private async Task SaveBaselineAsync()
    {
        var selected = SelectedWithBackground();
        if (selected.Count == 0)
        {
            AddNotification(GOSMessageType.Warning, "No extracted baseline to save. Run the Background tool first.");
            return;
        }

        var workFolder = ActiveWorkFolder;
        if (string.IsNullOrWhiteSpace(workFolder))
        {
            AddNotification(GOSMessageType.Warning, "No active work folder to save the baseline.");
            return;
        }

        try
        {
            var saved = await pipeline.SaveBaselinesAsync(selected, workFolder);
            AddNotification(GOSMessageType.Information, $"Saved {UiText.Count(saved.Count, "baseline file")} to the work folder.");
        }
        catch (Exception exception)
        {
            await SendException(exception, "Save baseline", "The baseline files could not be saved.");
        }
    }

    /// <summary>Copies the BackgroundFile data-instruction lines for the selected files' baselines.</summary>
    private async Task CopyBackgroundFileAsync()
    {
        var selected = SelectedWithBackground();
        if (selected.Count == 0)
        {
            AddNotification(GOSMessageType.Warning, "No extracted baseline. Run the Background tool first.");
            return;
        }

        var workFolder = ActiveWorkFolder;
        if (string.IsNullOrWhiteSpace(workFolder))
        {
            AddNotification(GOSMessageType.Warning, "No active work folder for the BackgroundFile.");
            return;
        }

        try
        {
            // Save the baselines and reference each one by its saved file name.
            var fileNames = await pipeline.SaveBaselinesAsync(selected, workFolder);
            // The lines are joined with "\n" in the order the save returned the names. With no
            // names saved, an empty string is copied.
            await CopyToClipBoard(string.Join("\n", fileNames.Select(n => $"BackgroundFile \"{n}\"")));
            AddNotification(GOSMessageType.Information, $"{UiText.Count(fileNames.Count, "BackgroundFile line")} copied to the clipboard.");
        }
        catch (Exception exception)
        {
            await SendException(exception, "Copy BackgroundFile", "Failed to prepare the BackgroundFile line.");
        }
    }

    /// <summary>
    /// Fits a Chebyshev function to the selected file's extracted baseline. Distinct from
    /// the BackgroundFile path — this produces a function rather than a data trace.
    /// </summary>
    private async Task FitChebyshevAsync()
    {
        // The custom-fit error is cleared first so that a stale message does not survive a run
        // that exits early.
        Background.CustomFitError = null;
        var file = SelectedWithBackground().FirstOrDefault();
        if (file is null)
        {
            AddNotification(GOSMessageType.Warning, "No extracted baseline. Run the Background tool first.");
            return;
        }

        var workFolder = ActiveWorkFolder;
        if (string.IsNullOrWhiteSpace(workFolder))
        {
            AddNotification(GOSMessageType.Warning, "No active work folder for the Chebyshev fit.");
            return;
        }

        denoiseCts?.Dispose();
        denoiseCts = new CancellationTokenSource();
        var token = denoiseCts.Token;
        IsBusy = true;
        try
        {
            var progress = new Progress<string>(s =>
            {
                StatusText = $"Chebyshev fit: {StripTelcharRecordFormatting(s)}";
            });
            var result = await pipeline.FitChebyshevAsync(file, workFolder, progress, token);
            // A fit only counts as successful if it also returns a non-blank function. Otherwise
            // the pipeline's message, or a default, is shown as a warning.
            if (result.Success && !string.IsNullOrWhiteSpace(result.Function))
            {
                StatusText = "Chebyshev fit complete.";
                AddNotification(GOSMessageType.Information, "Chebyshev function fitted to the baseline.");
            }
            else
            {
                AddNotification(GOSMessageType.Warning, result.Message ?? "Chebyshev fit failed.");
            }
        }
        catch (OperationCanceledException)
        {
            StatusText = "Operation cancelled.";
            AddNotification(GOSMessageType.Warning, "Operation cancelled.");
        }
        catch (Exception exception)
        {
            await SendException(exception, "Chebyshev fit", "Failed to fit the Chebyshev background.");
        }
        finally
        {
            IsBusy = false;
        }
    }

    // The denoise lane summary's name — the name a user knows the method by
    // (the same way 'Kα2 strip' and 'Background extraction' name their lanes).
    private static string DenoiseToolName(DenoiseMethod method) => method switch
    {
        DenoiseMethod.Wavelet => "Wavelet denoise",
        DenoiseMethod.PenalizedLikelihood => "Penalized-likelihood denoise",
        DenoiseMethod.SavitzkyGolay => "Savitzky-Golay denoise",
        DenoiseMethod.Gr2rSelfTrained => "GR2R (self-trained) denoise",
        _ => "GR2R denoise",
    };
}
