/*
 * Runs the search-match workflow for the selected diffractogram. It seeds a peak list from the
 * file, builds a noise-filtered search request, runs the search and publishes the candidates,
 * renders a preview of one candidate, and recomputes rounds by refining the chosen phases and
 * subtracting their peaks so the residual can be searched again. InitialPeaks and InitialPeaksFile
 * cache the seed, and ModelX, ModelY, RefinedProfileLine, RefinedBackgroundLine and EtaCoef hold
 * the fitted state; CopyPeaksAsync and ResetRuntime clear that state together. Changes the view
 * shows are made inside uiThread.RunOnUIThreadAsync, and SearchAsync publishes the noise text that
 * BuildRequest last computed, so BuildRequest has to run first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Brivirel.Business.Crystals;
using Brivirel.Business.DiffractogramProcessing;
using Brivirel.Models.DiffractogramProcessing;
using Brivirel.Models.Basic;

namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>
/// Holds no UI of its own: it reads the tool view models and the host, and writes results back into
/// them and into the selected file view model.
/// </summary>
public sealed class SearchMatchCoordinator
{
    private readonly global::Pelrenia.SearchMatch.IProfileFitService profileFitService;
    private readonly ISearchMatchService searchMatchService;
    private readonly PhaseStructureResolver phaseStructures;
    private readonly PhaseScaleEstimator phaseScale;
    private readonly SearchMatchDatabasePaths dbPaths;
    private readonly IMyCrystalsDBBusiness myCrystals;
    private readonly SearchMatchSeeds seeds;
    private readonly SearchMatchPreviewBuilder previewBuilder;
    private readonly InstrumentalToolViewModel instrument;
    private readonly SearchMatchToolViewModel searchMatch;
    private readonly ISearchMatchHost host;
    /// <summary>
    /// Token source of the latest preview; each UpdatePreviewAsync cancels the one stored here
    /// before replacing it, so only the newest render can finish.
    /// </summary>
    private CancellationTokenSource previewCts;
    private readonly BaseLibrary.IUIThreadServices uiThread;
    /// <summary>
    /// Set by BuildRequest and read by SearchAsync, which publishes it as the noise threshold text
    /// after the search.
    /// </summary>
    private string noiseStatusText;

    public string NoiseStatusText => noiseStatusText;

    public IReadOnlyList<(string Name, int EntryId, string Reason)> LastDatabaseFallback { get; private set; } = Array.Empty<(string, int, string)>();

    /// <summary>
    /// Peaks seeded from the selected experimental file.
    /// </summary>
    internal List<(double TwoTheta, double Intensity, double Fwhm)> InitialPeaks { get; set; }

    /// <summary>
    /// The file <see cref="InitialPeaks"/> was seeded from, so switching files re-seeds.
    /// </summary>
    internal DiffractogramProcessingFileViewModel InitialPeaksFile { get; set; }

    /// <summary>
    /// Model curve abscissa shown with the pattern; null when no model has been computed or after a
    /// reset. Always assigned together with ModelY.
    /// </summary>
    public double[] ModelX { get; internal set; }

    public double[] ModelY { get; internal set; }

    /// <summary>
    /// Profile line extracted from a successful refinement; when set, it overrides the seeded
    /// profile in BuildInscriptionAsync and RecomputeRoundsAsync.
    /// </summary>
    internal string RefinedProfileLine { get; set; }

    internal string RefinedBackgroundLine { get; set; }

    /// <summary>
    /// Mixing coefficients passed to ProfilePeakMath.EtaAt to get the pseudo-Voigt η at a given 2θ;
    /// cleared to null whenever the seed changes.
    /// </summary>
    internal double[] EtaCoef { get; set; }

    /// <summary>
    /// Every dependency except myCrystals must be non-null; a null myCrystals only turns off the
    /// import step in BuildInscriptionAsync.
    /// </summary>
    public SearchMatchCoordinator(
        global::Pelrenia.SearchMatch.IProfileFitService profileFitService,
        ISearchMatchService searchMatchService,
        PhaseStructureResolver phaseStructures,
        PhaseScaleEstimator phaseScale,
        SearchMatchDatabasePaths dbPaths,
        IMyCrystalsDBBusiness myCrystals,
        SearchMatchSeeds seeds,
        SearchMatchPreviewBuilder previewBuilder,
        InstrumentalToolViewModel instrument,
        SearchMatchToolViewModel searchMatch,
        BaseLibrary.IUIThreadServices uiThread,
        ISearchMatchHost host)
    {
        this.profileFitService = profileFitService ?? throw new ArgumentNullException(nameof(profileFitService));
        this.searchMatchService = searchMatchService ?? throw new ArgumentNullException(nameof(searchMatchService));
        this.phaseStructures = phaseStructures ?? throw new ArgumentNullException(nameof(phaseStructures));
        this.phaseScale = phaseScale ?? throw new ArgumentNullException(nameof(phaseScale));
        this.dbPaths = dbPaths ?? throw new ArgumentNullException(nameof(dbPaths));
        this.myCrystals = myCrystals;
        this.seeds = seeds ?? throw new ArgumentNullException(nameof(seeds));
        this.previewBuilder = previewBuilder ?? throw new ArgumentNullException(nameof(previewBuilder));
        this.instrument = instrument ?? throw new ArgumentNullException(nameof(instrument));
        this.searchMatch = searchMatch ?? throw new ArgumentNullException(nameof(searchMatch));
        this.uiThread = uiThread ?? throw new ArgumentNullException(nameof(uiThread));
        this.host = host ?? throw new ArgumentNullException(nameof(host));

        // The explanation text is refreshed whenever the chosen list changes and whenever the
        // noise factor changes, because both alter which observed peaks count as explained.
        searchMatch.Chosen.CollectionChanged += (_, _) => UpdateChosenExplanation();
        searchMatch.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(SearchMatchToolViewModel.SearchMatchNoiseFactor))
            {
                UpdateChosenExplanation();
            }
        };
    }

    /// <summary>
    /// Seeds the search's peak list from the selected file's detected peaks; the same file reuses
    /// its earlier seed. Clears the refined profile so it is rebuilt for the seeded peaks.
    /// </summary>
    public async Task CopyPeaksAsync()
    {
        // With no file that has peaks, the seed is dropped and the search list is emptied, so
        // nothing from a previous file stays visible.
        var file = host.SelectedFileWithPeaks();
        if (file is null)
        {
            InitialPeaks = null;
            InitialPeaksFile = null;
            host.SetPeaks(Array.Empty<(double TwoTheta, double Intensity, double Fwhm)>());
            return;
        }

        // The same file reuses its cached seed, so re-copying does not rebuild the peak list; a
        // different file, or no cached seed, builds a new one.
        var peaks = file == InitialPeaksFile && InitialPeaks is not null
            ? InitialPeaks
            : await seeds.BuildPeakListAsync(file).ConfigureAwait(false);
        InitialPeaks = peaks;
        InitialPeaksFile = file;
        // Everything derived from the previous seed is cleared so the next build or recompute
        // derives the profile, model and η again for these peaks.
        seeds.InvalidateProfile();
        ModelX = ModelY = null;
        RefinedProfileLine = null;
        RefinedBackgroundLine = null;
        EtaCoef = null;

        // The explanation runs after SetPeaks on the UI thread, and it already sees the new
        // InitialPeaks because they were assigned before this hop.
        await uiThread.RunOnUIThreadAsync(() =>
        {
            host.SetPeaks(peaks);
            UpdateChosenExplanation();
        }).ConfigureAwait(false);
    }

    /// <summary>Clears the runtime cache for the previous experimental pattern: the peaks seeded from it and
    /// the profile refined on it.</summary>
    public void ResetRuntime()
    {
        // Same clearing as CopyPeaksAsync, but it touches neither the host's peak list nor the
        // explanation text.
        InitialPeaks = null;
        InitialPeaksFile = null;
        ModelX = ModelY = null;
        RefinedProfileLine = null;
        RefinedBackgroundLine = null;
        EtaCoef = null;
        seeds.InvalidateProfile();
    }

    /// <summary>
    /// Cancels the pending or in-flight live preview.
    /// </summary>
    public void CancelPreview()
    {
        previewCts?.Cancel();
    }

    /// <summary>
    /// Renders the given phase's reflections over the measured pattern as a preview image.
    /// </summary>
    public async Task UpdatePreviewAsync(SearchMatchPhase phase)
    {
        // The earlier preview is cancelled before any early return, so a stale render cannot
        // finish after the phase or the mode has changed.
        previewCts?.Cancel();
        if (phase is null || !host.IsSearchMatchMode)
        {
            host.ClearPreview();
            return;
        }

        var file = host.SelectedFileWithPeaks();
        if (file is null || file.X.Length == 0)
        {
            host.ClearPreview();
            return;
        }

        // A fresh source per call; the field always points at the newest one, which is what
        // CancelPreview and the next call cancel.
        var cts = new CancellationTokenSource();
        previewCts = cts;
        var ct = cts.Token;

        var lambda = instrument.Lambda1;
        // The range and step come from the file's own 2θ samples, so sticks outside the measured
        // interval are dropped below.
        var (min, max, step) = PhaseScaleEstimator.IntervalOf(file.X);

        // The strongest search peak sets the stick scale.
        var peakScale = 0.0;
        // The sticks are scaled to the strongest search peak; for example, intensities 120 and 45
        // give a scale of 120.
        foreach (var peak in searchMatch.Peaks)
        {
            if (peak.Intensity > peakScale) peakScale = peak.Intensity;
        }

        // An empty list, or one with no positive intensity, falls back to a scale of 1 so the
        // sticks still have a height.
        if (peakScale <= 0.0) peakScale = 1.0;

        // No reflection falls in the measured range.
        var sticks = SearchMatchPreviewBuilder.ScaleReflections(phase.Lines, lambda, min, max, peakScale);
        if (sticks.Count == 0)
        {
            host.ClearPreview();
            return;
        }

        // Awaited without ConfigureAwait(false), so the continuation returns to the caller's
        // context. A null image, as after cancellation, ends the call without touching the host.
        var image = await previewBuilder.RenderAsync(
            phase, file, lambda, min, max, step, sticks, Path.GetTempPath(), ct);
        if (image is null) return;

        await host.ApplyPreviewAsync(image).ConfigureAwait(false);
    }

    /// <summary>
    /// Restores the experimental list to the peaks the user started from.
    /// </summary>
    public Task RestoreInitialPeaksAsync(DiffractogramProcessingFileViewModel file)
    {
        // Nothing is restored without a file, without samples, or when no seed exists, so the call
        // is a no-op rather than an error.
        if (file is null || file.X.Length == 0 || InitialPeaks is null) return Task.CompletedTask;
        // With every residual, background and model argument null, the rescale treats the seeded
        // intensities as areas, keeps the file's own background and clears the model curve.
        return RescaleInitialPeaksFromResidualAndSyncAsync(
            file, file.X, null, null, null, null, null, CancellationToken.None);
    }

    /// <summary>
    /// Rebuilds the experimental list from the fitted model's residual Kα₁ and syncs it to the file and the search list.
    /// </summary>
    internal async Task RescaleInitialPeaksFromResidualAndSyncAsync(
        DiffractogramProcessingFileViewModel file,
        double[] x,
        double[] residualKα1,
        double[] etaCoef,
        double[] kα1Background,
        double[] modelX,
        double[] modelY,
        CancellationToken ct)
    {
        // A missing seed is built from the given file and cached, so both the rescale and the
        // peak-height match always work from InitialPeaks.
        if (InitialPeaks is null)
        {
            var seed = await seeds.BuildPeakListAsync(file).ConfigureAwait(false);
            InitialPeaks = seed;
            InitialPeaksFile = file;
        }

        var peaks = InitialPeaks;
        ct.ThrowIfCancellationRequested();

        var n = peaks.Count;
        var px = new double[n];
        var ph = new double[n];
        var fw = new double[n];
        var detected = new List<DetectedPeak>(n);
        var smPeaks = new List<(double TwoTheta, double Intensity, double Fwhm)>(n);

        for (var j = 0; j < n; j++)
        {
            var (t, peakHeight, fwhm) = peaks[j];
            // A NaN or non-positive FWHM counts as absent; the height then equals the area
            // unchanged in either branch.
            var hasFwhm = !double.IsNaN(fwhm) && fwhm > 0d;
            // η is read at this peak's position from EtaCoef; a null EtaCoef is passed through as
            // it stands.
            var eta = ProfilePeakMath.EtaAt(etaCoef, t, 0.5);
            double residual, area;
            // With a residual curve, the height is read from the residual at the sample nearest to
            // 2θ (clamped at zero), and the area follows from that height through the pseudo-Voigt
            // shape.
            if (residualKα1 is not null)
            {
                residual = Math.Max(0d, PeakLineGeometry.NearestSampleValue(x, residualKα1, t));
                area = hasFwhm
                    ? global::Pelrenia.Math.DiffractionMethods.psVoigtAreaFromHeight(residual, fwhm, eta)
                    : residual;
            }
            else
            {
                // Without a residual, the seeded intensity is taken as the area and converted to a
                // peak height with the same η and FWHM.
                area = peakHeight;
                residual = hasFwhm ? peakHeight * global::Pelrenia.Math.DiffractionMethods.psVoigtPeakHeight(fwhm, eta) : peakHeight;
            }
            px[j] = t;
            ph[j] = residual;
            fw[j] = fwhm;
            // Dividing the FWHM by 2.3548 (2√(2 ln 2)) gives the Gaussian σ, e.g. a FWHM of 0.1°
            // gives σ ≈ 0.0425°; no FWHM gives σ 0.
            detected.Add(new DetectedPeak(t, fwhm > 0 ? fwhm / 2.3548 : 0d, residual, residual, 1, fwhm));
            // The search list receives areas, while the file's peak arrays receive heights; the
            // two lists stay index-aligned with the seed.
            smPeaks.Add((t, area, fwhm));
        }

        ct.ThrowIfCancellationRequested();

        await uiThread.RunOnUIThreadAsync(() =>
        {
            // Cancellation is checked again inside the UI hop, so a cancel that arrives while
            // waiting for the UI thread leaves the file and the model untouched.
            if (ct.IsCancellationRequested) return;
            file.Peaks = detected;
            file.PeakX = px;
            file.PeakHeights = ph;
            file.PeakFwhm = fw;
            // A supplied Kα₁ background is used as the peak input background, otherwise the file's
            // background is kept.
            file.PeakInputBackgroundY = kα1Background ?? file.BackgroundY;
            file.HasPeaks = n > 0;
            ModelX = modelX;
            ModelY = modelY;
            host.SetPeaks(smPeaks);
            host.RebuildSeries();
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Subtracts the chosen phases' reflections from the seeded peaks by peak height, writes the
    /// residual heights and areas back to the file and the search list, and simulates a model curve
    /// for the reflections still to be drawn.
    /// </summary>
    internal async Task RecomputePeakHeightMatchAsync(
        DiffractogramProcessingFileViewModel file,
        double[] x,
        List<SearchMatchPhase> chosen,
        string profileLine,
        double[] etaCoef,
        double lambda,
        double relativeThreshold,
        string workFolder,
        CancellationToken ct)
    {
        if (InitialPeaks is null)
        {
            var seed = await seeds.BuildPeakListAsync(file).ConfigureAwait(false);
            InitialPeaks = seed;
            InitialPeaksFile = file;
        }
        var peaks = InitialPeaks;

        var n = peaks.Count;
        ct.ThrowIfCancellationRequested();

        // The range comes from the first and last samples and is swapped for a descending scan; an
        // empty scan gives 0 to 0.
        var min = x.Length != 0 ? x[0] : 0d;
        var max = x.Length != 0 ? x[^1] : 0d;
        if (max < min) (min, max) = (max, min);

        var detectedPeaks = new List<PeakHeightSubtraction.DetectedPeak>(n);
        for (var i = 0; i < n; i++)
        {
            var (t, area, fwhm) = peaks[i];
            // Each seeded peak goes in with its area, FWHM and η at its own 2θ, in seed order.
            detectedPeaks.Add(new PeakHeightSubtraction.DetectedPeak(t, area, fwhm, ProfilePeakMath.EtaAt(etaCoef, t, 0.5)));
        }

        var phaseLines = new List<IReadOnlyList<PeakHeightSubtraction.PhaseLine>>(chosen.Count);
        foreach (var phase in chosen)
        {
            var lines = new List<PeakHeightSubtraction.PhaseLine>(phase.Lines.Count);
            foreach (var line in phase.Lines)
            {
                // Only the d-spacing and intensity of each phase line are used; one list per
                // chosen phase, in chosen order.
                lines.Add(new PeakHeightSubtraction.PhaseLine(line.D, line.Intensity));
            }

            phaseLines.Add(lines);
        }

        // The 2θ tolerance is the library default, not a toolbar value; the relative threshold
        // comes from the caller.
        var sub = PeakHeightSubtraction.Subtract(
            detectedPeaks, phaseLines, lambda, min, max,
            global::Pelrenia.SearchMatch.Contracts.SearchMatchOptions.Default.TwoThetaToleranceDeg, relativeThreshold);

        var px = new double[n];
        var ph = new double[n];
        var fw = new double[n];
        var detected = new List<DetectedPeak>(n);
        var smPeaks = new List<(double TwoTheta, double Intensity, double Fwhm)>(n);
        for (var i = 0; i < n; i++)
        {
            var (t, _, fwhm) = peaks[i];
            // The residual arrays are indexed like the seed, so the i-th residual belongs to the
            // i-th seeded peak.
            var height = sub.ResidualHeights[i];
            var area = sub.ResidualAreas[i];
            px[i] = t; ph[i] = height; fw[i] = fwhm;
            detected.Add(new DetectedPeak(t, fwhm > 0 ? fwhm / 2.3548 : 0d, height, height, 1, fwhm));
            smPeaks.Add((t, area, fwhm));
        }

        double[] modelX = null;
        double[] modelY = null;
        if (sub.DrawReflections.Count > 0)
        {
            try
            {
                // The step is taken from the first two samples; fewer than two samples, or a zero
                // or NaN step (caught by !(step > 0)), fall back to 0.02°.
                var step = x.Length > 1 ? Math.Abs(x[1] - x[0]) : 0.02;
                if (!(step > 0)) step = 0.02;
                var simDat = Business.DiffractogramProcessing.SearchMatchSimulationBuilder.Build(
                    lambda, min, max, step, profileLine, null,
                    0d, sub.DrawReflections);
                // The simulated dataset is interpreted by the profile fit service, and the last
                // dataset with points becomes the model curve.
                var previewResult = await profileFitService.InterpretAsync(workFolder, simDat, null, ct).ConfigureAwait(false);
                var preview = previewResult.Datasets.LastOrDefault(d => d.X.Length > 0);
                if (preview is not null)
                {
                    modelX = preview.X;
                    modelY = preview.YCalc;
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown so the caller stops; any other failure only leaves the
                // model curve empty instead of failing the whole recompute.
                throw;
            }
            catch
            {
                modelX = null;
                modelY = null;
            }
        }

        ct.ThrowIfCancellationRequested();

        await uiThread.RunOnUIThreadAsync(() =>
        {
            if (ct.IsCancellationRequested) return;
            file.Peaks = detected;
            file.PeakX = px;
            file.PeakHeights = ph;
            file.PeakFwhm = fw;
            // Unlike the rescale path, the peak input background here is always the file's own
            // background.
            file.PeakInputBackgroundY = file.BackgroundY;
            file.HasPeaks = n > 0;
            ModelX = modelX;
            ModelY = modelY;
            host.SetPeaks(smPeaks);
            host.RebuildSeries();
        }).ConfigureAwait(false);

        // A second UI hop sets the status: null when no phase was chosen, otherwise a message
        // naming how many phases were subtracted.
        await uiThread.RunOnUIThreadAsync(() =>
        {
            searchMatch.StatusText = chosen.Count == 0
                ? null
                : $"{UiText.Count(chosen.Count, "phase")} subtracted by peak height. Searching the residual…";
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Resolves the chosen phases' structures, estimates their scales against the measured pattern and
    /// builds the loading script: the experimental header, then one block per phase. Null when no chosen
    /// phase has a usable structure.
    /// </summary>
    public async Task<InscriptionBuild> BuildInscriptionAsync(
        DiffractogramProcessingFileViewModel file,
        IReadOnlyList<SearchMatchPhase> chosen,
        string expFileName,
        string workFolder,
        Func<Exception, Task> reportImportError,
        CancellationToken ct = default)
    {
        // A null file yields empty x and y, so no scale is estimated and every phase gets the
        // default height below.
        var x = file?.X ?? Array.Empty<double>();
        var y = file is not null && x.Length != 0 ? file.Y : Array.Empty<double>();
        // The floor is the lowest measured intensity clamped at zero, e.g. a minimum of −3 gives 0
        // and a minimum of 12 gives 12.
        var floor = y.Length != 0 ? Math.Max(0d, y.Min()) : 0d;
        // A monochromatic instrument has no Kα₂.
        var lambda2 = instrument.IsMonochromatic ? 0d : instrument.Lambda2;
        var tau = instrument.IsMonochromatic ? 0d : instrument.Tau;

        // A refined profile or background line takes precedence over the seeded one.
        var (profileLine0, backgroundLine0) = file != null && x.Length != 0
            ? await seeds.EnsureProfileAsync(file, workFolder, ct).ConfigureAwait(false)
            : (null, null);
        var profileLine = RefinedProfileLine ?? profileLine0;
        var backgroundLine = RefinedBackgroundLine ?? backgroundLine0;

        var textServices = new global::Pelrenia.Objects.PelreniaTextServices();
        // Called before the loop, ahead of any import into the user's crystal database.
        dbPaths.EnsureMyCrystals();
        var phaseBlocks = new List<SearchMatchPhaseScriptBuilder.PhaseBlock>(chosen.Count);
        // The residual is a copy, so subtracting each phase's contribution never alters the file's
        // own Y array.
        var residual = x.Length != 0 ? (double[])y.Clone() : Array.Empty<double>();
        var script = string.Empty;
        var skipped = 0;
        var imported = 0;
        var fallback = new List<(string Name, int EntryId, string Reason)>();
        var downloadFailed = false;
        var declared = new List<global::Pelrenia.Analysis.DeclaredPhase>(chosen.Count);
        foreach (var phase in chosen)
        {
            ct.ThrowIfCancellationRequested();
            // A phase whose structure cannot be resolved, or has no crystallographic data, is
            // counted as skipped and left out of the script.
            var structure = await phaseStructures.GetWithOriginAsync(phase, ct).ConfigureAwait(false);
            var crystal = structure?.Crystal;
            if (crystal?.DBCrystallographic is null)
            {
                skipped++;
                continue;
            }

            // Every structure is passed through SetUisoAll with 0.01 before it is written to the
            // script.
            PhaseStructureResolver.SetUisoAll(crystal.DBCrystallographic, 0.01);

            // Imports the structure into the user's crystal database unless it came from there.
            if (myCrystals is not null && phase.Source != SearchMatchSource.MyCrystals)
            {
                // An import failure is reported but does not stop the build. The phase is still
                // added to the script. The crystal first goes through what Library > COD > Import to
                // My Crystals runs (completed from its cell, then checked), and drops the COD number
                // it carries as its id, so My Crystals gives it a key of its own (its COD code still
                // finds an earlier import).
                try
                {
                    crystal.DBCrystalId = 0;
                    var library = new global::Brivirel.Business.Library.LibraryMyCrystalsBusiness();
                    library.SetProgressNotification(new Progress<global::Brivirel.Models.Crystals.DBCrystalProgressArgument>());
                    await library.CompleteCrystalToAddDb(crystal).ConfigureAwait(false);
                    // The first drained crystal is the one to save; none means the crystal could
                    // not be completed, which throws here and is reported by the catch below.
                    var toSave = library.DrainCrystalsToSave().FirstOrDefault()
                        ?? throw new InvalidOperationException($"\"{(global::Pelrenia.CIF.CifMethods.GetCrystalName(crystal))}\" does not have adequate information for My Crystals.");
                    // Only entries that AddIfNotExistsToDB reports as added raise the imported
                    // count, so re-importing a known crystal adds nothing.
                    imported += (await myCrystals.AddIfNotExistsToDB(toSave.Item1, toSave.Item2, toSave.Item3).ConfigureAwait(false)).Added;
                }
                catch (Exception ex)
                {
                    await reportImportError(ex).ConfigureAwait(false);
                }
            }

            // A structure that writes to empty text is skipped and counted, just like one with no
            // crystallographic data.
            var saved = global::Pelrenia.CIF.CifMethods.WriteCellSin(crystal, true);
            if (string.IsNullOrWhiteSpace(saved))
            {
                skipped++;
                continue;
            }

            // Identifiers already used by earlier phases in the script are renamed.
            saved = textServices.VerifyUniqueIdentifiersAndUpdate(script, saved, null);
            // The script grows phase by phase with CRLF separators, so each new block's
            // identifiers are checked against all earlier blocks.
            script = script + "\r\n" + saved;
            // The display name falls back from the name to the formula, and then to "#" followed
            // by the entry id.
            var phaseName = phase.Name ?? phase.Formula ?? $"#{phase.EntryId}";
            // Without measured data every phase keeps this small fixed height as its scale.
            double height = 0.001;
            if (x.Length != 0)
            {
                // The scale is estimated against what earlier phases left in the residual, so the
                // order of the chosen phases affects every scale after the first.
                var (scale, highContribution) = await phaseScale.EstimateAsync(
                    saved, profileLine, x, residual, instrument.Lambda1, workFolder, ct,
                    lambda2: lambda2, tau: tau).ConfigureAwait(false);
                height = scale;
                // The phase's estimated contribution is taken out of the running residual.
                PhaseScaleEstimator.SubtractFromResidual(residual, height, highContribution);
            }
            phaseBlocks.Add(new SearchMatchPhaseScriptBuilder.PhaseBlock(phaseName, height, saved)
            {
                Notice = structure.FallbackReason is null
                    ? null
                    : global::Pelrenia.SearchMatch.CodFallbackNotice.InscriptionComment(phaseName, phase.EntryId, structure.FallbackReason),
            });
            // Phases whose structure came from a fallback are listed, and the build is flagged as
            // network-related when the CIF outcome is a network failure.
            if (structure.FallbackReason is not null)
            {
                fallback.Add((phaseName, phase.EntryId, structure.FallbackReason));
                if (structure.CifOutcome is { } outcome && global::Pelrenia.SearchMatch.CodCifDownloadMessage.IsNetwork(outcome)) downloadFailed = true;
            }

            declared.Add(SearchMatchDeclaredPhases.From(phase, phaseName, crystal));
        }

        // Null when every chosen phase was skipped, which callers treat as nothing to refine.
        if (phaseBlocks.Count == 0) return null;

        // The header is built from a snapshot of the instrument together with the effective
        // profile and background lines and the intensity floor.
        var experimentalLines = InstrumentExperimentalLines.Build(
            InstrumentSnapshot.From(instrument), profileLine, backgroundLine, floor);

        // PhaseCount is the number of blocks actually written, which can be lower than the chosen
        // count by the skipped number.
        return new InscriptionBuild(SearchMatchPhaseScriptBuilder.BuildFromLines(expFileName, experimentalLines, phaseBlocks), phaseBlocks.Count, imported, skipped)
        {
            ExperimentalFileName = expFileName,
            ExperimentalLines = experimentalLines,
            PhaseBlocks = phaseBlocks,
            DatabaseFallback = fallback,
            DatabaseFallbackFromNetwork = downloadFailed,
            Declared = declared,
        };
    }

    /// <summary>
    /// Gives the chosen phases restored without their lines (the saved results keep none) the lines a
    /// search gives them, so they explain peaks again. The peaks they explain are seeded first when the
    /// restore has not seeded them yet, as the rounds seed them.
    /// </summary>
    public async Task RebuildRestoredLinesAsync()
    {
        var file = host.SelectedFileWithPeaks();
        // The seed is built only when none exists; an existing seed is kept even if it was made
        // for another file.
        if (InitialPeaks is null && file is not null)
        {
            InitialPeaks = await seeds.BuildPeakListAsync(file).ConfigureAwait(false);
            InitialPeaksFile = file;
        }

        // The list is copied first because the loop replaces elements of Chosen.
        foreach (var phase in searchMatch.Chosen.Where(p => p.Lines.Count == 0).ToList())
        {
            var lines = await phaseStructures.GetLinesAsync(phase, CancellationToken.None).ConfigureAwait(false);
            await uiThread.RunOnUIThreadAsync(() =>
            {
                // The position is looked up again after the await; a phase removed in the meantime
                // gives −1 and is left alone.
                var i = searchMatch.Chosen.IndexOf(phase);
                // A new instance replaces the old one, carrying the fetched lines and the other
                // fields unchanged.
                if (i >= 0) searchMatch.Chosen[i] = new SearchMatchPhase { Source = phase.Source, EntryId = phase.EntryId,
                    Name = phase.Name, Formula = phase.Formula, SpaceGroup = phase.SpaceGroup, Lines = lines, Score = phase.Score };
            }).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Recomputes the rounds of the chosen phases against the measured file: the missing stages
    /// (Chebyshev background, Kα₂ elimination) are run first when <paramref name="createMissingStages"/>,
    /// else the recompute stops. Peak-height match subtracts the phases' peaks; the Rietveld and profile
    /// modes refine the chosen phases over the whole pattern, keep the refined profile, background and
    /// model curve, and then subtract the phases' peaks with the refined profile. True when the rounds
    /// were recomputed (the residual is then searched again).
    /// </summary>
    public async Task<bool> RecomputeRoundsAsync(
        DiffractogramProcessingFileViewModel measured,
        List<SearchMatchPhase> chosen,
        string workFolder,
        Func<string, DiffractogramProcessingFileViewModel, CancellationToken, Task<string>> ensureBackgroundChebyshev,
        Func<DiffractogramProcessingFileViewModel, IProgress<string>, CancellationToken, Task<double[]>> ensureKAlpha1,
        CancellationToken ct,
        bool createMissingStages)
    {
        // With no fit mode selected, the Rietveld threshold-peaks mode is used.
        var mode = searchMatch.SelectedFitMode?.Mode ?? SearchMatchFitMode.RietveldThresholdPeaks;
        var missing = MissingStageForRecompute(measured, chosen.Count, mode,
            !string.IsNullOrWhiteSpace(host.ChebyshevFunction), instrument.IsMonochromatic);
        if (missing is not null)
        {
            if (!createMissingStages)
            {
                // Without permission to create the missing stage, the status names it and the
                // recompute reports false without changing anything.
                await uiThread.RunOnUIThreadAsync(() => searchMatch.StatusText = missing + " is needed before the chosen phases are refined.").ConfigureAwait(false);
                return false;
            }
            // Progress messages from the Kα₁ stage are discarded here.
            var progress = new Progress<string>(_ => { });
            // A background is created only when there is neither a Chebyshev function nor a
            // background array, and Kα₁ only for a non-monochromatic instrument without one.
            if (string.IsNullOrWhiteSpace(host.ChebyshevFunction) && (measured.BackgroundY?.Length ?? 0) == 0)
                await ensureBackgroundChebyshev(workFolder, measured, ct).ConfigureAwait(false);
            if (!instrument.IsMonochromatic && measured.KAlpha1Y is null)
                await ensureKAlpha1(measured, progress, ct).ConfigureAwait(false);
        }
        ct.ThrowIfCancellationRequested();

        // The seeded profile is used later when refinement yields no refined profile line.
        var (seedProfile, _) = await seeds.EnsureProfileAsync(measured, workFolder, ct).ConfigureAwait(false);
        double[] refinedX = null, refinedY = null;
        // Refinement runs only when phases are chosen and the mode is not the peak-height match;
        // otherwise only the subtraction below runs.
        if (chosen.Count > 0 && mode != SearchMatchFitMode.PeakHeightMatch)
        {
            var expFileName = "searchmatch.xy";
            // Import errors are swallowed here by a handler that does nothing, so a failed import
            // never stops the recompute.
            var build = await BuildInscriptionAsync(measured, chosen, expFileName, workFolder, _ => Task.CompletedTask, ct).ConfigureAwait(false);
            if (build is not null)
            {
                // The measured data is written under the name the script's header loads, in the
                // same work folder the refinement uses.
                await WriteXyFileAsync(Path.Combine(workFolder, expFileName), measured.X, measured.Y, ct).ConfigureAwait(false);
                // At most 20 refinement steps are run; lattice parameters are kept standard unless
                // the toolbar asks to refine them.
                var fit = await profileFitService.RefineAsync(workFolder, build.Script,
                    refineInstrumentParameters: searchMatch.RefineProfile, processPreferredOrientation: false,
                    allowEditInscription: true, maxSteps: 20, isLatticeStandard: !searchMatch.RefineLatticeParameters,
                    profileInExperimental: true, refineU: searchMatch.RefineUiso,
                    profileFitOnlyScale: mode == SearchMatchFitMode.ProfileFitOnlyScale, cancellationToken: ct).ConfigureAwait(false);
                if (!fit.HasErrors)
                {
                    // A null extraction keeps the previous refined line, so one refinement without
                    // a profile line does not erase an earlier result.
                    RefinedProfileLine = global::Pelrenia.SearchMatch.SearchMatchSimulationBuilder.ExtractProfileLine(fit.Script) ?? RefinedProfileLine;
                    RefinedBackgroundLine = global::Pelrenia.SearchMatch.SearchMatchSimulationBuilder.ExtractBackgroundLine(fit.Script) ?? RefinedBackgroundLine;
                    var data = fit.Datasets.LastOrDefault(d => d.X.Length > 0);
                    refinedX = data?.X;
                    refinedY = data?.YCalc;
                }
            }
        }

        // The subtraction uses the refined profile when one exists, else the seeded profile, and
        // the current EtaCoef as it stands.
        await RecomputePeakHeightMatchAsync(measured, measured.X, chosen, RefinedProfileLine ?? seedProfile, EtaCoef, instrument.Lambda1,
            searchMatch.StructureFactorThreshold, workFolder, ct).ConfigureAwait(false);
        // The refined curve replaces, in a later UI hop, the model the subtraction just set, so
        // after a successful refinement the refined curve is what is shown.
        if (refinedX is not null)
        {
            await uiThread.RunOnUIThreadAsync(() =>
            {
                ModelX = refinedX;
                ModelY = refinedY;
                host.RebuildSeries();
            }).ConfigureAwait(false);
        }
        // True even when the build was null or the refinement reported errors; the subtraction
        // still ran.
        return true;
    }

    /// <summary>
    /// The stage that has to run before a recompute, or null when none is missing.
    /// </summary>
    internal static string MissingStageForRecompute(
        DiffractogramProcessingFileViewModel file,
        int chosenCount,
        SearchMatchFitMode mode,
        bool hasChebyshev,
        bool isMonochromatic)
    {
        // For example, with two chosen phases in a Rietveld mode, no Chebyshev function and no
        // background array, the result is "Background"; with a background present, a Kα₁-capable
        // instrument and no Kα₁ data, it is "Kα2 elimination".
        if (chosenCount == 0 || mode == SearchMatchFitMode.PeakHeightMatch) return null;
        if (!hasChebyshev && (file.BackgroundY?.Length ?? 0) == 0) return "Background";
        if (!isMonochromatic && file.KAlpha1Y is null) return "Kα2 elimination";

        return null;
    }

    /// <summary>
    /// Builds the search request: the selected peaks kept by the noise threshold, the instrument
    /// wavelength, the measured range, the toolbar's filter and catalogues, and the required peaks.
    /// Null when no file is selected or no peak is kept.
    /// </summary>
    public SearchMatchRequest BuildRequest()
    {
        // Reset first, so an early return for a missing file leaves no stale noise text for
        // SearchAsync to publish.
        noiseStatusText = null;
        var file = host.SelectedFileWithPeaks();
        if (file is null) return null;

        var peaks = new List<(double Intensity, double Fwhm)>(searchMatch.Peaks.Count);
        foreach (var peak in searchMatch.Peaks) peaks.Add((peak.Intensity, peak.Fwhm));

        // No factor means no noise filter at all — don't compute (or inform about) a sigma nobody uses.
        var noiseFactor = searchMatch.SearchMatchNoiseFactor;
        // σ is NaN when the noise factor is zero or negative, or when there are no peaks.
        var sigma = noiseFactor > 0 && peaks.Count > 0 ? seeds.NoiseSigma(file) : double.NaN;

        // The kept indices refer to searchMatch.Peaks directly, because the peaks list was filled
        // from it in the same order.
        var kept = SearchMatchNoiseThreshold.KeptIndices(peaks, sigma, noiseFactor);
        noiseStatusText = SearchMatchNoiseThreshold.StatusText(peaks.Count, kept.Length, sigma, noiseFactor);

        var experimental = new List<(double X, double Y)>(kept.Length);
        foreach (var i in kept)
        {
            experimental.Add((searchMatch.Peaks[i].Position, searchMatch.Peaks[i].Intensity));
        }

        // Null when the threshold keeps no peak, so no search is started.
        if (experimental.Count == 0) return null;

        var x = file.X;
        var min = x.Length != 0 ? x[0] : 0d;
        // An empty scan falls back to the whole 0–180° range.
        var max = x.Length != 0 ? x[^1] : 180d;
        if (max < min) (min, max) = (max, min);

        return new SearchMatchRequest
        {
            ExperimentalPeaks = experimental,
            Lambda = instrument.Lambda1,
            TwoThetaMin = min,
            TwoThetaMax = max,
            BaseFilter = searchMatch.Searcher.BuildQuery(),
            SearchCod = searchMatch.SearchCod,
            SearchMyCrystals = searchMatch.SearchMyCrystals,
            Progress = new SearchMatchScanStatus(uiThread, text => searchMatch.StatusText = text),
            RequiredPeakTwoThetas = searchMatch.RequiredPeakTwoThetas,
            Options = SearchOptions(),
            Diagnostics = new Models.DiffractogramProcessing.SearchMatchDiagnostics(),
        };
    }

    /// <summary>
    /// Only the top-N setting is taken from the toolbar; the rest are library defaults. The request
    /// and the explanation share it so both judge peaks the same way.
    /// </summary>
    private global::Pelrenia.SearchMatch.Contracts.SearchMatchOptions SearchOptions()
    {
        return new global::Pelrenia.SearchMatch.Contracts.SearchMatchOptions
        {
            RequiredPeakTopN = searchMatch.RequiredPeakTopN,
        };
    }

    internal void UpdateChosenExplanation()
    {
        searchMatch.ChosenExplanationText = BuildChosenExplanation();
    }

    internal string BuildChosenExplanation()
    {
        // Each early return gives a fixed message instead of a count.
        if (searchMatch.Chosen.Count == 0)
        {
            return "Choose phases from the candidates to see which observed peaks they explain.";
        }

        var file = host.SelectedFileWithPeaks();
        if (file is null)
        {
            return "No observed peaks above the noise threshold. Lower the threshold to count them.";
        }

        var observedList = new List<(double TwoTheta, double Intensity, double Fwhm)>();
        // The cached seed is used only when it belongs to the selected file; otherwise the peaks
        // on the search list are explained.
        if (file == InitialPeaksFile && InitialPeaks is not null)
        {
            foreach (var (t, i, f) in InitialPeaks)
            {
                observedList.Add((t, i, f));
            }
        }
        else
        {
            foreach (var peak in searchMatch.Peaks)
            {
                observedList.Add((peak.Position, peak.Intensity, peak.Fwhm));
            }
        }

        var peakData = new List<(double Intensity, double Fwhm)>(observedList.Count);
        foreach (var (_, intensity, fwhm) in observedList)
        {
            peakData.Add((intensity, fwhm));
        }

        var noiseFactor = searchMatch.SearchMatchNoiseFactor;
        // The same noise rule as BuildRequest, so the explanation counts the same peaks the search
        // would use.
        var sigma = noiseFactor > 0 && peakData.Count > 0 ? seeds.NoiseSigma(file) : double.NaN;

        var kept = SearchMatchNoiseThreshold.KeptIndices(peakData, sigma, noiseFactor);
        var observed = new List<(double TwoTheta, double Intensity)>(kept.Length);
        foreach (var i in kept)
        {
            observed.Add((observedList[i].TwoTheta, observedList[i].Intensity));
        }

        var x = file.X;
        var min = x.Length != 0 ? x[0] : 0d;
        // The same range rule as BuildRequest, with 0–180° for an empty scan.
        var max = x.Length != 0 ? x[^1] : 180d;
        if (max < min) (min, max) = (max, min);

        var lines = new List<IReadOnlyList<global::Pelrenia.SearchMatch.Contracts.SearchMatchLine>>(searchMatch.Chosen.Count);
        foreach (var phase in searchMatch.Chosen) lines.Add(phase.Lines);

        return ChosenExplanationLine.Build(
            observed, lines, instrument.Lambda1, min, max,
            SearchOptions());
    }

    /// <summary>
    /// The left-out sentence is appended after a space only when at least one candidate was left
    /// out.
    /// </summary>
    internal static string SearchStatusText(int resultCount, int requiredCount, int topN, long leftOutWithoutPeaks)
    {
        var explanation = SearchStatusText(resultCount, requiredCount, topN);
        var leftOut = LeftOutStatusText(leftOutWithoutPeaks);
        return leftOut is null ? explanation : explanation + " " + leftOut;
    }

    internal static string LeftOutStatusText(long leftOutWithoutPeaks)
    {
        if (leftOutWithoutPeaks <= 0)
        {
            return null;
        }

        // Grouped with the invariant culture, e.g. 12345 becomes "12,345", whatever the user's
        // locale.
        var count = leftOutWithoutPeaks.ToString("N0", CultureInfo.InvariantCulture);
        return leftOutWithoutPeaks == 1
            ? "1 candidate with no peaks in the measured range was left out."
            : $"{count} candidates with no peaks in the measured range were left out.";
    }

    /// <summary>
    /// The status line after a search: how many candidates explain the selected peaks, and when none
    /// does, the advice to unselect a peak.
    /// </summary>
    internal static string SearchStatusText(int resultCount, int requiredCount, int topN)
    {
        // Without required peaks the status is just the candidate count, or a fixed message when
        // it is zero.
        if (requiredCount == 0)
        {
            return resultCount == 0
                ? "No candidate phases found."
                : UiText.Count(resultCount, "candidate") + ".";
        }

        // For example, one required peak, no results and a top-N of 5 gives "No candidate explains
        // the selected peak among their 5 strongest lines. Unselect a peak."
        return resultCount <= 0
            ? $"No candidate explains {(requiredCount == 1 ? "the selected peak" : $"all {requiredCount} selected peaks")} among their {topN} strongest lines. Unselect a peak."
             : $"{UiText.Count(resultCount, "candidate")} {UiText.Noun(resultCount, "explains", "explain")} the {UiText.Count(requiredCount, "selected peak")} among their {topN} strongest lines.";
    }

    /// <summary>
    /// The confirmation question for a large COD scan, or null when COD is not searched or the filter
    /// keeps the count at or below the threshold.
    /// </summary>
    public async Task<string> LargeSearchQuestionAsync(SearchMatchRequest request, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(request);
        if (!request.SearchCod) return null;

        var count = await dbPaths.CountCodAsync(request.BaseFilter, ct).ConfigureAwait(false);
        // Counts up to and including 50,000 need no confirmation.
        if (count <= 50000) return null;

        // The unfiltered count, keeping only the retraction setting.
        var all = new Brivirel.Models.COD.CodQuery { ExcludeRetracted = request.BaseFilter.ExcludeRetracted };
        var baseline = await dbPaths.CountCodAsync(all, ct).ConfigureAwait(false);
        // The filter wording is used only when the filtered count is below the unfiltered one,
        // e.g. 60,000 against 500,000.
        return LargeSearchQuestion(count, count < baseline);
    }

    /// <summary>
    /// The confirmation text: the candidate count and whether the filter produced it.
    /// </summary>
    internal static string LargeSearchQuestion(long count, bool hasFilter)
    {
        var formatted = count.ToString("N0", CultureInfo.InvariantCulture);
        var scope = hasFilter
            ? $"The filter you specified lets {formatted} COD entries through, and the search scores every one of them."
            : $"No filter is specified, so the search will score all {formatted} COD entries.";
        return scope
            + " A search this large may take a while. Narrowing the filter (for example, to the elements in the sample) makes it faster."
            + "\r\n\r\n"
            + "Continue the search?";
    }

    /// <summary>
    /// Runs the search and publishes the candidates, the status line and the noise threshold text.
    /// </summary>
    public async Task SearchAsync(SearchMatchRequest request, CancellationToken ct)
    {
        dbPaths.EnsureCod();
        // Captured before the search so the text published afterwards is the one BuildRequest
        // computed for this request.
        var noise = noiseStatusText;
        // Only progress of this type can be closed; any other reporter leaves scanStatus null and
        // the Close calls are skipped.
        var scanStatus = request.Progress as SearchMatchScanStatus;

        // The registration closes the scan status as soon as cancellation is requested, the
        // finally block closes it on completion or failure, and the using ends the registration.
        using var closeOnCancel = ct.Register(() => scanStatus?.Close());
        IReadOnlyList<SearchMatchPhase> results;
        try
        {
            // Run on the thread pool so the service's synchronous work stays off the caller's
            // thread; a failure propagates here and nothing is published.
            results = await Task.Run(() => searchMatchService.SearchAsync(request, ct), ct).ConfigureAwait(false);
        }
        finally
        {
            scanStatus?.Close();
        }

        await uiThread.RunOnUIThreadAsync(() =>
        {
            searchMatch.SetCandidates(results);

            searchMatch.StatusText = SearchStatusText(
                results.Count,
                request.RequiredPeakTwoThetas.Count,
                request.Options.RequiredPeakTopN,
                request.Diagnostics?.LeftOutWithoutPeaks ?? 0);
            searchMatch.NoiseThresholdText = noise;
        }).ConfigureAwait(false);
    }

    internal static async Task WriteXyFileAsync(string path, double[] x, double[] y, CancellationToken ct)
    {
        // Invariant writer: a comma-decimal culture must not corrupt the .dat grammar Pelrenia parses.
        var text = new StringBuilder(x.Length * 16);
        // Only as many pairs as the shorter array holds are written; extra values are dropped.
        for (var i = 0; i < Math.Min(x.Length, y.Length); i++)
        {
            // G9 keeps enough digits for round-tripping in common cases, written as
            // space-separated pairs with LF line endings.
            text.Append(x[i].ToString("G9", System.Globalization.CultureInfo.InvariantCulture))
                .Append(' ')
                .Append(y[i].ToString("G9", System.Globalization.CultureInfo.InvariantCulture))
                .Append('\n');
        }

        await System.IO.File.WriteAllTextAsync(path, text.ToString(), ct).ConfigureAwait(false);
    }

    /// <summary>The built loading script and what went into it.</summary>
    public sealed record InscriptionBuild(
        string Script,
        int PhaseCount,
        int Imported,
        int Skipped)
    {
        /// <summary>
        /// Chosen phases whose structure came from a fallback, as (name, entry id, reason).
        /// </summary>
        public IReadOnlyList<(string Name, int EntryId, string Reason)> DatabaseFallback { get; init; } = Array.Empty<(string, int, string)>();

        /// <summary>
        /// True when at least one fallback came from a failed download.
        /// </summary>
        public bool DatabaseFallbackFromNetwork { get; init; }

        /// <summary>
        /// The declared phases established by this build's chosen phases.
        /// </summary>
        public IReadOnlyList<global::Pelrenia.Analysis.DeclaredPhase> Declared { get; init; } = Array.Empty<global::Pelrenia.Analysis.DeclaredPhase>();

        /// <summary>
        /// The experimental .dat file name.
        /// </summary>
        public string ExperimentalFileName { get; init; } = string.Empty;

        /// <summary>
        /// The experimental header lines the script loads.
        /// </summary>
        public IReadOnlyList<string> ExperimentalLines { get; init; } = Array.Empty<string>();

        /// <summary>The blocks the script was built from.</summary>
        public IReadOnlyList<SearchMatchPhaseScriptBuilder.PhaseBlock> PhaseBlocks { get; init; } = Array.Empty<SearchMatchPhaseScriptBuilder.PhaseBlock>();

        /// <summary>
        /// Splits the build into one script fragment per phase, for insertion into the model of the
        /// experimental file.
        /// </summary>
        public ModelInsertionRequest ToModelInsertionRequest()
        {
            var fragments = new List<PhaseFragment>(PhaseBlocks.Count);
            foreach (var block in PhaseBlocks)
            {
                // Each block is built alone with no experimental lines, so its script holds one
                // header line followed by the phase block.
                var script = SearchMatchPhaseScriptBuilder.BuildFromLines(
                    ExperimentalFileName,
                    Array.Empty<string>(),
                    new[] { block });
                // The text up to and including the first LF is dropped; without any LF, IndexOf
                // gives −1 and the whole script is kept.
                var start = script.IndexOf('\n') + 1;
                var text = script[start..];
                fragments.Add(new PhaseFragment(block.Name, text));
            }

            // The experimental lines are joined with LF.
            return ModelInsertionRequest.ForPhasesOfFile(
                ExperimentalFileName,
                fragments,
                string.Join("\n", ExperimentalLines));
        }
    }
}
