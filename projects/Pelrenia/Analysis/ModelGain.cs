namespace Pelrenia.Analysis;

/// <summary>
/// One reflection: indices, 2θ position, and relative intensity.
/// <paramref name="TowardSign"/> is an optional direction hint: +1 (toward
/// +2θ), -1 (toward -2θ), or 0 for none.
/// </summary>
public sealed record GainReflection(
    int H,
    int K,
    int L,
    double TwoTheta,
    double Intensity,
    int TowardSign = 0);

/// <summary>
/// One phase's reflection set, labelled by the caller
/// (e.g. "phase[0]", "crystalline").
/// </summary>
public sealed record PhaseReflections(
    string Label,
    IReadOnlyList<GainReflection> Reflections);

/// <summary>
/// Model curve over the data grid together with the phases' reflections.
/// <paramref name="W"/> carries the data's measurement weights.
/// <paramref name="DataFingerprint"/> identifies the data the model was
/// built for.
/// </summary>
public sealed record ModelPattern(
    double[] X,
    double[] Y,
    double[] Yc,
    double[] W,
    string DataFingerprint,
    IReadOnlyList<PhaseReflections> Phases);

/// <summary>
/// Tuning for reflection-aware gain. <paramref name="StrongFraction"/>
/// defaults to 6%.
/// </summary>
public sealed record ModelGainOptions(
    double StrongFraction = 0.06,
    double IsolationDistance = 0.25,
    double BinWidth = 0.04,
    double CoreDistance = 0.08,
    double PartnerDistance = 2.0);

/// <summary>
/// One evaluated data point: position, intensity, both models' calculated
/// intensities at that position, the two residuals, their difference, and
/// the point's gain region.
/// </summary>
public sealed record GainPoint(
    double X,
    double Y,
    double YcSimple,
    double YcComplex,
    double ResidualSimple,
    double ResidualComplex,
    double Difference,
    GainRegionKind Region);
