/*
 * One phase's reflections: positions, observed and calculated intensities, and hkl indices.
 */
namespace Pelrenia.Analysis;

public sealed record PhaseReflectionSet(
    string Phase,
    IReadOnlyList<double> TwoTheta,
    IReadOnlyList<double> IObs,
    IReadOnlyList<double> ICalc,
    IReadOnlyList<(int H, int K, int L)> Hkl);
