namespace Pelrenia.Objects;

/// <summary>
/// The per-cycle information a host passes to
/// <see cref="ILambdaOutRestartPolicy.ShouldRestart"/> on each cycle-out notification.
/// </summary>
/// <param name="CycleUsedSecantJacobian">Whether the notified cycle's Jacobian is a secant extrapolation.</param>
/// <param name="CountCycle">The engine's cycle counter.</param>
/// <param name="CyclesMode">Cycle budget.</param>
/// <param name="IsBfgs">Whether the BFGS Hessian update is in use.</param>
/// <param name="HasErrors">Whether errors were recorded for the notified cycle.</param>
/// <param name="BestChi2">Best chi2 found so far, or <c>double.MaxValue</c>.</param>
/// <param name="HasRestarted">Whether a restart has already taken place.</param>
public readonly record struct LambdaOutState(
	bool CycleUsedSecantJacobian,
	int CountCycle,
	int CyclesMode,
	bool IsBfgs,
	bool HasErrors,
	double BestChi2,
	bool HasRestarted);
