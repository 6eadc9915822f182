using System.Collections.Generic;
using Pelrenia.Results;

namespace Pelrenia.SearchMatch;

/// <summary>
/// Result of one forward-model simulation: the powder profile, the list of reflections
/// that produced it, the cell actually used and any errors.
/// </summary>
public sealed record SimulatedPattern(
    double[] TwoTheta,
    double[] Intensity,
    IReadOnlyList<SimulatedReflection> Reflections,
    ResultsCell Cell,
    IReadOnlyList<string> Errors);

/// <summary>
/// One reflection of the model: Miller indices, d-spacing, 2θ position, structure factor
/// and intensity.
/// </summary>
public sealed record SimulatedReflection(int H, int K, int L, double D, double TwoTheta, double F, double Intensity);
