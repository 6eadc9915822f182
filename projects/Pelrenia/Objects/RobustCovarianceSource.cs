namespace Pelrenia.Objects;

/// <summary>The display that triggered a robust covariance computation.</summary>
public enum RobustCovarianceSource
{
    /// <summary>No triggered computation (the halt-engagement calls).</summary>
    None = 0,

    /// <summary>Computed on the final Jacobian.</summary>
    FinalJacobian,

    /// <summary>Computed on the last-pass matrix.</summary>
    LastPass,
}
