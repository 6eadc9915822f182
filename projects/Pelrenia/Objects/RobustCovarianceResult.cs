using Pelrenia.Math.Nodes;

namespace Pelrenia.Objects;

/// <summary>
/// The outcome of the post-convergence HAC robust covariance computation (not installed in the
/// engine — the caller or the halt macro surfaces it on request).
/// </summary>
public sealed record RobustCovarianceResult(
    /// <summary>The HAC covariance result (the matrix over the normal columns and the full vector over all
    /// parameters, the algebraic egality included). Standard errors come from its diagonal: sqrt of the diagonal
    /// is the fitted-parameter SD, matching the Jacobian ESD.</summary>
    ParameterCovariance Covariance,

    /// <summary>Engine key → SD, for every ESD computed under this estimator (fitted and null-column parameters).
    /// When the solve went through both short-circuits this is empty: the caller falls back to
    /// <see cref="ParameterCovariance"/> (whose diagonal holds the same values).</summary>
    IReadOnlyDictionary<int, double> EsdByKey,

    /// <summary>The effective Bartlett bandwidth (<c>L</c> set by the policy from the redundant-lag count, or the
    /// compatibility rule when undetectable).</summary>
    int Bandwidth,

    /// <summary>The finite positive-weight point count the bipower variance was computed from.</summary>
    int Points,

    /// <summary>The number of retained calendar-break segments.</summary>
    int Segments,

    /// <summary>Which display triggered the computation — informational.</summary>
    RobustCovarianceSource Source,

    /// <summary>The time the computation took.</summary>
    TimeSpan Elapsed);
