namespace Pelrenia.CIF;

using System.Collections.Generic;
using static Pelrenia.Crystallography.Symbols;

/// <summary>
/// The refinement rule for one cell parameter: whether it is free, its source, and an optional value.
/// </summary>
public sealed record LatticeParameterRule ( bool IsFree, int Source, double? Value );

/// <summary>
/// Which of the six cell parameters a refinement may alter, for a given lattice system.
/// </summary>
public sealed record LatticeFreedom ( Lattice System, IReadOnlyList<LatticeParameterRule> Parameters ) {
    /// <param name="parameter">0 = a, 1 = b, 2 = c, 3 = alpha, 4 = beta, 5 = gamma.</param>
    /// <returns>True if the parameter is ordinarily free to refine.</returns>
    public bool IsFree ( int parameter ) => Parameters[ parameter ].IsFree;
}
