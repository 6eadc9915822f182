namespace Pelrenia.Objects;

/// <summary>
/// Final full-covariance recompute decision: decides when the exact full
/// covariance must be recomputed after the final diagnostic pass.
/// </summary>
public static class FinalCovariancePolicy
{
    /// <summary>
    /// Recompute needed when a joint (cross-dataset) covariance is active, the run
    /// was not canceled by the user, and either the covariance on hand was not built
    /// from a full Jacobian, a restore replaced it with an earlier cycle, or the run
    /// was multi-cycle.
    /// </summary>
    public static bool ShouldRecompute(
        bool hasActiveJointCovariance,
        bool lastEsdFromFullJacobian,
        bool restoredToBestCycle,
        bool canceledByUser,
        bool multiCycleRun)
    {
        // A user cancel always vetoes, and nothing is recomputed without a joint covariance; then
        // any one staleness condition suffices.
        return hasActiveJointCovariance
            && !canceledByUser
            && (!lastEsdFromFullJacobian || restoredToBestCycle || multiCycleRun);
    }
}
