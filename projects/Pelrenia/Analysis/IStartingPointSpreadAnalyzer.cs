namespace Pelrenia.Analysis;

/// <summary>Decides whether a refinement's chosen parameters converged at different values across its
/// restarts.</summary>
public interface IStartingPointSpreadAnalyzer
{
    /// <summary>Attempts whose chi2 rose above the best's by more than <paramref name="chi2Tolerance"/>
    /// (relative) are treated as far from converged and not counted.</summary>
    IReadOnlyList<ParameterSpread> Analyze(IReadOnlyList<RestartAttempt> attempts, double chi2Tolerance);
}
