namespace Pelrenia.Objects;

/// <summary>
/// A deterministic restart rule for the cycle engine: re-integrate a cycle that ran on a
/// secant Jacobian, once, while the cycle budget holds, the fit does not use BFGS, no
/// errors were recorded and the best chi2 is finite.
/// </summary>
public sealed class LambdaOutRestartPolicy : ILambdaOutRestartPolicy
{
	/// <summary>
	/// Decides whether the cycle just notified should be re-integrated.
	/// </summary>
	/// <param name="state">State of the cycle just notified.</param>
	/// <returns>
	/// <c>true</c> when the notified cycle ran on a secant Jacobian, no restart has taken
	/// place yet, BFGS is not in use, no errors were recorded, the cycle budget is not yet
	/// exhausted, and the best chi2 is finite.
	/// </returns>
	public bool ShouldRestart(LambdaOutState state) =>
		state.CycleUsedSecantJacobian
		&& !state.HasRestarted
		&& !state.IsBfgs
		&& !state.HasErrors
		&& state.CountCycle < state.CyclesMode
		&& double.IsFinite(state.BestChi2);
}
