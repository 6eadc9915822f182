using System.ComponentModel;
using System.Runtime.CompilerServices;
using Brivirel.Models.Basic;
using Brivirel.Models.DiffractogramProcessing;
using Brivirel.Business.DiffractogramProcessing;
using global::Pelrenia.SearchMatch.Contracts;

namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>
/// Runs denoise → background → K<sub>α</sub>2 strip → peak detection → profile/joint fit as
/// independent tool steps or a dependency-aware cascade.
/// </summary>
public sealed class ProcessingPipelineCoordinator
{
    private readonly IDiffractogramDenoiseService denoiseService;
    private readonly IGr2rTrainedDenoiseService trainedDenoiseService;
    private readonly IBackgroundService backgroundService;
    private readonly IKAlpha2StripService kstripService;
    private readonly IPeakDetectionService peakDetectionService;
    private readonly global::Pelrenia.SearchMatch.IProfileFitService profileFitService;

    private readonly DenoiseToolViewModel denoise;
    private readonly BackgroundToolViewModel background;
    private readonly KStripToolViewModel kstrip;
    private readonly PeakDetectionToolViewModel peakDetection;
    private readonly ProfileFitToolViewModel profileFit;
    private readonly InstrumentalToolViewModel instrument;
    private readonly IProcessingPipelineHost host;

    /// <summary>Optional shared step tracker used by the Processing page's progress bar.</summary>
    private readonly ProcessingStepTracker? steps;

    /// <summary>
    /// Constructs the coordinator with access to the per-stage services and tool view models.
    /// </summary>
    /// <param name="steps">Optional shared step tracker updated by the coordinator's stage methods.</param>
    internal ProcessingPipelineCoordinator(
        IDiffractogramDenoiseService denoiseService,
        IGr2rTrainedDenoiseService trainedDenoiseService,
        IBackgroundService backgroundService,
        IKAlpha2StripService kstripService,
        IPeakDetectionService peakDetectionService,
        global::Pelrenia.SearchMatch.IProfileFitService profileFitService,
        DenoiseToolViewModel denoise,
        BackgroundToolViewModel background,
        KStripToolViewModel kstrip,
        PeakDetectionToolViewModel peakDetection,
        ProfileFitToolViewModel profileFit,
        InstrumentalToolViewModel instrument,
        IProcessingPipelineHost host,
        ProcessingStepTracker? steps)
    {
        // The step tracker is optional and is not null-checked. Every use below goes through ?. so
        // the coordinator runs the same with or without a progress bar.
        this.steps = steps;
        this.denoiseService = denoiseService ?? throw new ArgumentNullException(nameof(denoiseService));
        this.trainedDenoiseService = trainedDenoiseService ?? throw new ArgumentNullException(nameof(trainedDenoiseService));
        this.backgroundService = backgroundService ?? throw new ArgumentNullException(nameof(backgroundService));
        this.kstripService = kstripService ?? throw new ArgumentNullException(nameof(kstripService));
        this.peakDetectionService = peakDetectionService ?? throw new ArgumentNullException(nameof(peakDetectionService));
        this.profileFitService = profileFitService ?? throw new ArgumentNullException(nameof(profileFitService));
        this.denoise = denoise ?? throw new ArgumentNullException(nameof(denoise));
        this.background = background ?? throw new ArgumentNullException(nameof(background));
        this.kstrip = kstrip ?? throw new ArgumentNullException(nameof(kstrip));
        this.peakDetection = peakDetection ?? throw new ArgumentNullException(nameof(peakDetection));
        this.profileFit = profileFit ?? throw new ArgumentNullException(nameof(profileFit));
        this.instrument = instrument ?? throw new ArgumentNullException(nameof(instrument));
        this.host = host ?? throw new ArgumentNullException(nameof(host));
    }

    // ---------------- Chebyshev ----------------

    /// <summary>
    /// Fits a Chebyshev polynomial to a file's detected baseline and stores the recovered
    /// function text on the background tool view-model.
    /// </summary>
    public async Task<ChebyshevFitResult> FitChebyshevAsync(
        DiffractogramProcessingFileViewModel f,
        string folder,
        IProgress<string> progress,
        CancellationToken ct)
    {
        // Only a successful fit with a non-blank function overwrites ChebyshevFunction. A failed
        // fit leaves the previous function and the settings dirty flag untouched.
        ChebyshevFitResult r = await backgroundService.FitChebyshevAsync(
            folder, f.X, f.BackgroundY, f.DisplayName, progress, ct);
        if (r.Success && !string.IsNullOrWhiteSpace(r.Function))
        {
            background.ChebyshevFunction = r.Function;
            host.MarkSettingsDirty();
        }
        return r;
    }

    /// <summary>
    /// Ensures a Chebyshev background exists before joint profile/inscription actions.
    /// Extracts any missing baseline on the first selected file and fits Chebyshev once.
    /// </summary>
    public async Task<string?> EnsureBackgroundChebyshevAsync(
        string folder,
        List<DiffractogramProcessingFileViewModel> selected,
        IProgress<string> progress,
        CancellationToken ct)
    {
        // A non-blank Chebyshev function already on the tool view-model is reused as is. Nothing
        // below runs, not even for a different selection.
        if (!string.IsNullOrWhiteSpace(background.ChebyshevFunction))
        {
            return background.ChebyshevFunction;
        }

        // Only the first selected file supplies the baseline. With an empty selection there is
        // nothing to fit, so null is returned.
        DiffractogramProcessingFileViewModel? first = selected.FirstOrDefault();
        if (first is null)
        {
            return null;
        }

        bool extracted = false;
        if (!first.HasBackground || first.BackgroundY is not { Length: > 0 })
        {
            progress.Report("Extracting background…");
            // The baseline is taken from the denoised curve when one exists, otherwise from the
            // raw Y. Denoising is never triggered here.
            await ApplyBackgroundAsync(first, (first.HasDenoised ? first.DenoisedY : null) ?? first.Y, progress, ct);
            extracted = true;
        }

        // Extraction can return an empty background. In that case there is nothing to fit and no
        // Chebyshev call is made.
        if (first.BackgroundY is not { Length: > 0 })
        {
            return null;
        }

        progress.Report("Fitting Chebyshev background…");
        ChebyshevFitResult r = await backgroundService.FitChebyshevAsync(
            folder, first.X, first.BackgroundY, first.DisplayName, progress, ct);
        // The series and results flags are refreshed only when this method itself extracted a
        // baseline. When the baseline already existed, the displayed data did not change.
        if (extracted)
        {
            host.RebuildSeries();
            host.MarkResultsDirty();
        }

        if (r.Success && !string.IsNullOrWhiteSpace(r.Function))
        {
            background.ChebyshevFunction = r.Function;
            host.MarkSettingsDirty();
            return r.Function;
        }

        return null;
    }

    /// <summary>
    /// Resolves Chebyshev only when a background has already been extracted on the first selected
    /// file; manual joint-fit runs must not extract a baseline implicitly.
    /// </summary>
    private async Task<string?> StepBackgroundChebyshevAsync(
        string folder,
        List<DiffractogramProcessingFileViewModel> selected,
        IProgress<string> progress,
        CancellationToken ct)
    {
        if (!string.IsNullOrWhiteSpace(background.ChebyshevFunction))
        {
            return background.ChebyshevFunction;
        }

        DiffractogramProcessingFileViewModel? first = selected.FirstOrDefault();
        // Unlike EnsureBackgroundChebyshevAsync, this returns null instead of extracting a missing
        // baseline. The delegate call below therefore only ever fits an existing baseline.
        if (first is null || !first.HasBackground || first.BackgroundY is not { Length: > 0 })
        {
            return null;
        }

        return await EnsureBackgroundChebyshevAsync(folder, selected, progress, ct);
    }

    /// <summary>
    /// Saves the detected background of each selected file as a baseline file.
    /// </summary>
    public async Task<List<string>> SaveBaselinesAsync(IReadOnlyList<DiffractogramProcessingFileViewModel> selected, string folder)
    {
        var names = new List<string>(selected.Count);
        foreach (DiffractogramProcessingFileViewModel f in selected)
        {
            // Names are returned in the same order as the selected files, one per file.
            names.Add(await backgroundService.SaveBaselineAsync(folder, f.DisplayName, f.X, f.BackgroundY));
        }
        return names;
    }

    // ---------------- Denoise ----------------

    /// <summary>
    /// Runs denoise for one file with the selected tool settings and reprocesses downstream
    /// stages whose inputs changed (background, K<sub>α</sub>2, peaks — only if already computed).
    /// </summary>
    /// <param name="f">File to denoise. Overwrites <c>DenoisedY</c> on success.</param>
    /// <param name="method">Resolved denoise method from the current tool selection.</param>
    public async Task RunDenoiseAsync(
        DiffractogramProcessingFileViewModel f,
        DenoiseMethod method,
        IProgress<string> progress,
        CancellationToken ct)
    {
        // Each stage follows the same tracker protocol. Begin runs first, then Abandon on any
        // exception, with a flag saying whether it was a cancellation, then Complete only after
        // success.
        steps?.Begin(ProcessingStepKind.Denoise);
        double[] d;
        try
        {
            d = await DenoiseFileAsync(f, method, progress, ct);
        }
        catch (Exception ex)
        {
            steps?.Abandon(ProcessingStepKind.Denoise, ex is OperationCanceledException);
            throw;
        }

        // DenoisedY and HasDenoised are written only after the service returns. A failed or
        // cancelled run leaves the previous denoised curve in place.
        f.DenoisedY = d;
        f.HasDenoised = true;
        steps?.Complete(ProcessingStepKind.Denoise);

        // Re-run only the downstream stages that were already computed.
        await ReprocessDownstreamAsync(f, d, progress, ct);
    }

    // ---------------- K-alpha2 strip ----------------

    /// <summary>
    /// Runs the Kα<sub>2</sub> strip. When <paramref name="cascade"/> is on, denoises first
    /// when that hasn't been computed yet.
    /// </summary>
    public async Task RunKStripAsync(
        DiffractogramProcessingFileViewModel f,
        bool cascade,
        IProgress<string> progress,
        CancellationToken ct)
    {
        // In cascade mode denoising is computed if missing. Otherwise the existing denoised curve
        // is used when present, falling back to raw Y without computing anything.
        double[] inputY = cascade
            ? await EnsureDenoisedAsync(f, progress, ct)
            : (f.HasDenoised ? f.DenoisedY : null) ?? f.Y;

        await ApplyKStripAsync(f, inputY, progress, ct);

        // If peaks had already been computed, refresh the peak stage downstream too
        if (f.HasPeaks)
        {
            progress.Report("Reprocessing peak detection…");
            double[] peakInput = NetPeakInputFromExistingStages(f);
            await ApplyPeakDetectionAsync(f, peakInput, progress, ct);
        }
    }

    // ---------------- Background ----------------

    /// <summary>
    /// Runs the background/baseline extraction. When <paramref name="cascade"/> is on, cascades
    /// backwards (denoise → baseline input) when the input hasn't been computed yet. Downstream
    /// stages (Kα<sub>2</sub>, peaks) that already exist are reprocessed with the new baseline.
    /// </summary>
    public async Task RunBackgroundAsync(
        DiffractogramProcessingFileViewModel f,
        bool cascade,
        IProgress<string> progress,
        CancellationToken ct)
    {
        // Cascade here only ensures denoising. The non-cascade input is whatever the host resolves
        // as the current baseline input.
        double[] inputY = cascade
            ? await EnsureBaselineInputAsync(f, progress, ct) // denoise only
            : host.StepBaselineInput(f);

        await ApplyBackgroundAsync(f, inputY, progress, ct);

        // The Kα2 strip is refreshed only if it had been computed and the instrument is not
        // monochromatic. It reads the denoised curve when there is one, else the same input the
        // baseline used.
        if (f.HasKStripped && !instrument.IsMonochromatic)
        {
            progress.Report("Reprocessing Kα2 strip…");
            double[] kstripInput = f.DenoisedY ?? inputY;
            await ApplyKStripAsync(f, kstripInput, progress, ct);
        }

        // Peaks are refreshed last so they read the new baseline and strip results.
        if (f.HasPeaks)
        {
            progress.Report("Reprocessing peak detection…");
            double[] peakInput = NetPeakInputFromExistingStages(f);
            await ApplyPeakDetectionAsync(f, peakInput, progress, ct);
        }
    }

    // ---------------- Peak detection ----------------

    /// <summary>
    /// Runs peak detection. With <paramref name="cascade"/>, ensures upstream stages exist first.
    /// </summary>
    public async Task RunPeakDetectionAsync(
        DiffractogramProcessingFileViewModel f,
        bool cascade,
        IProgress<string> progress,
        CancellationToken ct)
    {
        // Non-cascade mode builds the input from stages already computed and never calls a service
        // to fill gaps.
        double[] peakInput = cascade
            ? await EnsurePeakInputAsync(f, progress, ct)
            : NetPeakInputFromExistingStages(f);

        await ApplyPeakDetectionAsync(f, peakInput, progress, ct);
    }

    /// <summary>
    /// Net peak input built from the stages already computed for <paramref name="f"/> (no service
    /// calls). Also refreshes <see cref="DiffractogramProcessingFileViewModel.PeakInputBackgroundY"/>
    /// to the baseline of that net curve.
    /// </summary>
    private double[] NetPeakInputFromExistingStages(DiffractogramProcessingFileViewModel f)
    {
        // The net curve and its baseline come from the existing file state only. The baseline is
        // stored so plots can show the curve peaks were detected on.
        NetPeakInput net = PeakInputCurveResolver.ToNet(f, host.GetInputCurveForFile(f));
        f.PeakInputBackgroundY = net.Baseline;
        return net.Y;
    }

    // ---------------- Profile / joint fit ----------------

    /// <summary>
    /// Fits one profile line, or jointly fits the selected files when more than one is selected.
    /// In cascade mode, denoise, baseline, K<sub>α</sub>2-strip and peak detection are computed for
    /// any selected file first.
    /// </summary>
    public async Task<global::Pelrenia.SearchMatch.Contracts.ProfileFitResult?> FitProfileAsync(
        List<DiffractogramProcessingFileViewModel> selected,
        string folder,
        bool cascade,
        IProgress<string> progress,
        CancellationToken ct)
    {
        if (cascade)
        {
            foreach (DiffractogramProcessingFileViewModel f in selected)
            {
                ct.ThrowIfCancellationRequested();
                // Files that already have a non-empty peak list are kept as is. Only files without
                // peaks get the upstream cascade and detection.
                if (f.HasPeaks && f.PeakX is { Length: > 0 })
                {
                    continue;
                }
                double[] peakInput = await EnsurePeakInputAsync(f, progress, ct);
                await ApplyPeakDetectionAsync(f, peakInput, progress, ct);
            }
        }

        var pos = new List<double>();
        var inten = new List<double>();
        var fwhm = new List<double>();
        foreach (DiffractogramProcessingFileViewModel f in selected)
        {
            if (f.PeakX is not double[] px || f.PeakHeights is not double[] ph)
            {
                continue;
            }
            // Fill in any missing FWHMs so the fit can seed pseudo-Voigt widths.
            double[] pf = await EnsurePeakFwhmsAsync(f, progress, ct);
            // Positions and heights are paired up to the shorter array. A missing width becomes
            // NaN rather than shifting the pairing.
            int n = Math.Min(px.Length, ph.Length);
            for (int i = 0; i < n; i++)
            {
                pos.Add(px[i]);
                inten.Add(ph[i]);
                fwhm.Add(i < pf.Length ? pf[i] : double.NaN);
            }
        }
        if (pos.Count == 0)
        {
            return null;
        }

        // The floor is the minimum raw intensity over all selected files, or 0.0 when every Y is
        // empty. For example, Y {5, 3} and {7, 2} give 2.
        double floor = selected.SelectMany(f => f.Y).DefaultIfEmpty(0.0).Min();
        var fileNames = selected.Select(f => f.DisplayName).ToList();
        ProfileFitRequest req = profileFit.ToRequest(instrument.Lambda1, instrument.Lambda2, instrument.Tau, instrument.IsMonochromatic);
        // Cascade mode may extract a baseline on the first file to obtain a Chebyshev function.
        // Non-cascade mode only fits an existing baseline, and a blank result means no background
        // function is sent.
        string? bgFunc = cascade
            ? await EnsureBackgroundChebyshevAsync(folder, selected, progress, ct)
            : await StepBackgroundChebyshevAsync(folder, selected, progress, ct);
        req.BackgroundFunction = string.IsNullOrWhiteSpace(bgFunc) ? null : bgFunc;
        ProfileFitResult result = await profileFitService.FitAsync(
            folder, fileNames, pos.ToArray(), inten.ToArray(), fwhm.ToArray(), floor, req, progress, ct);

        // Single call site that populates the UI from every successful fit.
        double[] fitPx = result.Peaks.Select(p => p.Position).ToArray();
        double[] fitPh = result.Peaks.Select(p => p.Intensity).ToArray();
        for (int s = 0; s < selected.Count; s++)
        {
            DiffractogramProcessingFileViewModel f = selected[s];
            // Datasets are matched to files by index, so the service must return them in the order
            // of fileNames. A file with no matching dataset gets its fit curves cleared and Rwp
            // set to NaN.
            ProfileFitDataset? dataset = s < result.Datasets.Count ? result.Datasets[s] : null;
            f.FitX = dataset is { X.Length: > 0 } ? dataset.X : null;
            f.FitYc = dataset is { YCalc.Length: > 0 } ? dataset.YCalc : null;
            f.FitBackgroundY = dataset is { Background.Length: > 0 } ? dataset.Background : null;
            // Fitted peak markers are replaced only when the fit returned peaks. Otherwise each
            // file keeps its previous markers.
            if (result.Peaks.Count > 0)
            {
                f.FitPeakX = fitPx;
                f.FitPeakI = fitPh;
            }
            f.FitScript = result.Script;
            f.FitChi2 = result.Chi2;
            f.FitRwp = dataset?.Rwp ?? double.NaN;
            // HasProfileFit follows the calculated curve alone, so a dataset with X but no YCalc
            // counts as no fit.
            f.HasProfileFit = f.FitYc is not null;
        }
        profileFit.LastFitSummary = FormattableString.Invariant(
            $"Joint fit: {UiText.Count(selected.Count, "file")} · χ² {result.Chi2:0.###} · {UiText.Count(result.RefinementSteps, "parameter")} refined");
        profileFit.RefinedScript = result.Script;
        // These are taken from the refined script lines whose first word is exactly the entry.
        // Either is null when the script has no such line.
        profileFit.BackgroundFunction = ExtractScriptLine(result.Script, "Chebyshev");
        profileFit.ProfileFunction = ExtractScriptLine(result.Script, "psVoigt");
        profileFit.RefinedPeaks.Clear();
        foreach (global::Pelrenia.SearchMatch.Contracts.FittedReflection p in result.Reflections)
        {
            profileFit.RefinedPeaks.Add(new ProfileFitPeakResult(p.TwoTheta, p.Intensity, p.Fwhm));
        }
        profileFit.HasResults = profileFit.RefinedPeaks.Count > 0;
        return result;
    }

    /// <summary>
    /// Interprets a caller-supplied SearchMatch-DSL script and records the outcome in the
    /// profile-fit tool view-model. (Lives on the coordinator to keep every Search & Match service
    /// call in the ViewModels layer.)
    /// </summary>
    public async Task InterpretCustomScriptAsync(string folder, string script,
        IProgress<string> progress, CancellationToken ct)
    {
        ProfileFitResult result = await profileFitService.InterpretAsync(folder, script, progress, ct);
        if (result.HasErrors)
        {
            // ErrorMessage is assigned only when the result has errors. The peak list and summary
            // are rebuilt either way.
            profileFit.ErrorMessage = string.Join("\n", result.Errors);
        }
        profileFit.RefinedPeaks.Clear();
        foreach (global::Pelrenia.SearchMatch.Contracts.FittedReflection p in result.Reflections)
        {
            profileFit.RefinedPeaks.Add(new ProfileFitPeakResult(p.TwoTheta, p.Intensity, p.Fwhm));
        }
        profileFit.HasResults = profileFit.RefinedPeaks.Count > 0;
        profileFit.RefinedScript = result.Script;
        profileFit.LastFitSummary = FormattableString.Invariant(
            $"χ² = {result.Chi2:F4}, {UiText.Count(result.Reflections.Count, "reflection")}");
    }

    /// <summary>Inscribes parent-script peak nodes via the library facade.</summary>
    public async Task<PeakInscription?> BuildPeakInscriptionAsync(
        List<DiffractogramProcessingFileViewModel> selected, string folder,
        IProgress<string> progress, CancellationToken ct)
    {
        // This collects peaks and seeds widths the same way as FitProfileAsync but never cascades.
        // Only files that already have peaks contribute.
        var pos = new List<double>();
        var inten = new List<double>();
        var fwhm = new List<double>();
        foreach (DiffractogramProcessingFileViewModel f in selected)
        {
            ct.ThrowIfCancellationRequested();
            if (f.PeakX is not double[] px || f.PeakHeights is not double[] ph)
            {
                continue;
            }
            double[] pf = await EnsurePeakFwhmsAsync(f, progress, ct);
            int n = Math.Min(px.Length, ph.Length);
            for (int i = 0; i < n; i++)
            {
                pos.Add(px[i]);
                inten.Add(ph[i]);
                fwhm.Add(i < pf.Length ? pf[i] : double.NaN);
            }
        }
        if (pos.Count == 0)
        {
            return null;
        }
        double floor = selected.SelectMany(f => f.Y).DefaultIfEmpty(0.0).Min();
        var fileNames = selected.Select(f => f.DisplayName).ToList();
        ProfileFitRequest req = profileFit.ToRequest(instrument.Lambda1, instrument.Lambda2, instrument.Tau, instrument.IsMonochromatic);
        // An inscription never extracts a baseline implicitly. It uses the existing Chebyshev
        // function or fits one to an existing baseline.
        string? bgFunc = await StepBackgroundChebyshevAsync(folder, selected, progress, ct);
        req.BackgroundFunction = string.IsNullOrWhiteSpace(bgFunc) ? null : bgFunc;
        string script = await profileFitService.BuildInscriptionAsync(
            folder, fileNames, pos.ToArray(), inten.ToArray(), fwhm.ToArray(), floor, req, progress, ct);
        // PeakCount is the number of seeded peaks across all files, not per file.
        return new PeakInscription(script, pos.Count);
    }

    /// <summary>Parent-script function line for inscription metadata (Chebyshev / psVoigt).</summary>
    internal static string? ExtractScriptLine(string? script, string entry)
    {
        if (string.IsNullOrEmpty(script))
        {
            return null;
        }
        foreach (string line in script.Split('\n'))
        {
            string t = line.Trim();
            // The entry must be a whole leading word, followed by the end of the line, a space or
            // a tab. For example, "Chebyshev 3 ..." matches "Chebyshev" but "ChebyshevX" does not,
            // and the match is case-sensitive.
            if (t.StartsWith(entry, StringComparison.Ordinal)
                && (t.Length == entry.Length || t[entry.Length] is ' ' or '\t'))
            {
                return t;
            }
        }
        return null;
    }

    /// <summary>Peak inscription output from <see cref="ProcessingPipelineCoordinator.BuildPeakInscriptionAsync"/>.</summary>
    public sealed record PeakInscription(string Script, int PeakCount);

    // ---------------- Cascade helpers ----------------

    /// <summary>
    /// Ensures that denoise has been computed for the file.
    /// Returns the (possibly pre-existing) one. The other cascade helpers ride on this.
    /// </summary>
    internal async Task<double[]> EnsureDenoisedAsync(DiffractogramProcessingFileViewModel f, IProgress<string> progress, CancellationToken ct)
    {
        // A cached curve counts only when the flag is set and the array is non-null.
        if (f.HasDenoised && f.DenoisedY is { } cached)
        {
            return cached;
        }

        // With no method selected, the trained GR2R model is used, which throws when no embedded
        // model is available.
        DenoiseMethod method = denoise.SelectedMethod?.Method ?? DenoiseMethod.Gr2rTrained;
        progress.Report("Denoising…");
        steps?.Begin(ProcessingStepKind.Denoise);
        double[] d;
        try
        {
            d = await DenoiseFileAsync(f, method, progress, ct);
        }
        catch (Exception ex)
        {
            steps?.Abandon(ProcessingStepKind.Denoise, ex is OperationCanceledException);
            throw;
        }

        f.DenoisedY = d;
        f.HasDenoised = true;
        steps?.Complete(ProcessingStepKind.Denoise);
        return d;
    }

    /// <summary>
    /// Ensures the denoised input that other stages read from (kstrip, baseline, peaks) exists.
    /// Just a thin alias for <see cref="EnsureDenoisedAsync"/> kept as the natural entry point.
    /// </summary>
    internal Task<double[]> EnsureBaselineInputAsync(DiffractogramProcessingFileViewModel f, IProgress<string> progress, CancellationToken ct)
        => EnsureDenoisedAsync(f, progress, ct);

    /// <summary>
    /// Ensures that the background has been extracted, using <paramref name="inputY"/> as input
    /// when it still has to be computed.
    /// </summary>
    internal async Task<double[]> EnsureBackgroundAsync(DiffractogramProcessingFileViewModel f, double[] inputY, IProgress<string> progress, CancellationToken ct)
    {
        if (f.HasBackground && f.BackgroundY is { Length: > 0 } cachedBg)
        {
            return cachedBg;
        }

        // This message is reported whenever a baseline is missing, including when the caller is
        // peak-input preparation rather than the strip.
        progress.Report("Extracting baseline before Kα2 strip…");
        await ApplyBackgroundAsync(f, inputY, progress, ct);
        // After ApplyBackgroundAsync, BackgroundY holds whatever the service returned, possibly an
        // empty array.
        return f.BackgroundY!;
    }

    /// <summary>
    /// Returns <see cref="DiffractogramProcessingFileViewModel.KAlpha1Y"/>, cascading through
    /// denoise → baseline → Kα<sub>2</sub> strip when it hasn't been computed yet.
    /// </summary>
    public async Task<double[]> EnsureKAlpha1Async(DiffractogramProcessingFileViewModel f, IProgress<string> progress, CancellationToken ct)
    {
        // Denoising is ensured before the strip cache is checked, so even a cached Kα1 curve can
        // trigger a denoise run.
        double[] denoised = await EnsureDenoisedAsync(f, progress, ct);
        if (f.HasKStripped && f.KAlpha1Y is { } existing)
        {
            return existing;
        }

        // The baseline must exist before stripping, because the strip rebases its components onto
        // it.
        await EnsureBackgroundAsync(f, denoised, progress, ct);
        progress.Report("Kα2 stripping…");
        await ApplyKStripAsync(f, denoised, progress, ct);
        return f.KAlpha1Y!;
    }

    /// <summary>
    /// Returns the net peak-detection input for the current input mode:
    /// monochromatic → <see cref="DiffractogramProcessingFileViewModel.CorrectedY"/>;
    /// otherwise <c>KAlpha1Y − background</c>. Records the baseline used in
    /// <see cref="DiffractogramProcessingFileViewModel.PeakInputBackgroundY"/>.
    /// </summary>
    internal async Task<double[]> EnsurePeakInputAsync(DiffractogramProcessingFileViewModel f, IProgress<string> progress, CancellationToken ct)
    {
        double[] denoised = await EnsureDenoisedAsync(f, progress, ct);
        double[] bgPre = await EnsureBackgroundAsync(f, denoised, progress, ct);

        if (!instrument.IsMonochromatic)
        {
            // This can run the strip, which may itself re-extract the baseline. bgPre was captured
            // before that step.
            double[] kAlpha1 = await EnsureKAlpha1Async(f, progress, ct);
            var corr = new double[kAlpha1.Length];
            for (int i = 0; i < kAlpha1.Length; i++)
            {
                // The Kα1 curve minus the baseline, with missing baseline samples treated as 0.
                // For example, 10 − 4 gives 6.
                corr[i] = kAlpha1[i] - (i < bgPre.Length ? bgPre[i] : 0.0);
            }

            f.PeakInputBackgroundY = bgPre;
            return corr;
        }

        // Monochromatic: baseline-corrected curve from ApplyBackgroundAsync
        f.PeakInputBackgroundY = bgPre;
        // This is the baseline-corrected curve from extraction, falling back to the denoised curve
        // when no corrected curve was stored.
        return f.CorrectedY ?? denoised;
    }

    internal async Task ReprocessDownstreamAsync(DiffractogramProcessingFileViewModel f, double[] denoised, IProgress<string> progress, CancellationToken ct)
    {
        // Background is refreshed first so the strip and peak steps below rebase onto and read the
        // new baseline. The order matters.
        if (f.HasBackground)
        {
            progress.Report("Reprocessing baseline removal…");
            await ApplyBackgroundAsync(f, denoised, progress, ct);
        }

        if (f.HasKStripped && !instrument.IsMonochromatic)
        {
            progress.Report("Reprocessing Kα2 strip…");
            // The strip reads the new denoised curve directly, not the baseline-corrected one.
            await ApplyKStripAsync(f, denoised, progress, ct);
        }

        if (f.HasPeaks)
        {
            progress.Report("Reprocessing peak detection…");
            double[] peakInput = NetPeakInputFromExistingStages(f);
            await ApplyPeakDetectionAsync(f, peakInput, progress, ct);
        }
    }

    // ---------------- Apply (independent step): use the given inputY ----------------

    internal async Task ApplyPeakDetectionAsync(DiffractogramProcessingFileViewModel f, double[] inputY, IProgress<string> progress, CancellationToken ct)
    {
        steps?.Begin(ProcessingStepKind.Peaks);
        try
        {
            await ApplyPeakDetectionCoreAsync(f, inputY, progress, ct);
        }
        catch (Exception ex)
        {
            steps?.Abandon(ProcessingStepKind.Peaks, ex is OperationCanceledException);
            throw;
        }
        steps?.Complete(ProcessingStepKind.Peaks);
    }

    private async Task ApplyPeakDetectionCoreAsync(DiffractogramProcessingFileViewModel f, double[] inputY, IProgress<string> progress, CancellationToken ct)
    {
        PeakDetectionRequest request = peakDetection.ToRequest();
        PeakDetectionResult res = await peakDetectionService.DetectAsync(f.X, inputY, f.DisplayName, request, progress, ct);

        int n = res.Peaks.Count;
        var pos = new double[n];
        var inten = new double[n];
        var fwhms = new double[n];
        for (int i = 0; i < n; i++)
        {
            double pp = res.Peaks[i].Position;
            pos[i] = pp;
            // Height = analysed-curve value at the sample nearest the detected position.
            inten[i] = PeakLineGeometry.NearestSampleValue(f.X, inputY, pp);
            fwhms[i] = res.Peaks[i].Fwhm;
        }

        // The wavelet method reports FWHMs with its peaks; for every other method they are
        // estimated here.
        if (request.Method != PeakDetectionMethod.Wavelet && n > 0)
        {
            // Estimated widths replace the detector's values entirely for non-wavelet methods.
            // With zero peaks the call is skipped.
            fwhms = await peakDetectionService.EstimateFwhmsAsync(
                f.X, inputY, pos, request, progress, ct);
        }

        // All peak fields are written together only after both service calls succeed, so a failure
        // leaves the previous peaks intact.
        f.Peaks = res.Peaks;
        f.PeakX = pos;
        f.PeakHeights = inten;
        f.PeakFwhm = fwhms;
        f.HasPeaks = true;
    }

    /// <summary>
    /// Returns the per-peak FWHMs for <paramref name="f"/>, fitting any missing slice on demand.
    /// Missing means NaN or a non-positive value in <see cref="DiffractogramProcessingFileViewModel.PeakFwhm"/>
    /// or an absent array. Result length always equals <see cref="DiffractogramProcessingFileViewModel.PeakX"/>'s.
    /// </summary>
    internal async Task<double[]> EnsurePeakFwhmsAsync(DiffractogramProcessingFileViewModel f, IProgress<string> progress, CancellationToken ct)
    {
        double[]? px = f.PeakX;
        if (px is null || px.Length == 0)
        {
            return Array.Empty<double>();
        }

        double[]? current = f.PeakFwhm;
        var fwhms = new double[px.Length];
        bool anyMissing = false;
        for (int i = 0; i < px.Length; i++)
        {
            // Missing entries, NaN and non-positive widths are all normalised to NaN. Only those
            // slots are filled below, and valid widths are kept.
            double v = current is not null && i < current.Length ? current[i] : double.NaN;
            // Non-positive widths count as not yet computed.
            if (double.IsNaN(v) || v <= 0)
            {
                v = double.NaN;
                anyMissing = true;
            }
            fwhms[i] = v;
        }
        if (!anyMissing)
        {
            return fwhms;
        }

        progress.Report("Estimating peak widths (wavelet) in \"" + f.DisplayName + "\"…");
        // Preparing the peak input may run denoise, baseline and strip for this file if they are
        // absent.
        double[] peakInput = await EnsurePeakInputAsync(f, progress, ct);
        double[] estimated = await peakDetectionService.EstimateFwhmsAsync(
            f.X, peakInput, px, peakDetection.ToRequest(), progress, ct);
        for (int i = 0; i < px.Length; i++)
        {
            if (double.IsNaN(fwhms[i]))
            {
                // When the estimate is shorter than PeakX, the width stays NaN.
                fwhms[i] = i < estimated.Length ? estimated[i] : double.NaN;
            }
        }

        // Backfill the cache so subsequent FWHM reads on this file are cheap.
        f.PeakFwhm = fwhms;
        return fwhms;
    }

    internal async Task ApplyBackgroundAsync(DiffractogramProcessingFileViewModel f, double[] inputY, IProgress<string> progress, CancellationToken ct)
    {
        steps?.Begin(ProcessingStepKind.Background);
        try
        {
            await ApplyBackgroundCoreAsync(f, inputY, progress, ct);
        }
        catch (Exception ex)
        {
            steps?.Abandon(ProcessingStepKind.Background, ex is OperationCanceledException);
            throw;
        }
        steps?.Complete(ProcessingStepKind.Background);
    }

    private async Task ApplyBackgroundCoreAsync(DiffractogramProcessingFileViewModel f, double[] inputY, IProgress<string> progress, CancellationToken ct)
    {
        BackgroundResult res = await backgroundService.ExtractAsync(
            f.X, inputY, f.DisplayName, background.ToRequest(instrument.Lambda1), progress, ct);

        // BackgroundY and CorrectedY are replaced together from one extraction so they always
        // describe the same baseline.
        f.BackgroundY = res.Background;
        f.CorrectedY = res.Corrected;
        f.HasBackground = true;
    }

    internal async Task ApplyKStripAsync(DiffractogramProcessingFileViewModel f, double[] inputY, IProgress<string> progress, CancellationToken ct)
    {
        steps?.Begin(ProcessingStepKind.KAlpha2);
        try
        {
            await ApplyKStripCoreAsync(f, inputY, progress, ct);
        }
        catch (Exception ex)
        {
            steps?.Abandon(ProcessingStepKind.KAlpha2, ex is OperationCanceledException);
            throw;
        }
        steps?.Complete(ProcessingStepKind.KAlpha2);
    }

    private async Task ApplyKStripCoreAsync(DiffractogramProcessingFileViewModel f, double[] inputY, IProgress<string> progress, CancellationToken ct)
    {
        KAlpha2StripResult res = await kstripService.StripAsync(
            f.X, inputY, f.DisplayName, kstrip.ToRequest(instrument.Lambda1, instrument.Lambda2, instrument.Tau), progress, ct);

        // Rebase each strip component onto the baseline of the analysed curve.
        double[] bgPre = await EnsureBackgroundAsync(f, inputY, progress, ct);
        f.KAlpha1Y = await RebaseSeriesToBackgroundAsync(f, res.KAlpha1, bgPre, progress, ct);
        f.KAlpha2Y = await RebaseSeriesToBackgroundAsync(f, res.KAlpha2, bgPre, progress, ct);
        f.HasKStripped = true;
    }

    /// <summary>
    /// Reapplies the analysed curve baseline around a strip component: subtract the local
    /// background extracted from <paramref name="series"/>, add <paramref name="bgPre"/> back.
    /// Intensities are not clipped.
    /// </summary>
    internal async Task<double[]> RebaseSeriesToBackgroundAsync(
        DiffractogramProcessingFileViewModel f,
        double[] series,
        double[] bgPre,
        IProgress<string> progress,
        CancellationToken ct)
    {
        // Empty components or an empty baseline leave the series unchanged, with no extraction
        // call.
        if (series.Length == 0 || bgPre is null || bgPre.Length == 0)
        {
            return series;
        }

        // Strip components always use the arPLS method, whatever the tool's own background
        // method is. ArplsLambda is 10 raised to the exponent, so exponent 5 gives 100000.
        var bgReq = new BackgroundRequest
        {
            Method = BackgroundMethod.Arpls,
            Wavelength = instrument.Lambda1,
            ArplsLambda = Math.Pow(10.0, background.ArplsLambdaExponent),
        };
        BackgroundResult decomp = await backgroundService.ExtractAsync(
            f.X, series, f.DisplayName, bgReq, progress, ct);
        double[] stripBg = decomp.Background;
        var aligned = new double[series.Length];
        for (int i = 0; i < series.Length; i++)
        {
            double bp = i < stripBg.Length ? stripBg[i] : 0.0;
            double bi = i < bgPre.Length ? bgPre[i] : 0.0;
            // The component's own background is swapped for the analysed curve's baseline. For
            // example, 12 − 2 + 5 gives 15, and missing samples on either side count as 0.
            aligned[i] = series[i] - bp + bi;
        }

        return aligned;
    }

    /// <summary>Applies the resolved <paramref name="method"/> to produce denoised Y.</summary>
    internal async Task<double[]> DenoiseFileAsync(
        DiffractogramProcessingFileViewModel f,
        DenoiseMethod method,
        IProgress<string> progress,
        CancellationToken ct)
    {
        switch (method)
        {
            case DenoiseMethod.Wavelet:
            {
                var r = await denoiseService.DenoiseAsync(
                    f.X, f.Y, f.DisplayName, denoise.ToRequest(), progress, ct);
                return r.Y;
            }
            case DenoiseMethod.PenalizedLikelihood:
            {
                var r = await denoiseService.DenoisePenalizedLikelihoodAsync(
                    f.X, f.Y, f.DisplayName, denoise.PenalizedLambdaOrNull,
                    denoise.PenalizedOrder, progress, ct);
                return r.Y;
            }
            case DenoiseMethod.SavitzkyGolay:
            {
                var r = await denoiseService.DenoiseSavitzkyGolayAsync(
                    f.X, f.Y, f.DisplayName, denoise.SavitzkyGolayWindow,
                    denoise.SavitzkyGolayPolynomialOrder, progress, ct);
                return r.Y;
            }
            case DenoiseMethod.Gr2rSelfTrained:
            {
                // The custom GR2R model must have been trained in this session first. Otherwise
                // the run stops with a message telling the user what to do.
                if (!trainedDenoiseService.HasSessionModel)
                {
                    throw new InvalidOperationException(
                        "Train a GR2R model on your data first (GR2R · train on my data).");
                }
                return await trainedDenoiseService.DenoiseAsync(
                    f.Y, true, denoise.Gr2rMonteCarloSamples, progress, ct);
            }
            // Any unlisted method falls through to the embedded trained model.
            case DenoiseMethod.Gr2rTrained:
            default:
            {
                if (!trainedDenoiseService.IsAvailable)
                {
                    throw new InvalidOperationException(
                        "No embedded GR2R model is available; choose another denoise model or train one on your data.");
                }
                return await trainedDenoiseService.DenoiseAsync(
                    f.Y, false, denoise.Gr2rMonteCarloSamples, progress, ct);
            }
        }
    }
}
