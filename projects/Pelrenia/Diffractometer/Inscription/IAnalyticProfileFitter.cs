using Pelrenia.Telchar;

namespace Pelrenia.Diffractometer.Inscription;

/// <summary>
/// Asymmetry correction of the analytic profile.
/// </summary>
public enum AsymmetryCorrection
{
    /// <summary>
    /// No asymmetry correction.
    /// </summary>
    None,

    /// <summary>
    /// Split asymmetry correction.
    /// </summary>
    Split,

    /// <summary>
    /// Circle divergence correction.
    /// </summary>
    Circle
}

/// <summary>
/// Fits the analytic profile parameters of a diffractometer setup.
/// </summary>
public interface IAnalyticProfileFitter
{
    /// <summary>
    /// Fits the analytic profile parameters of <paramref name="setup"/>.
    /// </summary>
    /// <param name="setup">
    /// The geometry and instrument settings.
    /// </param>
    /// <param name="progress">
    /// Receives progress messages during the fit.
    /// </param>
    /// <param name="cancellationToken">
    /// Cancels the fit.
    /// </param>
    Task<AnalyticProfileFit> FitAsync(DiffractometerSetup setup,
        IProgress<TelcharMessage>? progress, CancellationToken cancellationToken);
}
