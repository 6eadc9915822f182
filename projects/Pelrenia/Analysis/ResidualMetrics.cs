/*
 * Summarizes fit residuals between observed and calculated profiles. Each residual is divided by
 * its sigma, or by sqrt(max(1, |observed|)) when no positive sigma is given. From these weighted
 * residuals the code reports the Durbin-Watson statistic, the mean and the x position of the
 * largest absolute residual. Positive unweighted differences that form local maxima are reported
 * as unexplained peaks unless a reflection position lies nearby. DurbinWatsonBySegments computes
 * the statistic over several segments without linking neighbouring segments, and
 * ResidualAnalysisService exposes Analyze through the IResidualAnalyzer interface.
 */
namespace Pelrenia.Analysis;

using System;
using System.Collections.Generic;
using System.Linq;
using Pelrenia.Math;

public sealed record UnexplainedPeak(double TwoTheta, double? DSpacing, double RelativeIntensity);

public sealed record ResidualSummary(int Points, double DurbinWatson, double MeanNormalized, double WorstTwoTheta,
    IReadOnlyList<UnexplainedPeak> UnexplainedPeaks);

public static class ResidualAnalyzer
{
    /// <summary>
    /// Half-width, in x units, within which a reflection position counts as explaining a peak.
    /// </summary>
    public const double ExplainedWindow = 0.5;

    /// <summary>
    /// Minimum peak height as a fraction of the largest positive difference.
    /// </summary>
    public const double PeakThreshold = 0.05;

    /// <summary>
    /// Shared result for null inputs or fewer than two points, with NaN statistics and no peaks.
    /// </summary>
    private static readonly ResidualSummary Empty = new(0, double.NaN, double.NaN, double.NaN, Array.Empty<UnexplainedPeak>());

    public static double DurbinWatsonBySegments(
        double[][]? x,
        double[][]? observed,
        double[][]? calculated,
        double[][]? errors,
        out int points)
    {
        points = 0;

        if (x is null || observed is null || calculated is null)
        {
            return double.NaN;
        }

        var squaredDifferences = 0d;
        var squaredTotal = 0d;
        // True only until the first residual of the first non-null segment; that residual starts
        // the sum of squares without contributing a difference.
        var hasFirst = true;
        var segmentCount = System.Math.Min(x.Length, System.Math.Min(observed.Length, calculated.Length));

        for (var segment = 0; segment < segmentCount; segment++)
        {
            var xs = x[segment];
            var os = observed[segment];
            var cs = calculated[segment];

            if (xs is null || os is null || cs is null)
            {
                continue;
            }

            // Missing, short or non-positive sigma entries fall back per point, as in Analyze; for
            // example, observed 400 gives a divisor of 20 and observed 0.3 gives 1.
            var sigma = errors is not null && segment < errors.Length ? errors[segment] : null;
            var count = System.Math.Min(xs.Length, System.Math.Min(os.Length, cs.Length));
            var previous = 0d;

            for (var i = 0; i < count; i++)
            {
                var s = sigma is not null && sigma.Length > i && sigma[i] > 0 ? sigma[i] : System.Math.Sqrt(System.Math.Max(1, System.Math.Abs(os[i])));
                var value = (os[i] - cs[i]) / s;

                if (hasFirst)
                {
                    squaredTotal = value * value;
                    hasFirst = false;
                }
                else
                {
                    // Differences are taken only within a segment, because previous is reset per
                    // segment and i == 0 is skipped, so segment boundaries add nothing to the
                    // numerator.
                    if (i > 0)
                    {
                        var d = value - previous;
                        squaredDifferences += d * d;
                    }

                    squaredTotal += value * value;
                }

                previous = value;
            }

            // Each segment contributes the shortest of its three array lengths; null segments add
            // nothing.
            points += count;
        }

        // The result is NaN below two points or when all residuals are zero.
        return points < 2 || !(squaredTotal > 0) ? double.NaN : squaredDifferences / squaredTotal;
    }

    public static ResidualSummary Analyze(
        double[]? x,
        double[]? observed,
        double[]? calculated,
        double[]? errors = null,
        IReadOnlyList<double>? reflectionPositions = null,
        double wavelength = double.NaN)
    {
        if (x is null || observed is null || calculated is null)
        {
            return Empty;
        }

        // Arrays of different lengths are truncated to the shortest.
        var count = System.Math.Min(x.Length, System.Math.Min(observed.Length, calculated.Length));

        if (count < 2)
        {
            return Empty;
        }

        var normalized = new double[count];
        var sum = 0d;

        for (var i = 0; i < count; i++)
        {
            var s = errors is not null && errors.Length > i && errors[i] > 0 ? errors[i] : System.Math.Sqrt(System.Math.Max(1, System.Math.Abs(observed[i])));
            normalized[i] = (observed[i] - calculated[i]) / s;
            sum += normalized[i];
        }

        var mean = sum / count;
        var numerator = 0d;
        // The denominator covers all n squared residuals, while the numerator covers the n - 1
        // successive differences.
        var denominator = normalized[0] * normalized[0];

        for (var i = 1; i < count; i++)
        {
            var d = normalized[i] - normalized[i - 1];
            numerator += d * d;
            denominator += normalized[i] * normalized[i];
        }

        var durbinWatson = denominator > 0 ? numerator / denominator : double.NaN;

        var worst = 0;

        // Only a strictly larger value replaces the current index, so the first of equal maxima is
        // kept.
        for (var i = 1; i < count; i++)
        {
            if (System.Math.Abs(normalized[i]) > System.Math.Abs(normalized[worst]))
            {
                worst = i;
            }
        }

        return new ResidualSummary(
            count,
            durbinWatson,
            mean,
            x[worst],
            FindUnexplainedPeaks(x, observed, calculated, count, reflectionPositions, wavelength));
    }

    private static IReadOnlyList<UnexplainedPeak> FindUnexplainedPeaks(
        double[] x,
        double[] observed,
        double[] calculated,
        int count,
        IReadOnlyList<double>? reflections,
        double wavelength)
    {
        var difference = new double[count];
        var maximum = 0d;

        for (var i = 0; i < count; i++)
        {
            // Negative differences, where the model is above the data, are set to zero, so only
            // missing intensity can form peaks.
            difference[i] = System.Math.Max(0, observed[i] - calculated[i]);
            if (difference[i] > maximum)
            {
                maximum = difference[i];
            }
        }

        if (maximum <= 0)
        {
            return Array.Empty<UnexplainedPeak>();
        }

        var peaks = new List<UnexplainedPeak>();

        // The first and last points are never tested. A point counts as a peak when it is at least
        // as high as both neighbours, so a flat top can produce several adjacent entries.
        for (var i = 1; i < count - 1; i++)
        {
            if (difference[i] < difference[i - 1] || difference[i] < difference[i + 1])
            {
                continue;
            }

            var relative = difference[i] / maximum;

            if (relative < PeakThreshold || IsExplained(x[i], reflections))
            {
                continue;
            }

            // If the conversion returns NaN, for example when the default wavelength is NaN,
            // DSpacing is stored as null.
            var spacing = Pelrenia.Math.DiffractionMethods.CalculeDBraggOrNaN(x[i], wavelength);
            peaks.Add(new UnexplainedPeak(x[i], double.IsNaN(spacing) ? null : spacing, relative));
        }

        var result = new List<UnexplainedPeak>();
        // Strongest peaks come first; OrderByDescending is stable, so ties keep their order along
        // x.
        result.AddRange(peaks.OrderByDescending(p => p.RelativeIntensity));
        return result.AsReadOnly();
    }

    private static bool IsExplained(double twoTheta, IReadOnlyList<double>? reflections)
    {
        // Without reflection positions, no peak is treated as explained.
        if (reflections is null)
        {
            return false;
        }

        for (var i = 0; i < reflections.Count; i++)
        {
            if (System.Math.Abs(reflections[i] - twoTheta) <= ExplainedWindow)
            {
                return true;
            }
        }

        return false;
    }
}

/// <summary>
/// Instance wrapper that forwards every argument unchanged to the static analyzer.
/// </summary>
public sealed class ResidualAnalysisService : IResidualAnalyzer
{
    public ResidualSummary Analyze(
        double[] x,
        double[] observed,
        double[] calculated,
        double[]? errors = null,
        IReadOnlyList<double>? reflectionPositions = null,
        double wavelength = double.NaN)
    {
        return ResidualAnalyzer.Analyze(x, observed, calculated, errors, reflectionPositions, wavelength);
    }
}
