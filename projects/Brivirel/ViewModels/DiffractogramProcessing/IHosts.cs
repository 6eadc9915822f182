using Brivirel.Models.DiffractogramProcessing;
using global::Pelrenia.SearchMatch.Contracts;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>Host capability for the curve/series-rebuild axis.</summary>
public interface IProcessingSeriesHost
{
    void RebuildSeries();
}

/// <summary>Host capability for persistence/restore of the panel settings.</summary>
public interface IProcessingPersistenceHost : IProcessingSeriesHost
{
    void CaptureExpanders(DiffractogramProcessingSettings settings);
    void ApplyExpanders(DiffractogramProcessingSettings settings);
    /// <summary>
    /// Declared on both this host and ISearchMatchHost with the same signature, so one class
    /// implementing both satisfies them with a single method.
    /// </summary>
    void ClearPreview();
    void ResetSearchMatchRuntime();
    /// <summary>The peaks the search-match rounds of a file started from (angle, area, width); null when none were seeded.</summary>
    IReadOnlyList<(double TwoTheta, double Intensity, double Fwhm)>? InitialPeaksOf(DiffractogramProcessingFileViewModel file);
}

/// <summary>SearchMatch is a series HOST as well — it publishes the
/// detected peaks and owns the preview curve.</summary>
public interface ISearchMatchHost : IProcessingSeriesHost
{
    /// <summary>
    /// Null when no file with detected peaks is selected; callers must handle that before running a
    /// search.
    /// </summary>
    DiffractogramProcessingFileViewModel? SelectedFileWithPeaks();
    bool IsSearchMatchMode { get; }
    string? ChebyshevFunction { get; }
    /// <summary>
    /// Each tuple is one peak as (angle, intensity, width); the list replaces what the host
    /// publishes as detected peaks.
    /// </summary>
    void SetPeaks(IReadOnlyList<(double angle, double intensity, double width)> peaks);
    void ClearPreview();
    Task ApplyPreviewAsync(PreviewCurve curve);
}

/// <summary>Host capability for the render axis + chart axes.</summary>
public interface IPeakMarkersHost : IProcessingSeriesHost
{
    void ApplyAutoYZoom();
    void MarkResultsDirty();
}

/// <summary>Host capability for the pipeline runner — the tools' view of
/// the processing chain's inputs and result state.</summary>
public interface IProcessingPipelineHost : IProcessingSeriesHost
{
    /// <summary>The runner input curve for a file.</summary>
    double[] GetInputCurveForFile(DiffractogramProcessingFileViewModel file);

    /// <summary>
    /// The baseline stage's runner INPUT for a file.
    /// </summary>
    double[] StepBaselineInput(DiffractogramProcessingFileViewModel file);

    /// <summary>Mark every result-bearing tool stale (results no longer match the inputs).</summary>
    void MarkResultsDirty();

    /// <summary>Mark the settings as changed.</summary>
    void MarkSettingsDirty();
}

/// <summary>Common capability of every processing tool host.</summary>
public interface IProcessingToolHost
{
    IObservable<bool> IsBusy { get; }
}

/// <summary>The SearchMatch pane's automatic seed resolution: the run
/// button's input curve and the peak / profile-fit requests.</summary>
public interface ISearchMatchSeedSource
{
    /// <summary>Input curve for a search-match run.</summary>
    double[] InputCurve(DiffractogramProcessingFileViewModel file);

    /// <summary>The peak-detection request for the run.</summary>
    PeakDetectionRequest PeakRequest();

    /// <summary>Runtime peak shortlist. Null when nothing is available.</summary>
    IReadOnlyList<(double angle, double intensity, double width)>? SearchMatchPeaks();

    /// <summary>Profile-fit seed, or null when none applies.</summary>
    ProfileFitRequest? ProfileRequest();

    /// <summary>The background's Chebyshev expression.</summary>
    string? ChebyshevFunction { get; }
}

/// <summary>The SearchMatch tool target.</summary>
public interface ISearchMatchToolHost : IProcessingToolHost
{
    Task RunSearchAsync();
    void ChoosePhase(SearchMatchPhase phase);
    void RemoveChosenPhase(SearchMatchPhase phase);
    Task ResetEnvironmentAsync();
    void RequestEntryCard(SearchMatchPhase phase);
    void CancelProcessing();
    IObservable<bool> CanRun { get; }
}

/// <summary>The Denoise tool target — run, step, cancel and GR2R training.</summary>
public interface IDenoiseToolHost : IProcessingToolHost
{
    /// <summary>Run the denoise tool.</summary>
    Task RunAsync();

    /// <summary>Step-into.</summary>
    Task StepAsync();

    /// <summary>Cancel.</summary>
    void Cancel();

    IObservable<bool> CanRun { get; }
    IObservable<bool> SessionModelAvailable { get; }

    /// <summary>Train the GR2R model.</summary>
    Task TrainGr2rAsync();
}

/// <summary>The K-alpha2 Strip tool target — run, step and cancel.</summary>
public interface IKStripToolHost : IProcessingToolHost
{
    /// <summary>Run the k&#x03B1;2-strip tool.</summary>
    Task RunAsync();

    /// <summary>Step-into.</summary>
    Task StepAsync();

    /// <summary>Cancel.</summary>
    void Cancel();

    IObservable<bool> CanRun { get; }
}

/// <summary>The Profile-Fit tool target: the run lifecycle and applying
/// the fit to the model.</summary>
public interface IProfileFitToolHost : IProcessingToolHost
{
    /// <summary>Run profile fitting.</summary>
    Task RunAsync();

    /// <summary>Step-into.</summary>
    Task StepAsync();

    /// <summary>Cancel.</summary>
    void Cancel();

    IObservable<bool> CanRun { get; }
    IObservable<bool> CanStep { get; }

    /// <summary>Text explaining why the fit cannot be applied, or <c>null</c>.</summary>
    IObservable<string?> ApplyFitMissing { get; }

    /// <summary>Apply the stored fit to the file's model. False when nothing
    /// could be applied.</summary>
    Task<bool> ApplyFitToModelAsync();
}

/// <summary>Host capability for the chart axes: the shared x&#x2011;range and
/// the visible curves.</summary>
public interface IChartAxesHost
{
    bool IsSearchMatchMode { get; }

    /// <summary>The files' curves behind the visible series.</summary>
    IEnumerable<(double[] x, double[] y)> VisibleCurves();

    /// <summary>
    /// Null when no common x-range is set; VisibleCurves then gives the only data to size the axes
    /// from.
    /// </summary>
    double[]? SharedRangeX { get; }
}

/// <summary>Writes an inscription to the active work.</summary>
public interface IPelreniaInscriptionWriter
{
    Task WriteToActiveWorkAsync(string inscription);
}
