namespace Pelrenia.Objects;

/// <summary>
/// Convergence-policy rules: the cycle best-track and the per-parameter shift test.
/// </summary>
public static class ConvergencePolicy
{
    /// <summary>Per-parameter relative-shift limit for convergence.</summary>
    public const double ShiftLimit = 1e-2;

    /// <summary>Gradient limit used with the shift test for convergence.</summary>
    public const double GradientLimit = 1e-2;

    /// <summary>
    /// Standard deviation used for the per-parameter shift normalisation: the last
    /// FULL-Jacobian pass's standard deviation when the current pass is not from a
    /// full Jacobian; falls back to the current standard deviation when no full
    /// Jacobian pass exists yet.
    /// </summary>
    public static double ShiftEsd(double passEsd, bool passEsdFromFullJacobian, double? lastFullPassEsd)
        => passEsdFromFullJacobian || lastFullPassEsd is null ? passEsd : lastFullPassEsd.Value;

    /// <summary>Normalised shift of one parameter (zero ESD falls back to a unit ESD).</summary>
    public static double Shift(double delta, double esd)
        => System.Math.Abs(delta / (esd == 0.0 ? 1.0 : esd));

    /// <summary>True when either shift or gradient norm has fallen below its limit.</summary>
    public static bool IsConverged(double shiftMax, double bMax)
        => shiftMax < ShiftLimit || bMax < GradientLimit;

    /// <summary>
    /// The last cycle is the best restore point when it is also the best-chi2 cycle or
    /// when chi2 equals the best chi2.
    /// </summary>
    public static bool LastCycleIsBest(int bestCycle, int countCycle, double chi2, double bestChi2)
        => bestCycle == countCycle || chi2 == bestChi2;
}
