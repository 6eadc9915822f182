using System;
using System.Collections.Generic;
using System.Linq;
using Pelrenia;
using Pelrenia.Analysis;
using Brivirel.Models.Results;
using Pelrenia.Results;

namespace Brivirel.ViewModels.Results;

/// <summary>
///     One input of the run analysis: what is produced per file load (the
///     results, chart, point errors, divergence and declared phases); the
///     analysis is assembled by <see cref="RunAnalysisBuilder" />. The chart
///     may be null (no summary dependent on chart geometry).
/// </summary>
public sealed record RunAnalysisInput(
    ResultsMain Results,
    PelreniaChartData Chart,
    double[][][] Errors,
    bool Diverged,
    IReadOnlyList<DeclaredPhase> Declared = null);

/// <summary>
///     The view model's ONE session analysis: goodness of fit, serial
///     caveat, the stored model summary and the plausibility
///     findings - computed once, exposed next to Results and the chart
///     of a run, and RENDERED by the UI.
///     Immutable value over Pelrenia's values.
/// </summary>
public sealed record RunAnalysis(
    double Gof,
    bool Diverged,
    EsdCorrection EsdCorrection,
    IReadOnlyList<PlausibilityFinding> Findings,
    ModelSummary Summary,
    int RefinedParameters,
    bool HasRobustEsd = false,
    string RobustEsdMethod = "")
{
    /// <summary>
    ///     Whether the run carried a usable robust covariance, so that the
    ///     displayed esds of the model summary are the corrected ones
    ///     (<see cref="ModelSummary" />) rather than the plain
    ///     least-squares values.
    /// </summary>
    public bool HasEsdCorrection
    {
        get
        {
            return HasRobustEsd;
        }
    }

    /// <summary>
    ///     The fingerprint of the MODEL this analysis is about, as given by
    ///     the model summary, so that the compare tab can say whether the
    ///     programs in it are about the same model.
    /// </summary>
    public string DataFingerprint
    {
        get
        {
            return Summary.DataFingerprint;
        }
    }

    /// <summary>
    ///     The plausibility findings whose subject is exactly the given one.
    ///     Empty list when there are none.
    /// </summary>
    public IReadOnlyList<PlausibilityFinding> ForSubject(
        string subject)
    {
        // Comparison is ordinal and exact. A null subject matches only a null argument.
        return [.. Findings
            .Where(f => string.Equals(
                f.Subject,
                subject,
                StringComparison.Ordinal))];
    }

    /// <summary>
    ///     The plausibility findings that concern a phase: its own subject
    ///     and the subjects of its sites (<c>label/site</c>). Findings whose
    ///     subject is another phase, the instrument or the whole model are
    ///     excluded.
    /// </summary>
    public IReadOnlyList<PlausibilityFinding> ForPhase(
        string phaseLabel)
    {
        // The "/" separator stops a label such as "A" from matching subjects of phase "AB".
        // Findings with a null subject are always excluded.
        return [.. Findings
            .Where(f => f.Subject != null && (
                   string.Equals(f.Subject, phaseLabel, StringComparison.Ordinal)
                || f.Subject.StartsWith(
                    phaseLabel + "/",
                    StringComparison.Ordinal)))];
    }

    /// <summary>
    ///     The one honest reading of the esds of this analysis: corrected
    ///     from the robust covariance of the run, or with a note that no
    ///     joint covariance is present.
    /// </summary>
    public string EsdReading
    {
        get
        {
            if (!HasEsdCorrection)
            {
                // When there is no robust esd, RobustEsdMethod is ignored, even if it is set.
                return "No joint covariance in this run: esd not corrected.";
            }

            return "Corrected esd from the robust covariance: "
                   + RobustEsdMethod
                   + ".";
        }
    }
}

/// <summary>
///     One plausibility finding in the view model: the parcel of
///     presentation that the UI binds - severity glyph, its level and the
///     finding's prose.
/// </summary>
public sealed record PlausibilityItem(
    string Severity,
    string Code,
    string Subject,
    string Message,
    string Hint,
    string ThresholdText,
    string ValueText)
{
    public string Severity { get; } = Severity;

    public string Code { get; } = Code;

    /// <summary>
    ///     Glyph of the severity: "!" for an error, "?" for anything else.
    /// </summary>
    public string Glyph
    {
        get
        {
            // The comparison is case-sensitive, so "Error" or "warning" both give "?".
            return Severity == "error"
                ? "!"
                : "?";
        }
    }

    /// <summary>The severity level (colour-free).</summary>
    public SeverityLevel Level
    {
        get
        {
            return SeverityLevels.FromGlyph(
                Glyph);
        }
    }

    public static PlausibilityItem From(
        PlausibilityFinding finding)
    {
        // A null subject becomes an empty string so that bindings never receive null. Threshold
        // and value are turned into text here, once.
        return new PlausibilityItem(
            finding.Severity,
            finding.Code,
            finding.Subject ?? string.Empty,
            finding.Message,
            finding.Hint,
            Number(finding.Threshold),
            Number(finding.Value));
    }

    /// <summary>
    ///     Threshold/value as display text: invariant G4 (never a culture's
    ///     decimal comma), empty when absent or not finite.
    /// </summary>
    private static string Number(
        double? value)
    {
        // For example, 0.0123456 becomes "0.01235" and 12345.6 becomes "1.235E+04". NaN, infinity
        // and null all give an empty string.
        return value is double number && double.IsFinite(number)
            ? number.ToString(
                "G4",
                System.Globalization.CultureInfo.InvariantCulture)
            : string.Empty;
    }
}

/// <summary>
///     Assembling a <see cref="RunAnalysis" /> from what the UI layer holds:
///     the serial factor of the first experiment, the point analysis and the
///     stored-model summary, all in one place.
/// </summary>
internal static class RunAnalysisBuilder
{
    /// <summary>
    ///     Assembles the analysis. The serial caveat and the correction stay
    ///     descriptive; the robust esd method is carried exactly when the
    ///     results have robust esds (<see cref="RunAnalysis.HasEsdCorrection" />).
    /// </summary>
    internal static RunAnalysis Build(
        RunAnalysisInput input,
        IPlausibilityChecker plausibility,
        IEsdCorrection esdCorrection)
    {
        // The input must not be null. Its Results is then dereferenced without a check, so it must
        // not be null either.
        ArgumentNullException.ThrowIfNull(input);
        ArgumentNullException.ThrowIfNull(plausibility);
        ArgumentNullException.ThrowIfNull(esdCorrection);

        // Goodness of fit from the file's chi2 (gof = sqrt chi2).
        double gof = double.IsNaN(input.Results.Chi2)
                     || input.Results.Chi2 < 0
            ? double.NaN
            : System.Math.Sqrt(input.Results.Chi2);

        // Serial caveat from the first experiment, in observation order.
        EsdCorrection correction =
            Correction(input, esdCorrection);

        // Plausibility over the model and the run in one call.
        IReadOnlyList<PlausibilityFinding> findings =
            plausibility.Check(new PlausibilityInput(
                input.Results,
                input.Diverged,
                input.Results.Chi2,
                input.Declared));

        // Stored-model summary with the count of refined parameters and
        // the serial rho of the correction.
        int refined =
            ModelSummaryFactory.RefinedParameterCount(input.Results);
        // A chart with no X data is passed as null. When no correction exists, rho is NaN.
        ModelSummary summary = ModelSummaryFactory.Summary(
            input.Results,
            Usable(input.Chart),
            refined,
            correction?.Rho ?? double.NaN);

        // The robust esd method travels only when the run has robust esds.
        return new RunAnalysis(
            gof,
            input.Diverged,
            correction,
            findings,
            summary,
            refined,
            input.Results.HasRobustEsd,
            input.Results.HasRobustEsd
                ? input.Results.RobustEsdMethod ?? string.Empty
                : string.Empty);
    }

    /// <summary>
    /// A chart counts as usable only if it has at least one experiment entry in X. Inner arrays are
    /// not checked here.
    /// </summary>
    private static PelreniaChartData? Usable(
        PelreniaChartData chart)
    {
        return chart != null
               && chart.X != null
               && chart.X.Length > 0
            ? chart
            : null;
    }

    /// <summary>
    ///     Serial caveat and correction site: the delivered Durbin-Watson
    ///     serial factor of the first experiment first, otherwise the
    ///     residuals correlation on the first experiment's points of the
    ///     chart - an ESD OPINION, never a value into the results file.
    ///     Observation order preserved.
    /// </summary>
    private static EsdCorrection Correction(
        RunAnalysisInput input,
        IEsdCorrection esdCorrection)
    {
        // A delivered serial factor has priority over recomputing from the chart. Only a finite
        // factor is accepted; NaN or infinity falls through to the residual path.
        if (input.Results.Experimentals is { } experimentals
            && experimentals.Count > 0
            && experimentals[0] is { } first
            && double.IsFinite(first.SerialFactor))
        {
            return new EsdCorrection(
                first.DurbinWatson,
                first.SerialRho,
                first.SerialFactor,
                "AR(1) from Durbin-Watson (not the exact Berar-Lelann expression)",
                first.SerialPoints);
        }

        PelreniaChartData? chart = Usable(input.Chart);

        if (chart == null
            || chart.Yc == null
            || chart.Yc.Length == 0)
        {
            // Without calculated values there are no residuals, so there is no correction and the
            // summary's rho becomes NaN.
            return null;
        }

        List<double> ordered =
            new List<double>();

        List<double> observed =
            new List<double>();

        List<double> calculated =
            new List<double>();

        List<double> sigma =
            new List<double>();

        bool hasSigma = false;

        // Walk the segments of the first experiment in observation order.
        for (int j = 0; j < chart.X[0]?.Length; j++)
        {
            // X[0] is assumed non-null for each segment index j taken from its length. Segments
            // with a missing y or calc array are skipped rather than failing.
            double[] x = chart.X[0][j];
            double[] y = chart.Y?[0]?[j];
            double[] calc = chart.Yc[0]?[j];

            // Only the first experiment's error matrix is used, to match X[0]. A missing matrix or
            // segment row gives a sigma of 0 for those points.
            double[][] syMatrix = input.Errors is { Length: > 0 }
                ? input.Errors[0]
                : null;

            double[] sy = syMatrix != null
                && j < syMatrix.Length
                ? syMatrix[j]
                : null;

            if (x == null || y == null || calc == null)
            {
                continue;
            }

            // Only the points present in all three arrays.
            for (int k = 0; k < x.Length && k < y.Length && k < calc.Length; k++)
            {
                ordered.Add(x[k]);
                observed.Add(y[k]);
                calculated.Add(calc[k]);

                double sigmaPoint = sy != null && k < sy.Length
                    ? sy[k]
                    : 0d;

                sigma.Add(sigmaPoint);
                // A sigma array is passed only if at least one point has a positive sigma. If
                // every value is 0, the correction is computed unweighted with null.
                hasSigma |= sigmaPoint > 0d;
            }
        }

        // Fewer than two points cannot give a serial correlation, so no correction is returned.
        if (ordered.Count < 2)
        {
            return null;
        }

        EsdCorrection result =
            esdCorrection.FromResiduals(
                ordered.ToArray(),
                observed.ToArray(),
                calculated.ToArray(),
                hasSigma
                    ? sigma.ToArray()
                    : null);

        // A non-finite factor from the correction service is discarded as null rather than
        // displayed.
        return double.IsFinite(
            result.Factor)
            ? result
            : null;
    }
}
