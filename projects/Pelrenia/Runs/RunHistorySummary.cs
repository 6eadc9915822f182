using Pelrenia.Results;

namespace Pelrenia.Runs;

/// <summary>
/// A compact description of a saved run, carried with its set of results:
/// what was fitted, to what quality, and on which of the work's data.
/// </summary>
/// <param name="Rexp">The statistically expected Rwp of the run's data.</param>
/// <param name="RefinedParameters">How many parameters the run refined.</param>
/// <param name="Points">How many data points the run used.</param>
/// <param name="Reflections">How many reflections the chart shows.</param>
/// <param name="SerialRho">The run's lag-1 residual autocorrelation, absent when not computed.</param>
/// <param name="DataFingerprint">
/// A fingerprint of the data the run fitted: the measured values themselves, and any
/// instrumental sigma or phase read from files. Two runs with the same fingerprint saw
/// the same data, whatever the runs' own digests say.
/// </param>
/// <param name="DurbinWatson">The lag-1 serial-correlation indicator d = 2(1 - ρ₁) over the ordered selected patterns, absent when not computed.</param>
/// <param name="EffectiveObservations">The common effective observation count n_eff = n(1 − ρ₁)/(1 + ρ₁) behind the joint d, absent when not computed.</param>
public sealed record RunHistorySummary(
    double? Rexp,
    int RefinedParameters,
    int Points,
    int Reflections,
    double? SerialRho,
    string? DataFingerprint,
    double? DurbinWatson = null,
    double? EffectiveObservations = null);
