using Pelrenia.Math.Nodes;

namespace Pelrenia.Objects;

/// <summary>
/// Reconstruction of the parameter covariance from the full final Jacobian — the article's formula
/// <c>V = s2 · (H0^-1 + H0^-1 · u'.u.H0^-1) / df</c>, which accounts for what the Levenberg-damped matrix
/// used for the increments cannot give (the result carries its own damping caption or null).
/// </summary>
/// <remarks>
/// Implemented by the BaseLibrary solvers that invert the externally damped normal matrix through a
/// deterministic identity-shift chain (DenseRobustSolver, CenteredAugmentedSolver): only the
/// exactly-null columns of the damped matrix are beyond repair, by definition.
/// </remarks>
internal interface IFullParameterCovariance
{
    /// <summary>
    /// Computes the covariance from the upper triangle of the externally damped normal matrix
    /// (the fresh <c>iPointer</c> per the documented snapshot discipline).
    /// </summary>
    /// <param name="included">The columns eligible for the solve (null to detect them);
    /// null checks belong to the same null-column set → an unsolvable column reports
    /// <see cref="CovarianceNullReason.ExactlySingular"/>.</param>
    FullParameterCovarianceResult Compute(Pelrenia.Math.Matrix.iMatrix normalUpper, bool[] included);
}
