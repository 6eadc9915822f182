namespace Pelrenia.Objects;

/// <summary>
/// The post-convergence estimation of the sampling variance with the Newey-West/Bartlett HAC estimator plus
/// a calendar-break guard (N5). Stateless: consumes the final Jacobian (ICalculeYc.Yb), the
/// residuals and the cached final displayed covariance.
/// </summary>
public interface IHacCovarianceEstimator
{
    /// <summary>
    /// Estimates the parameter variance from the active profiled Jacobian blocks. <paramref name="jByParam"/>
    /// holds the ORIGINAL row Jacobian of each active parameter (no weight — the metric-null centering of the
    /// raw Jacobian keeps the classical unit-weight linearized covariance invariant),
    /// <paramref name="active"/> flags them in native index space, <paramref name="activeInverse"/> is the
    /// previously displayed estimator (dof-scaled). <paramref name="segmentLengths"/> partitions the rows in
    /// global index order: one segment enters the whole-sample path unchanged, several take the per-segment
    /// path (raw per-segment HAC Meat, joint system-level damping probe — a positive damping dispatches the
    /// dense solve on the per-segment Meat, a damping of zero keeps the legacy lifted exact solve — across
    /// the whole covariance reliability chain), otherwise
    /// <see cref="HacInputRejected"/>. <paramref name="y"/>, <paramref name="yc"/>, <paramref name="w"/> are
    /// the per-global-index observed value, tagged fixed value (unweighted) and raw weight (for
    /// the effective-count denominator SCH.CalculeMeanEffectifData — the back-reconstructed sigmas must never
    /// enter it). <paramref name="dofFactor"/> scales the full model
    /// covariance only (de.df, the weight-effective df = currentDf / e0); the reduced matrices carry factor one.
    /// </summary>
    HacEstimate Estimate(double[][] jByParam, bool[] active, Pelrenia.Math.Matrix.iMatrix activeInverse,
        IReadOnlyList<double> y, IReadOnlyList<double> yc, IReadOnlyList<double> w,
        IReadOnlyList<int> segmentLengths, double dofFactor);
}
