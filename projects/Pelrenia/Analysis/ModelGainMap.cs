namespace Pelrenia.Analysis;

using System;
using System.Collections.Generic;
using System.Linq;
using Pelrenia.Basic;

/// <summary>
/// One U-bin in the folded residual map.
/// </summary>
public sealed record FoldedBin(
    double U,
    double MeanResidualSimple,
    double MeanResidualComplex,
    double MeanDifference,
    int Count);

/// <summary>
/// A folded residual together with the reflections it was built from.
/// </summary>
public sealed record FoldedResidual(
    string Label,
    string Axis,
    IReadOnlyList<GainReflection> ReflectionsUsed,
    IReadOnlyList<FoldedBin> Bins,
    double RmsSimple,
    double RmsComplex,
    double RmsDifference);

/// <summary>
/// One residual region.
/// </summary>
public sealed record GainRegion(
    GainRegionKind Kind,
    int Points,
    double MeanResidualSimple,
    double MeanResidualComplex,
    double Gain,
    double GainFraction);

/// <summary>
/// Refusal card: a code and a human-readable message.
/// </summary>
public sealed record ModelGainRefusal(string Code, string Message);

/// <summary>
/// Composite model gain map.
/// </summary>
public sealed record ModelGainMap(
    IReadOnlyList<GainPoint> Points,
    IReadOnlyList<FoldedResidual> Folded,
    IReadOnlyList<GainRegion> Regions,
    double WeightedSumSimple,
    double WeightedSumComplex,
    double RwpSimple,
    double RwpComplex,
    ModelGainRefusal? Refusal)
{
    /// <summary>
    /// Convenience factory for refusal cards. Keeps the shape
    /// stable even when the map is empty.
    /// </summary>
    public static ModelGainMap Refused(string code, string message) =>
        new(
            Array.Empty<GainPoint>(),
            Array.Empty<FoldedResidual>(),
            Array.Empty<GainRegion>(),
            double.NaN, double.NaN, double.NaN, double.NaN,
            new ModelGainRefusal(code, message));
}
