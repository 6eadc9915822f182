/*
 * Keeps a diffractogram workbench's tool settings and per-file processing results in step with a
 * folder-based state store, and restores, resets or partly clears them. Property changes on the
 * tool view models, and explicit Mark calls, feed two throttled subjects. Once changes stop for
 * 700 ms, a snapshot is captured on the UI thread and written on the thread pool. The suppressSave
 * flag is raised while restore, reset and clear-previous-work code writes to those same
 * properties, so their own changes queue no save. Settings and results are saved and loaded
 * separately, and a null or blank WorkFolder turns all saving off.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using BaseLibrary;
using ReactiveUI.Binding;
using Brivirel.Business.DiffractogramProcessing;
using Brivirel.Models.DiffractogramProcessing;
using global::Pelrenia.SearchMatch.Contracts;

namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>
/// Shared by the processing view models. It owns the two subjects and every subscription it
/// creates, and releases them in Dispose. It does not own the injected view models or the files
/// collection.
/// </summary>
public sealed class ProcessingPersistenceService : IDisposable
{
    /// <summary>
    /// Loads, saves and clears the settings and results for a given work folder. Its methods are
    /// called synchronously in Flush and TryRestore, and through Task.Run elsewhere.
    /// </summary>
    private readonly IDiffractogramProcessingStateStore stateStore;
    private readonly InstrumentalToolViewModel instrument;
    private readonly DenoiseToolViewModel denoise;
    private readonly BackgroundToolViewModel background;
    private readonly KStripToolViewModel kstrip;
    private readonly PeakDetectionToolViewModel peakDetection;
    private readonly ProfileFitToolViewModel profileFit;
    private readonly SearchMatchToolViewModel searchMatch;
    private readonly ChartSeriesViewModel curves;
    private readonly ChartAxesViewModel axes;
    private readonly SearchMatchModeViewModel searchMatchMode;
    /// <summary>
    /// The live list of loaded files. Captures read it, and restores match against it by path. It
    /// is never replaced, only read or mutated item by item.
    /// </summary>
    private readonly ObservableCollection<DiffractogramProcessingFileViewModel> files;
    private readonly PeakMarkersController peaks;
    private readonly CustomBackgroundPointsController customBg;
    private readonly IUIThreadServices uiThread;
    private readonly IProcessingPersistenceHost host;
    /// <summary>
    /// Runs the 700 ms throttle timers. When the constructor gets none it uses
    /// TaskPoolScheduler.Default, so the timers fire off the UI thread and each persist call is
    /// marshalled back explicitly.
    /// </summary>
    private readonly IScheduler throttleScheduler;

    /// <summary>
    /// True while code here writes many properties on purpose. MarkSettingsDirty and
    /// MarkResultsDirty then drop their signals, so a restore does not save over the state it is
    /// loading.
    /// </summary>
    private bool suppressSave;
    /// <summary>
    /// One signal per settings change. The throttle collapses a burst into a single save: for
    /// example, ten slider ticks 100 ms apart produce one PersistSettings call 700 ms after the
    /// last tick.
    /// </summary>
    private readonly Subject<Unit> settingsDirty = new();
    /// <summary>
    /// Same throttling as settingsDirty, but it leads to PersistResults. Nothing here listens for
    /// results changes; callers, and ClearStageAndDownstream, signal it through MarkResultsDirty.
    /// </summary>
    private readonly Subject<Unit> resultsDirty = new();
    /// <summary>
    /// Holds both throttle subscriptions and every WhenAnyValue subscription, so Dispose can end
    /// them all at once.
    /// </summary>
    private readonly CompositeDisposable persistenceDisposables = new();

    /// <summary>
    /// The folder that all saves and loads target. While it is null or blank, Mark calls send
    /// nothing and the persist methods, Flush and the store clear in ResetToCleanStateAsync do
    /// nothing.
    /// </summary>
    public string? WorkFolder { get; set; }
    public bool IsSaveSuppressed => suppressSave;
    /// <summary>
    /// Set by ApplyResults when at least one chosen phase was restored, and reset by
    /// ClearSearchMatchRuntime. Callers can set it too.
    /// </summary>
    public bool HasRestoredChosenPhases { get; set; }

    /// <summary>
    /// Validates and stores every collaborator, then wires the two throttled save pipelines and the
    /// property watchers that feed the settings one. Only throttleScheduler may be null.
    /// </summary>
    public ProcessingPersistenceService(
        IDiffractogramProcessingStateStore stateStore,
        InstrumentalToolViewModel instrument,
        DenoiseToolViewModel denoise,
        BackgroundToolViewModel background,
        KStripToolViewModel kstrip,
        PeakDetectionToolViewModel peakDetection,
        ProfileFitToolViewModel profileFit,
        SearchMatchToolViewModel searchMatch,
        ChartSeriesViewModel curves,
        ChartAxesViewModel axes,
        SearchMatchModeViewModel searchMatchMode,
        ObservableCollection<DiffractogramProcessingFileViewModel> files,
        PeakMarkersController peaks,
        CustomBackgroundPointsController customBg,
        IUIThreadServices uiThread,
        IProcessingPersistenceHost host,
        IScheduler? throttleScheduler = null)
    {
        ArgumentNullException.ThrowIfNull(stateStore);
        ArgumentNullException.ThrowIfNull(instrument);
        ArgumentNullException.ThrowIfNull(denoise);
        ArgumentNullException.ThrowIfNull(background);
        ArgumentNullException.ThrowIfNull(kstrip);
        ArgumentNullException.ThrowIfNull(peakDetection);
        ArgumentNullException.ThrowIfNull(profileFit);
        ArgumentNullException.ThrowIfNull(searchMatch);
        ArgumentNullException.ThrowIfNull(curves);
        ArgumentNullException.ThrowIfNull(axes);
        ArgumentNullException.ThrowIfNull(searchMatchMode);
        ArgumentNullException.ThrowIfNull(files);
        ArgumentNullException.ThrowIfNull(peaks);
        ArgumentNullException.ThrowIfNull(customBg);
        ArgumentNullException.ThrowIfNull(uiThread);
        ArgumentNullException.ThrowIfNull(host);

        this.stateStore = stateStore;
        this.instrument = instrument;
        this.denoise = denoise;
        this.background = background;
        this.kstrip = kstrip;
        this.peakDetection = peakDetection;
        this.profileFit = profileFit;
        this.searchMatch = searchMatch;
        this.curves = curves;
        this.axes = axes;
        this.searchMatchMode = searchMatchMode;
        this.files = files;
        this.peaks = peaks;
        this.customBg = customBg;
        this.uiThread = uiThread;
        this.host = host;
        // This must be assigned before the throttle subscriptions below, because they read the
        // field rather than the parameter.
        this.throttleScheduler = throttleScheduler ?? TaskPoolScheduler.Default;

        // The subscriber runs on the throttle scheduler, so PersistSettings is posted to the UI
        // thread: it reads view-model properties. The task returned by RunOnUIThreadAsync is not
        // awaited.
        persistenceDisposables.Add(settingsDirty
            .Throttle(TimeSpan.FromMilliseconds(700), this.throttleScheduler)
            .Subscribe(_ => uiThread.RunOnUIThreadAsync(PersistSettings)));

        persistenceDisposables.Add(resultsDirty
            .Throttle(TimeSpan.FromMilliseconds(700), this.throttleScheduler)
            .Subscribe(_ => uiThread.RunOnUIThreadAsync(PersistResults)));

        // WhenAnyValue emits the current values as soon as it is subscribed. Skip(1) drops that
        // first emission, so building the service does not schedule a save. The same pattern
        // repeats in every watcher below.
        persistenceDisposables.Add(instrument
            .WhenAnyValue(x => x.SelectedAnode, x => x.Lambda1, x => x.Lambda2, x => x.Tau, x => x.IsMonochromatic)
            .Skip(1)
            .Subscribe(_ => MarkSettingsDirty()));
        persistenceDisposables.Add(instrument
            .WhenAnyValue(x => x.SelectedMonochromator, x => x.VariableIncidentSlit, x => x.SelectedSample,
                x => x.CapillaryRadius, x => x.FilmThickness, x => x.SelectedGeometry, x => x.IncidentAngle)
            .Skip(1)
            .Subscribe(_ => MarkSettingsDirty()));
        persistenceDisposables.Add(instrument
            .WhenAnyValue(x => x.SynchrotronRadiation)
            .Skip(1)
            .Subscribe(_ => MarkSettingsDirty()));

        persistenceDisposables.Add(denoise
            .WhenAnyValue(x => x.SelectedMethod, x => x.Family, x => x.Order, x => x.Levels,
                x => x.ThresholdMode, x => x.PerLevelNoise)
            .Skip(1)
            .Subscribe(_ => MarkSettingsDirty()));
        persistenceDisposables.Add(denoise
            .WhenAnyValue(x => x.PenalizedAutoLambda, x => x.PenalizedLambda, x => x.SavitzkyGolayWindow,
                x => x.SavitzkyGolayPolynomialOrder, x => x.Gr2rMonteCarloSamples)
            .Skip(1)
            .Subscribe(_ => MarkSettingsDirty()));

        persistenceDisposables.Add(background
            .WhenAnyValue(x => x.SelectedMethod, x => x.ArplsLambdaExponent, x => x.SnipMaxHalfWindow,
                x => x.PolynomialDegree, x => x.RCut, x => x.UseLorchWindow, x => x.SelectedCustomFunction)
            .Skip(1)
            .Subscribe(_ => MarkSettingsDirty()));
        persistenceDisposables.Add(background
            .WhenAnyValue(x => x.AutoPointCount, x => x.CustomInscription)
            .Skip(1)
            .Subscribe(_ => MarkSettingsDirty()));

        persistenceDisposables.Add(kstrip
            .WhenAnyValue(x => x.SelectedMethod, x => x.AutoPenalty, x => x.Penalty)
            .Skip(1)
            .Subscribe(_ => MarkSettingsDirty()));

        persistenceDisposables.Add(peakDetection
            .WhenAnyValue(x => x.SelectedMethod, x => x.ScaleRatio, x => x.NoiseThresholdFactor, x => x.RidgeGapFactor)
            .Skip(1)
            .Subscribe(_ => MarkSettingsDirty()));
        persistenceDisposables.Add(peakDetection
            .WhenAnyValue(x => x.Zeta1, x => x.ConvolutePoints, x => x.NoiseFactor, x => x.DetectOverlaps)
            .Skip(1)
            .Subscribe(_ => MarkSettingsDirty()));

        persistenceDisposables.Add(profileFit
            .WhenAnyValue(x => x.SelectedMode, x => x.CustomScript)
            .Skip(1)
            .Subscribe(_ => MarkSettingsDirty()));
        persistenceDisposables.Add(profileFit
            .WhenAnyValue(x => x.SelectedModel, x => x.SelectedShapeModel, x => x.SelectedAsymmetryModel,
                x => x.BackgroundOrder, x => x.Cycles, x => x.RefinePositions)
            .Skip(1)
            .Subscribe(_ => MarkSettingsDirty()));

        persistenceDisposables.Add(searchMatch
            .WhenAnyValue(x => x.SearchCod, x => x.SearchMyCrystals, x => x.SelectedFitMode, x => x.RefineProfile)
            .Skip(1)
            .Subscribe(_ => MarkSettingsDirty()));
        persistenceDisposables.Add(searchMatch
            .WhenAnyValue(x => x.RefineLatticeParameters, x => x.RefineUiso, x => x.StructureFactorThreshold,
                x => x.SearchMatchNoiseFactor)
            .Skip(1)
            .Subscribe(_ => MarkSettingsDirty()));
    }

    /// <summary>
    /// Queues a throttled settings save. It is checked at signal time, so a signal sent while
    /// suppressSave is true, or before WorkFolder is set, is lost rather than delayed.
    /// </summary>
    public void MarkSettingsDirty()
    {
        if (!suppressSave && !string.IsNullOrWhiteSpace(WorkFolder))
        {
            settingsDirty.OnNext(Unit.Default);
        }
    }

    /// <summary>
    /// Queues a throttled results save, with the same suppress and folder checks as
    /// MarkSettingsDirty.
    /// </summary>
    public void MarkResultsDirty()
    {
        if (!suppressSave && !string.IsNullOrWhiteSpace(WorkFolder))
        {
            resultsDirty.OnNext(Unit.Default);
        }
    }

    /// <summary>
    /// Runs on the UI thread after the throttle fires. The folder is re-read here because it may
    /// have changed or been cleared during the 700 ms wait.
    /// </summary>
    private void PersistSettings()
    {
        string? folder = WorkFolder;
        if (string.IsNullOrWhiteSpace(folder))
        {
            return;
        }

        // The snapshot is taken on the UI thread before the thread-pool hop, so the background
        // write never touches view-model properties. Only the store call runs off-thread, and its
        // task is discarded.
        DiffractogramProcessingSettings snapshot = CaptureSettings();
        _ = Task.Run(() => stateStore.SaveSettings(folder, snapshot));
    }

    /// <summary>
    /// Same flow as PersistSettings, applied to CaptureResults and SaveResults.
    /// </summary>
    private void PersistResults()
    {
        string? folder = WorkFolder;
        if (string.IsNullOrWhiteSpace(folder))
        {
            return;
        }

        DiffractogramProcessingResults snapshot = CaptureResults();
        _ = Task.Run(() => stateStore.SaveResults(folder, snapshot));
    }

    /// <summary>Writes the current state synchronously (for window-close).</summary>
    public void Flush()
    {
        // Unlike the throttled path, Flush ignores suppressSave and writes both parts at once, in
        // order, on the calling thread.
        string? folder = WorkFolder;
        if (string.IsNullOrWhiteSpace(folder))
        {
            return;
        }

        try
        {
            // The two saves share one try. If SaveSettings throws, SaveResults is skipped and the
            // exception is swallowed.
            stateStore.SaveSettings(folder, CaptureSettings());
            stateStore.SaveResults(folder, CaptureResults());
        }
        catch
        {
            // Persistence is best-effort; never block app close.
        }
    }

    /// <summary>
    /// Builds a settings snapshot from the current tool state. Selections are stored by label or
    /// enum value. When nothing is selected, each enum field falls back to a fixed value, for
    /// example Arpls for the background method.
    /// </summary>
    public DiffractogramProcessingSettings CaptureSettings()
    {
        // Anode, monochromator, sample and geometry are stored by Label. ApplySettings looks them
        // up again by ordinal label match.
        DiffractogramProcessingSettings s = new()
        {
            AnodeLabel = instrument.SelectedAnode?.Label,
            Lambda1 = instrument.Lambda1,
            Lambda2 = instrument.Lambda2,
            Tau = instrument.Tau,
            IsMonochromatic = instrument.IsMonochromatic,
            MonochromatorLabel = instrument.SelectedMonochromator?.Label,
            VariableIncidentSlit = instrument.VariableIncidentSlit,
            SynchrotronRadiation = instrument.SynchrotronRadiation,
            SampleLabel = instrument.SelectedSample?.Label,
            CapillaryRadius = instrument.CapillaryRadius,
            FilmThickness = instrument.FilmThickness,
            GeometryLabel = instrument.SelectedGeometry?.Label,
            IncidentAngle = instrument.IncidentAngle,

            DenoiseMethod = denoise.SelectedMethod?.Method ?? DenoiseMethod.Gr2rTrained,
            WaveletFamily = denoise.Family,
            WaveletOrder = denoise.Order,
            WaveletLevels = denoise.Levels,
            WaveletThresholdMode = denoise.ThresholdMode,
            WaveletPerLevelNoise = denoise.PerLevelNoise,
            PenalizedAutoLambda = denoise.PenalizedAutoLambda,
            PenalizedLambda = denoise.PenalizedLambda,
            SavitzkyGolayWindow = denoise.SavitzkyGolayWindow,
            SavitzkyGolayPolynomialOrder = denoise.SavitzkyGolayPolynomialOrder,
            Gr2rMonteCarloSamples = denoise.Gr2rMonteCarloSamples,

            BackgroundMethod = background.SelectedMethod?.Method ?? BackgroundMethod.Arpls,
            BackgroundArplsLambdaExponent = background.ArplsLambdaExponent,
            BackgroundSnipWindow = background.SnipMaxHalfWindow,
            BackgroundPolynomialDegree = background.PolynomialDegree,
            BackgroundRCut = background.RCut,
            BackgroundUseLorch = background.UseLorchWindow,
            BackgroundChebyshevFunction = background.ChebyshevFunction,
            BackgroundCustomFunction = background.SelectedCustomFunction?.Function ?? CustomBackgroundFunction.Chebyshev,
            BackgroundCustomPointsX = [.. customBg.Items.Select(p => p.Position)],
            BackgroundCustomPointsY = [.. customBg.Items.Select(p => p.Intensity)],
            BackgroundCustomFunctionText = background.CustomFunctionText,
            BackgroundCustomAutoPointCount = background.AutoPointCount,
            BackgroundCustomInscription = background.CustomInscription,

            KStripMethod = kstrip.SelectedMethod?.Method ?? KStripMethod.Pclm,
            KStripAutoPenalty = kstrip.AutoPenalty,
            KStripPenalty = kstrip.Penalty,

            PeakMethod = peakDetection.SelectedMethod?.Method ?? PeakDetectionMethod.Wavelet,
            ScaleRatio = peakDetection.ScaleRatio,
            NoiseThresholdFactor = peakDetection.NoiseThresholdFactor,
            RidgeGapFactor = peakDetection.RidgeGapFactor,
            Zeta1 = peakDetection.Zeta1,
            ConvolutePoints = peakDetection.ConvolutePoints,
            NoiseFactor = peakDetection.NoiseFactor,
            DetectOverlaps = peakDetection.DetectOverlaps,

            ProfileFitMode = profileFit.SelectedMode?.Mode ?? ProfileFitMode.AutoRefinement,
            ProfileCustomScript = profileFit.CustomScript,
            ProfileModel = profileFit.SelectedModel?.Model ?? ProfileFitProfileModel.PseudoVoigt,
            ProfileShapeModel = profileFit.SelectedShapeModel?.Shape ?? ProfileFitProfileShape.SharedCaglioti,
            ProfileAsymmetryModel = profileFit.SelectedAsymmetryModel?.Model ?? ProfileFitAsymmetryModel.None,
            ProfileBackgroundOrder = profileFit.BackgroundOrder,
            ProfileCycles = profileFit.Cycles,
            ProfileRefinePositions = profileFit.RefinePositions,

            SearchMatchSearchCod = searchMatch.SearchCod,
            SearchMatchSearchMyCrystals = searchMatch.SearchMyCrystals,
            SearchMatchFitMode = searchMatch.SelectedFitMode?.Mode
                ?? SearchMatchFitMode.RietveldThresholdPeaks,
            SearchMatchRefineProfile = searchMatch.RefineProfile,
            SearchMatchRefineLattice = searchMatch.RefineLatticeParameters,
            SearchMatchRefineUiso = searchMatch.RefineUiso,
            SearchMatchStructureFactorThreshold = searchMatch.StructureFactorThreshold,
            SearchMatchNoiseThresholdFactor = searchMatch.SearchMatchNoiseFactor,

            ShowExperimental = curves.ShowExperimental,
            ShowDenoised = curves.ShowDenoised,
            ShowKAlpha1 = curves.ShowKAlpha1,
            ShowKAlpha2 = curves.ShowKAlpha2,
            ShowBackground = curves.ShowBackground,
            ShowCorrected = curves.ShowCorrected,
            ShowPeaks = curves.ShowPeaks,
            ShowProfileFit = curves.ShowProfileFit,
            IsYZoomAuto = axes.IsYZoomAuto
        };

        // The host adds its own expander state to the same object before it is returned.
        host.CaptureExpanders(s);
        return s;
    }

    /// <summary>
    /// Builds a results snapshot with one entry for each file that is selected or holds any
    /// processed data, followed by the chosen search-match phases.
    /// </summary>
    public DiffractogramProcessingResults CaptureResults()
    {
        DiffractogramProcessingResults results = new();
        foreach (DiffractogramProcessingFileViewModel file in files)
        {
            // A file that is unselected and has no denoised, background, K-stripped, peak or fit
            // data is left out, so it is not saved at all.
            if (!file.IsSelected
                && !file.HasDenoised
                && !file.HasBackground
                && !file.HasKStripped
                && !file.HasPeaks
                && !file.HasProfileFit)
            {
                continue;
            }

            // While the search-match rounds hold a file's residual peaks, the detected peaks they started from are stored
            // (areas back to heights, as RestoreInitialPeaksAsync does), so restored chosen phases are counted against the
            // same peaks; a profile fit's seed comes from the fit again.
            var initial = file.HasProfileFit ? null : host.InitialPeaksOf(file);
            results.Files.Add(new DiffractogramFileResult
            {
                FilePath = file.FilePath,
                IsSelected = file.IsSelected,

                HasDenoised = file.HasDenoised,
                DenoisedY = file.DenoisedY,

                HasBackground = file.HasBackground,
                BackgroundY = file.BackgroundY,
                CorrectedY = file.CorrectedY,

                HasKStripped = file.HasKStripped,
                KAlpha1Y = file.KAlpha1Y,
                KAlpha2Y = file.KAlpha2Y,

                HasPeaks = file.HasPeaks,
                PeakX = initial is null ? file.PeakX : [.. initial.Select(p => p.TwoTheta)],
                PeakHeights = initial is null ? file.PeakHeights : [.. initial.Select(p => p.Fwhm > 0
                    ? p.Intensity * global::Pelrenia.Math.DiffractionMethods.psVoigtPeakHeight(p.Fwhm, 0.5) : p.Intensity)],
                PeakFwhm = initial is null ? file.PeakFwhm : [.. initial.Select(p => p.Fwhm)],

                HasProfileFit = file.HasProfileFit,
                FitX = file.FitX,
                FitYc = file.FitYc,
                FitBackgroundY = file.FitBackgroundY,
                FitPeakX = file.FitPeakX,
                FitPeakI = file.FitPeakI,
                FitScript = file.FitScript,
                FitRwp = file.FitRwp,
                FitChi2 = file.FitChi2,
                RawPointCount = file.X.Length,
                RawDataHash = RawDataFingerprint.Of(file.X, file.Y)
            });
        }

        // Chosen phases are copied field by field into plain result records, independent of the
        // live phase objects.
        foreach (SearchMatchPhase phase in searchMatch.Chosen)
        {
            results.ChosenPhases.Add(new SearchMatchChosenPhase
            {
                Source = phase.Source,
                EntryId = phase.EntryId,
                Name = phase.Name,
                Formula = phase.Formula,
                SpaceGroup = phase.SpaceGroup
            });
        }

        return results;
    }

    /// <summary>
    /// Writes a saved settings snapshot back into the tools. Most selections are matched by label
    /// or enum. A value that does not match either becomes null (the label-based instrument
    /// pickers) or falls back to the current or first entry.
    /// </summary>
    public void ApplySettings(DiffractogramProcessingSettings s)
    {
        // IsMonochromatic is restored before the anode, so the anode and wavelength writes below
        // come after it.
        instrument.IsMonochromatic = s.IsMonochromatic;
        RadiationAnodeItem? anode =
            instrument.Anodes.FirstOrDefault(a => string.Equals(a.Label, s.AnodeLabel, StringComparison.Ordinal));
        // A known anode is selected by label. Otherwise, for example with an unknown label or a
        // custom source, the saved Lambda1, Lambda2 and Tau are written directly.
        if (anode?.Anode is not null)
        {
            instrument.SelectedAnode = anode;
        }
        else
        {
            instrument.Lambda1 = s.Lambda1;
            instrument.Lambda2 = s.Lambda2;
            instrument.Tau = s.Tau;
        }

        // No fallback here: if the saved label is missing or not in the list,
        // SelectedMonochromator becomes null. The sample and geometry lines behave the same way.
        instrument.SelectedMonochromator =
            instrument.Monochromators.FirstOrDefault(m => string.Equals(m.Label, s.MonochromatorLabel, StringComparison.Ordinal));
        instrument.VariableIncidentSlit = s.VariableIncidentSlit;
        instrument.SynchrotronRadiation = s.SynchrotronRadiation;
        instrument.SelectedSample =
            instrument.Samples.FirstOrDefault(x => string.Equals(x.Label, s.SampleLabel, StringComparison.Ordinal));
        instrument.CapillaryRadius = s.CapillaryRadius;
        instrument.FilmThickness = s.FilmThickness;
        instrument.SelectedGeometry =
            instrument.Geometries.FirstOrDefault(g => string.Equals(g.Label, s.GeometryLabel, StringComparison.Ordinal));
        // EnsureAllowedSetup runs on the restored combination before IncidentAngle is written, so
        // the angle is the last instrument value set.
        instrument.EnsureAllowedSetup();
        instrument.IncidentAngle = s.IncidentAngle;

        // Keeps the current method when the saved one is not offered. The background, K-strip and
        // peak-detection pickers and the profile model picker follow the same rule.
        denoise.SelectedMethod =
            denoise.Methods.FirstOrDefault(m => m.Method == s.DenoiseMethod) ?? denoise.SelectedMethod;
        denoise.Family = s.WaveletFamily;
        denoise.Order = s.WaveletOrder;
        denoise.Levels = s.WaveletLevels;
        denoise.ThresholdMode = s.WaveletThresholdMode;
        denoise.PerLevelNoise = s.WaveletPerLevelNoise;
        denoise.PenalizedAutoLambda = s.PenalizedAutoLambda;
        denoise.PenalizedLambda = s.PenalizedLambda;
        denoise.SavitzkyGolayWindow = s.SavitzkyGolayWindow;
        denoise.SavitzkyGolayPolynomialOrder = s.SavitzkyGolayPolynomialOrder;
        denoise.Gr2rMonteCarloSamples = s.Gr2rMonteCarloSamples;

        background.SelectedMethod =
            background.Methods.FirstOrDefault(m => m.Method == s.BackgroundMethod) ?? background.SelectedMethod;
        background.ArplsLambdaExponent = s.BackgroundArplsLambdaExponent;
        background.SnipMaxHalfWindow = s.BackgroundSnipWindow;
        background.PolynomialDegree = s.BackgroundPolynomialDegree;
        background.RCut = s.BackgroundRCut;
        background.UseLorchWindow = s.BackgroundUseLorch;
        background.ChebyshevFunction = s.BackgroundChebyshevFunction;
        background.SelectedCustomFunction =
            background.CustomFunctions.FirstOrDefault(f => f.Function == s.BackgroundCustomFunction)
            ?? background.SelectedCustomFunction;
        background.AutoPointCount = s.BackgroundCustomAutoPointCount;
        background.CustomInscription = s.BackgroundCustomInscription;
        // The custom background points are rebuilt from the saved X and Y arrays.
        // CustomFunctionText is written after this, on the line below.
        customBg.Restore(s.BackgroundCustomPointsX, s.BackgroundCustomPointsY);
        background.CustomFunctionText = s.BackgroundCustomFunctionText;

        kstrip.SelectedMethod =
            kstrip.Methods.FirstOrDefault(m => m.Method == s.KStripMethod) ?? kstrip.SelectedMethod;
        kstrip.AutoPenalty = s.KStripAutoPenalty;
        kstrip.Penalty = s.KStripPenalty;

        peakDetection.SelectedMethod =
            peakDetection.Methods.FirstOrDefault(m => m.Method == s.PeakMethod) ?? peakDetection.SelectedMethod;
        peakDetection.ScaleRatio = s.ScaleRatio;
        peakDetection.NoiseThresholdFactor = s.NoiseThresholdFactor;
        peakDetection.RidgeGapFactor = s.RidgeGapFactor;
        peakDetection.Zeta1 = s.Zeta1;
        peakDetection.ConvolutePoints = s.ConvolutePoints;
        peakDetection.NoiseFactor = s.NoiseFactor;
        peakDetection.DetectOverlaps = s.DetectOverlaps;

        // Here the fallback is the first mode, not the current one. The shape, asymmetry and
        // search-match fit-mode pickers follow the same rule.
        profileFit.SelectedMode =
            profileFit.Modes.FirstOrDefault(m => m.Mode == s.ProfileFitMode) ?? profileFit.Modes[0];
        profileFit.CustomScript = s.ProfileCustomScript;
        profileFit.SelectedModel =
            profileFit.Models.FirstOrDefault(m => m.Model == s.ProfileModel) ?? profileFit.SelectedModel;
        profileFit.SelectedShapeModel =
            profileFit.ShapeModels.FirstOrDefault(m => m.Shape == s.ProfileShapeModel) ?? profileFit.ShapeModels[0];
        profileFit.SelectedAsymmetryModel =
            profileFit.AsymmetryModels.FirstOrDefault(m => m.Model == s.ProfileAsymmetryModel)
            ?? profileFit.AsymmetryModels[0];
        profileFit.BackgroundOrder = s.ProfileBackgroundOrder;
        profileFit.Cycles = s.ProfileCycles;
        profileFit.RefinePositions = s.ProfileRefinePositions;

        searchMatch.SearchCod = s.SearchMatchSearchCod;
        searchMatch.SearchMyCrystals = s.SearchMatchSearchMyCrystals;
        searchMatch.SelectedFitMode =
            searchMatch.FitModes.FirstOrDefault(m => m.Mode == s.SearchMatchFitMode) ?? searchMatch.FitModes[0];
        searchMatch.RefineProfile = s.SearchMatchRefineProfile;
        searchMatch.RefineLatticeParameters = s.SearchMatchRefineLattice;
        searchMatch.RefineUiso = s.SearchMatchRefineUiso;
        searchMatch.StructureFactorThreshold = s.SearchMatchStructureFactorThreshold;
        searchMatch.SearchMatchNoiseFactor = s.SearchMatchNoiseThresholdFactor;

        curves.ShowExperimental = s.ShowExperimental;
        curves.ShowDenoised = s.ShowDenoised;
        curves.ShowKAlpha1 = s.ShowKAlpha1;
        curves.ShowKAlpha2 = s.ShowKAlpha2;
        curves.ShowBackground = s.ShowBackground;
        curves.ShowCorrected = s.ShowCorrected;
        curves.ShowPeaks = s.ShowPeaks;
        curves.ShowProfileFit = s.ShowProfileFit;
        axes.IsYZoomAuto = s.IsYZoomAuto;

        // The host restores its expander state from the same snapshot, mirroring CaptureExpanders.
        host.ApplyExpanders(s);
    }

    /// <summary>
    /// Writes saved per-file results onto the files currently loaded, then restores the profile-fit
    /// script lines and the chosen phases. Saved files that are no longer loaded are ignored.
    /// </summary>
    public void ApplyResults(DiffractogramProcessingResults results)
    {
        // Paths are matched case-insensitively. If two loaded files differ only by case, the later
        // one in the collection wins.
        Dictionary<string, DiffractogramProcessingFileViewModel> byPath =
            new(StringComparer.OrdinalIgnoreCase);
        foreach (DiffractogramProcessingFileViewModel file in files)
        {
            byPath[file.FilePath] = file;
        }

        foreach (DiffractogramFileResult fr in results.Files)
        {
            // Entries with no path, or with a path not among the loaded files, are skipped.
            if (fr.FilePath is null || !byPath.TryGetValue(fr.FilePath, out DiffractogramProcessingFileViewModel? file))
            {
                continue;
            }

            // Derived curves are only restored when the raw data still matches
            // the saved fingerprint.
            if (RawDataFingerprint.Matches(fr, file.X, file.Y))
            {
                file.DenoisedY = fr.DenoisedY;
                // Each Has flag is set only when the saved flag is true and the data it needs is
                // present. For example, HasDenoised true with DenoisedY null restores as false.
                file.HasDenoised = fr.HasDenoised && fr.DenoisedY is not null;

                file.BackgroundY = fr.BackgroundY;
                file.CorrectedY = fr.CorrectedY;
                // The background counts as restored when either curve survives. K-stripping uses
                // the same either-array rule on the next block.
                file.HasBackground = fr.HasBackground && (fr.BackgroundY is not null || fr.CorrectedY is not null);

                file.KAlpha1Y = fr.KAlpha1Y;
                file.KAlpha2Y = fr.KAlpha2Y;
                file.HasKStripped = fr.HasKStripped && (fr.KAlpha1Y is not null || fr.KAlpha2Y is not null);

                file.PeakX = fr.PeakX;
                file.PeakHeights = fr.PeakHeights;
                file.PeakFwhm = fr.PeakFwhm;
                file.HasPeaks = fr.HasPeaks && fr.PeakX is not null;

                file.FitX = fr.FitX;
                file.FitYc = fr.FitYc;
                file.FitBackgroundY = fr.FitBackgroundY;
                file.FitPeakX = fr.FitPeakX;
                file.FitPeakI = fr.FitPeakI;
                file.FitScript = fr.FitScript;
                file.FitRwp = fr.FitRwp;
                file.FitChi2 = fr.FitChi2;
                file.HasProfileFit = fr.HasProfileFit && fr.FitYc is not null;
            }

            // This runs whether or not the fingerprint matched, so a changed file can still come
            // back selected.
            file.IsSelected = fr.IsSelected;
        }

        // The first non-blank fit script among the loaded files, in collection order, feeds the
        // profile-fit panel. The script lines are looked up by the keys "Chebyshev" and "psVoigt".
        // If no file has a script, the panel keeps its current script and functions (those of another
        // work were emptied by ClearPreviousWorkResults before this restore).
        string? savedScript = files.Select(f => f.FitScript).FirstOrDefault(s => !string.IsNullOrWhiteSpace(s));
        if (!string.IsNullOrWhiteSpace(savedScript))
        {
            profileFit.RefinedScript = savedScript;
            profileFit.BackgroundFunction =
                ProcessingPipelineCoordinator.ExtractScriptLine(savedScript, "Chebyshev");
            profileFit.ProfileFunction = ProcessingPipelineCoordinator.ExtractScriptLine(savedScript, "psVoigt");
        }

        // The saved list replaces the chosen phases instead of being merged into them. An empty
        // saved list leaves Chosen empty and HasRestoredChosenPhases false.
        searchMatch.Chosen.Clear();
        foreach (SearchMatchChosenPhase phase in results.ChosenPhases)
        {
            searchMatch.Chosen.Add(new SearchMatchPhase
            {
                Source = phase.Source,
                EntryId = phase.EntryId,
                Name = phase.Name,
                Formula = phase.Formula,
                SpaceGroup = phase.SpaceGroup
            });
        }

        HasRestoredChosenPhases = searchMatch.Chosen.Count > 0;
    }

    /// <summary>
    /// Restores persisted settings and results for <paramref name="folder"/>.
    /// Persisted Search &amp; Match phases are re-added via <see cref="SearchMatchToolViewModel.Chosen"/>.
    /// </summary>
    public bool TryRestore(string? folder)
    {
        // A blank folder is the only case that returns false. Once a folder is given, the method
        // returns true even if nothing was stored or loading failed.
        if (string.IsNullOrWhiteSpace(folder))
        {
            return false;
        }

        // Raised before any setter runs, so the property watchers triggered by ApplySettings and
        // ApplyResults send no save signals.
        suppressSave = true;
        try
        {
            DiffractogramProcessingSettings? settings = stateStore.LoadSettings(folder);
            // A missing settings file leaves the tools as they are, and results are still loaded
            // independently.
            if (settings is not null)
            {
                ApplySettings(settings);
            }

            DiffractogramProcessingResults? results = stateStore.LoadResults(folder);
            if (results is not null)
            {
                // If ApplySettings threw, this is never reached. The tools then keep whatever part
                // of the settings was applied, with no error reported.
                ApplyResults(results);
            }
        }
        catch
        {
            // Restoration is best-effort; never block opening the pane.
        }
        finally
        {
            // Always lowered, so later edits save normally even after a failed restore.
            suppressSave = false;
        }

        return true;
    }

    /// <summary>
    /// Empties the previous work's results before another work's stored state is restored: the search
    /// match (the mode, the candidates, chosen phases and peaks, the card and the preview) and the
    /// profile fit's results (summary, error, function lines, refined script and peaks). The tools'
    /// settings and every work's stored files are kept.
    /// </summary>
    public void ClearPreviousWorkResults()
    {
        // Suppressed so that clearing these values queues no save for the work being left.
        suppressSave = true;
        try
        {
            searchMatchMode.IsSearchMatchMode = false;
            // Clears the candidates, the chosen phases, the peaks and the status. The tool's
            // settings are not touched.
            searchMatch.SetCandidates(null);
            searchMatch.Chosen.Clear();
            searchMatch.SetPeaks(null);
            searchMatch.StatusText = null;
            ClearSearchMatchRuntime();
            ClearProfileFitResults();
        }
        finally
        {
            suppressSave = false;
        }
    }

    /// <summary>
    /// Clears the profile-fit outputs but keeps its settings. It is shared by
    /// ClearPreviousWorkResults and ClearStageAndDownstream.
    /// </summary>
    private void ClearProfileFitResults()
    {
        profileFit.LastFitSummary = null;
        profileFit.ErrorMessage = null;
        profileFit.BackgroundFunction = null;
        profileFit.ProfileFunction = null;
        profileFit.RefinedScript = null;
        profileFit.RefinedPeaks.Clear();
        profileFit.HasResults = false;
    }

    /// <summary>
    /// Resets the host's search-match state, the card and the preview. It also clears
    /// HasRestoredChosenPhases, since no restored phases remain active.
    /// </summary>
    private void ClearSearchMatchRuntime()
    {
        host.ResetSearchMatchRuntime();
        HasRestoredChosenPhases = false;
        searchMatchMode.ClearCard();
        searchMatchMode.CanWriteInscription = false;
        host.ClearPreview();
    }

    /// <summary>
    /// Resets the workbench to a pristine 0-load state: every parameter back to its
    /// default, all per-file processed data cleared and the stored state removed.
    /// </summary>
    public async Task ResetToCleanStateAsync()
    {
        // The flag stays raised across the await below, so no save from the defaults being written
        // can recreate the stored files while they are being removed.
        suppressSave = true;
        try
        {
            searchMatchMode.IsSearchMatchMode = false;
            // Every tool returns to its defaults. The watchers fire but send nothing, because
            // suppressSave is true.
            instrument.RestoreDefaults();
            denoise.RestoreDefaults();
            background.RestoreDefaults();
            kstrip.RestoreDefaults();
            peakDetection.RestoreDefaults();
            profileFit.RestoreDefaults();
            searchMatch.RestoreDefaults();

            foreach (DiffractogramProcessingFileViewModel file in files)
            {
                file.DenoisedY = null;
                file.HasDenoised = false;
                file.BackgroundY = null;
                file.CorrectedY = null;
                file.HasBackground = false;
                file.KAlpha1Y = null;
                file.KAlpha2Y = null;
                file.HasKStripped = false;
                file.Peaks = null;
                file.PeakX = null;
                file.PeakHeights = null;
                file.PeakFwhm = null;
                file.PeakInputBackgroundY = null;
                file.HasPeaks = false;
                file.FitX = null;
                file.FitYc = null;
                file.FitBackgroundY = null;
                file.FitPeakX = null;
                file.FitPeakI = null;
                file.FitScript = null;
                // NaN marks the fit quality values as absent. The same values are used in
                // ClearStageAndDownstream.
                file.FitRwp = double.NaN;
                file.FitChi2 = double.NaN;
                file.HasProfileFit = false;
            }

            // Clears the peak markers and the custom background points. Null passed for both
            // coordinate arrays means there are no points.
            peaks.Clear();
            customBg.Restore(null, null);
            ClearSearchMatchRuntime();

            curves.RestoreDefaults();
            axes.IsYZoomAuto = true;
            // The series are rebuilt from the now-empty file data before the automatic Y zoom is
            // applied to them.
            host.RebuildSeries();
            axes.ApplyAutoYZoom();

            string? folder = WorkFolder;
            if (!string.IsNullOrWhiteSpace(folder))
            {
                // The in-memory reset happens first. Only then are both stored parts deleted, off
                // the UI thread, and this call is awaited.
                await Task.Run(() =>
                {
                    stateStore.ClearResults(folder);
                    stateStore.ClearSettings(folder);
                });
            }
        }
        finally
        {
            suppressSave = false;
        }
    }

    /// <summary>
    /// Clears the processed data from the given stage onward for all files that are
    /// currently selected. Returns how many files were affected. Selected files keep
    /// their loaded raw data.
    /// </summary>
    public int ClearStageAndDownstream(ProcessingStage from)
    {
        // Only selected files are cleared. With none selected, the method returns 0 and changes
        // nothing, and no save is queued.
        List<DiffractogramProcessingFileViewModel> targets =
            files.Where(f => f.IsSelected).ToList();
        if (targets.Count == 0)
        {
            return 0;
        }

        foreach (DiffractogramProcessingFileViewModel file in targets)
        {
            // Stages are compared by integer value. Each block clears when from is at or before
            // its stage. For example, from = ProcessingStage.Background clears background, K-strip
            // and peak data but keeps the denoised curve, assuming the enum values rise in
            // pipeline order as these tests do.
            if ((int)from <= (int)ProcessingStage.Denoise)
            {
                file.DenoisedY = null;
                file.HasDenoised = false;
            }

            if ((int)from <= (int)ProcessingStage.Background)
            {
                file.BackgroundY = null;
                file.CorrectedY = null;
                file.HasBackground = false;
            }

            if ((int)from <= (int)ProcessingStage.KStrip)
            {
                file.KAlpha1Y = null;
                file.KAlpha2Y = null;
                file.HasKStripped = false;
            }

            if ((int)from <= (int)ProcessingStage.Peaks)
            {
                file.Peaks = null;
                file.PeakX = null;
                file.PeakHeights = null;
                file.PeakFwhm = null;
                file.PeakInputBackgroundY = null;
                file.HasPeaks = false;
            }

            // The profile fit is cleared for every stage, because any earlier change invalidates
            // it.
            file.FitX = null;
            file.FitYc = null;
            file.FitBackgroundY = null;
            file.FitPeakX = null;
            file.FitPeakI = null;
            file.FitScript = null;
            file.FitRwp = double.NaN;
            file.FitChi2 = double.NaN;
            file.HasProfileFit = false;
        }

        // The fitted background function text belongs to settings. That is why, for this stage and
        // earlier, MarkSettingsDirty is also called at the end.
        if ((int)from <= (int)ProcessingStage.Background)
        {
            background.ChebyshevFunction = null;
            background.CustomFunctionText = null;
            background.CustomFitError = null;
            customBg.InvalidateFit();
        }

        if ((int)from <= (int)ProcessingStage.Peaks)
        {
            peaks.Clear();
        }

        // Profile-fit results and the search-match runtime are cleared for all stages, along with
        // the per-file fits.
        ClearProfileFitResults();
        host.ResetSearchMatchRuntime();

        host.RebuildSeries();
        axes.ApplyAutoYZoom();
        // Not suppressed, so the cleared state is saved after the throttle, provided WorkFolder is
        // set.
        MarkResultsDirty();
        if ((int)from <= (int)ProcessingStage.Background)
        {
            MarkSettingsDirty();
        }

        // The number of selected files that were cleared.
        return targets.Count;
    }

    public void Dispose()
    {
        // Subscriptions are disposed before the subjects, so no throttled persist fires after
        // disposal begins.
        persistenceDisposables.Dispose();
        settingsDirty.Dispose();
        resultsDirty.Dispose();
    }
}
