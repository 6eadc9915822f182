namespace Pelrenia.Objects;

/// <summary>
/// Owns the run diagnostics a single linear fit reports out of band: whether the run
/// diverged, whether it was canceled, whether the reported current cycle is not a
/// recomputation of the best cycle, whether the published errors came from the final full
/// Jacobian, the source of a robust covariance and the stored chi2 of the best cycle.
/// </summary>
public sealed class LastRunInfo
{
	/// <summary>
	/// Source of the reported covariance when it came from the robust fit.
	/// </summary>
	public RobustCovarianceSource RobustCovariance { get; set; }

	/// <summary>Whether the last launched run diverged.</summary>
	public bool Diverged { get; set; }

	/// <summary>Whether the last launched run was canceled by the user.</summary>
	public bool CanceledByUser { get; set; }

	/// <summary>
	/// Whether the reported current cycle's statistics are not a recomputation of the best
	/// cycle.
	/// </summary>
	public bool BestCycleNotRecomputed { get; set; }

	/// <summary>
	/// Whether the published parameter errors and correlations came from the fit's final
	/// full-Jacobian accumulation.
	/// </summary>
	public bool EsdFromFinalFullJacobian { get; set; }

	/// <summary>
	/// chi2 as stored for the best cycle, or <c>double.NaN</c> when none was stored.
	/// </summary>
	public double BestCycleStoredChi2 { get; set; } = double.NaN;
}
