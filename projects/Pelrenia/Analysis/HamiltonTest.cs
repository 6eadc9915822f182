/*
 * Applies Hamilton's R-factor ratio test to decide whether a refinement with more parameters fits
 * significantly better than a simpler one on the same data. ModelSummary carries each run's Rwp,
 * parameter count, point and reflection counts and the residual's serial correlation. Compare
 * picks the observation count from the complex run and checks the preconditions in a fixed order.
 * It then either returns a refusal with NaN statistics or computes the critical ratio, F and
 * p-value from the F distribution.
 */
using BaseLibrary.Math;

namespace Pelrenia.Analysis;

public sealed record ModelSummary(
    double Rwp,
    int ParameterCount,
    int Points,
    string DataFingerprint,
    int Reflections = 0,
    double SerialRho = double.NaN);

public sealed record ModelComparison(
    double RRatio,
    double RCritical,
    double F,
    double PValue,
    int AddedParameters,
    double DegreesOfFreedom,
    double Alpha,
    double ObservationsUsed,
    ObservationCount Observations,
    bool ComplexIsBetter,
    string Caveat,
    string? Refusal);

public sealed class HamiltonTest : IModelComparer
{
    public const string PowderCaveat =
        "Hamilton's test assumes independent observations. Powder points are serially " +
        "correlated, so counting points overstates the observations and lets almost any " +
        "extra parameter pass. Prefer the effective or reflection count, and judge the " +
        "result together with Rbragg, the bond valence sums and the physical sense of the model.";

    public ModelComparison Compare(ModelSummary simple, ModelSummary complex, double alpha = 0.05,
        ObservationCount observations = ObservationCount.Points)
    {
        ArgumentNullException.ThrowIfNull(simple);
        ArgumentNullException.ThrowIfNull(complex);
        int added = complex.ParameterCount - simple.ParameterCount;
        double observed;
        switch (observations)
        {
            case ObservationCount.Effective:
                // The point count is shrunk by (1 − ρ)/(1 + ρ), with ρ clamped to [0, 0.99]. So
                // 5000 points at ρ = 0.9 count as about 263, a negative ρ counts as 0 and keeps
                // all points, and the clamp bounds the count below at about N/199.
                observed = double.IsFinite(complex.SerialRho)
                    ? complex.Points * (1.0 - Clamp(complex.SerialRho)) / (1.0 + Clamp(complex.SerialRho))
                    : double.NaN;
                break;
            case ObservationCount.Reflections:
                observed = complex.Reflections;
                break;
            default:
                observed = complex.Points;
                break;
        }

        double df = observed - complex.ParameterCount;
        double ratio = complex.Rwp > 0 ? simple.Rwp / complex.Rwp : double.NaN;

        string? refusal = null;
        // Checks run in order, and only the first failing one becomes the refusal.
        if (!string.Equals(simple.DataFingerprint, complex.DataFingerprint, StringComparison.Ordinal) ||
            simple.Points != complex.Points)
        {
            refusal = "The two runs do not use the same data or range, so their R factors cannot be compared.";
        }
        else if (added <= 0)
        {
            refusal = "The complex model must have more refined parameters than the simple one. For models with the same number of parameters, compare Rwp, Rbragg and the bond valence sums side by side.";
        }
        else if (!(alpha > 0 && alpha < 1))
        {
            refusal = "The significance level must be between 0 and 1.";
        }
        else if (double.IsNaN(observed) || !(df > 0))
        {
            refusal = observations == ObservationCount.Effective && double.IsNaN(observed)
                ? "The effective observation count needs the serial correlation of the residual."
                : "There are not more observations than parameters.";
        }
        else if (double.IsNaN(ratio))
        {
            refusal = "The Rwp of the complex model is not positive.";
        }

        if (refusal is not null)
        {
            return new ModelComparison(ratio, double.NaN, double.NaN, double.NaN, added, df, alpha, observed,
                observations, false, PowderCaveat, refusal);
        }

        // This is Hamilton's critical ratio sqrt(b·F/(n − m) + 1), with b the added parameters and
        // n − m the degrees of freedom of the complex model.
        double fCritical = Distributions.FInverseCumulative(added, df, 1.0 - alpha);
        double rCritical = System.Math.Sqrt((added * fCritical) / df + 1.0);
        // The observed ratio is turned back into an F statistic. Rwp 10 against 9.5 gives ratio
        // 1.0526, and with df 243 and 3 added parameters F ≈ 0.108 × 243 / 3 ≈ 8.75. A ratio at or
        // below 1 gives p = 1.
        double fObserved = (ratio * ratio - 1.0) * df / added;
        double pValue = fObserved > 0 ? 1.0 - Distributions.FCumulative(added, df, fObserved) : 1.0;
        return new ModelComparison(ratio, rCritical, fObserved, pValue, added, df, alpha, observed,
            observations, ratio > rCritical, PowderCaveat, null);
    }

    private static double Clamp(double rho) => System.Math.Clamp(rho, 0.0, 0.99);
}
