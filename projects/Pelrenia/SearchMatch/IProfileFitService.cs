using Pelrenia.SearchMatch.Contracts;

namespace Pelrenia.SearchMatch;

/// <summary>
/// Profile-fit refinement service shared by search-match ranking and the tools that run
/// refinements.
/// </summary>
public interface IProfileFitService
{
    /// <summary>
    /// Refines the current phase structure against the experimental peaks using
    /// the requested refinement settings. Returns extracted fit metrics.
    /// </summary>
    /// <param name="workFolder">Path to a writable working directory.</param>
    /// <param name="experimentalFileNames">Experimental file names to include.</param>
    /// <param name="peakPositions">Detected peak 2θ positions (degrees).</param>
    /// <param name="peakIntensities">Detected peak intensities (parallel to peaks).</param>
    /// <param name="peakFwhms">Detected peak FWHM estimates (degrees, parallel to peaks).</param>
    /// <param name="backgroundFloor">Baseline intensity.</param>
    /// <param name="request">Refinement settings.</param>
    /// <param name="progress">Optional line-level progress reporter.</param>
    /// <param name="cancellationToken">Cooperative cancellation.</param>
    Task<ProfileFitResult> FitAsync(
        string workFolder,
        IReadOnlyList<string> experimentalFileNames,
        double[] peakPositions,
        double[] peakIntensities,
        double[] peakFwhms,
        double backgroundFloor,
        ProfileFitRequest request,
        IProgress<string>? progress = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Builds the profile-fit inscription text without running it.
    /// </summary>
    Task<string> BuildInscriptionAsync(
        string workFolder,
        IReadOnlyList<string> experimentalFileNames,
        double[] peakPositions,
        double[] peakIntensities,
        double[] peakFwhms,
        double backgroundFloor,
        ProfileFitRequest request,
        IProgress<string>? progress = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Runs an arbitrary Pelrenia <paramref name="script"/> and returns the extracted
    /// profile-fit metrics.
    /// </summary>
    Task<ProfileFitResult> InterpretAsync(
        string workFolder,
        string script,
        IProgress<string>? progress = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Runs an edited inscription (<paramref name="script"/>) with the given refinement settings.
    /// </summary>
    Task<ProfileFitResult> RefineAsync(
        string workFolder,
        string script,
        bool refineInstrumentParameters,
        bool processPreferredOrientation,
        bool allowEditInscription,
        int maxSteps,
        bool isLatticeStandard = false,
        bool profileInExperimental = false,
        bool refineU = true,
        bool profileFitOnlyScale = false,
        IProgress<string>? progress = null,
        CancellationToken cancellationToken = default);
}
