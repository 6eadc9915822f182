namespace Pelrenia.Objects;

/// <summary>
/// Wald criterion on the minimal chi2 for the lambda-out adaptive threshold (N7a).
/// Replaces the N4 inline comparison; the state record supports an anti-stall guard or a
/// machine budget without any other wiring.
/// </summary>
public interface ILambdaOutRestartPolicy
{
    /// <summary>True when the minimum-chi2 state should be restored (on a deep copy) to await fast.</summary>
    bool ShouldRestart(LambdaOutState state);
}
