using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Pelrenia.Math.Matrix;

namespace Pelrenia.Objects;

/// <summary>
/// <para>
/// Computes a heteroskedasticity- and autocorrelation-consistent (HAC) covariance estimate
/// for the parameters of a fit with coloured residuals.
/// </para>
/// <para>
/// For every active parameter a series is formed from the weighted residuals and the
/// Jacobian rows of the active parameters, combined through the supplied inverse:
/// <code>v[p] = W (y - yc) .* (sum over active q of Inv[p,q] J[q])</code>
/// The covariance of two active parameters is the product of one series, smoothed with the
/// truncated Bartlett kernel, with the other, scaled by the residual variance factor.
/// </para>
/// <para>
/// The kernel bandwidth is chosen data-adaptively after Andrews (1991) for the Bartlett
/// kernel, <c>B = round(1.1447 * (alpha * T)^(1/3))</c>, with <c>alpha</c> estimated
/// from the lag-one autocorrelation of each parameter's series.  Inactive parameters only
/// receive a variance on the diagonal, from their own Jacobian row.
/// </para>
/// </summary>
public sealed class HacCovarianceEstimator : IHacCovarianceEstimator
{
    /// <summary>Clamp for the lag-one autocorrelation, keeping <c>alpha</c> finite.</summary>
    public const double MaxAbsRho = 0.99;
    /// <summary>
    /// Andrews' (1991) constant of the data-driven bandwidth for the Bartlett kernel.
    /// </summary>
    public const double AndrewsBartlettConstant = 1.1447;

    /// <summary>
    /// HAC covariance of the coloured fit over the configured cycles.
    /// </summary>
    /// <param name="jByParam">
    /// Parameter Jacobian, one row per parameter spanning all data points.
    /// </param>
    /// <param name="active">Which rows are active.</param>
    /// <param name="activeInverse">
    /// Inverse of the information matrix; only the entries between active parameters are read.
    /// </param>
    /// <param name="y">Observed data.</param>
    /// <param name="yc">Calculated data.</param>
    /// <param name="w">Weights, <c>1/Var</c>.</param>
    /// <param name="segmentLengths">Data points per cycle; segments concatenate in order.</param>
    /// <param name="dofFactor">Residual variance normalisation applied to every entry.</param>
    public HacEstimate Estimate(
        double[][] jByParam,
        bool[] active,
        iMatrix activeInverse,
        IReadOnlyList<double> y,
        IReadOnlyList<double> yc,
        IReadOnlyList<double> w,
        IReadOnlyList<int> segmentLengths,
        double dofFactor)
    {
        ArgumentNullException.ThrowIfNull(jByParam);
        ArgumentNullException.ThrowIfNull(active);
        ArgumentNullException.ThrowIfNull(activeInverse);
        ArgumentNullException.ThrowIfNull(segmentLengths);
        int NumPars = jByParam.Length;
        int NData = y.Count;
        if (active.Length != NumPars)
            throw new ArgumentException("The active mask must have one entry per parameter.", nameof(active));

        long TotalPoints = 0;
        int Longest = 0;
        for (int i = 0; i < segmentLengths.Count; i++)
        {
            // A negative length would shift the offsets of every later segment, so it is rejected
            // before any sums are formed.
            if (segmentLengths[i] < 0)
                throw new ArgumentException("Segment lengths cannot be negative.", nameof(segmentLengths));
            TotalPoints += segmentLengths[i];
            Longest = System.Math.Max(Longest, segmentLengths[i]);
        }
        // Segments must add up to y.Count exactly, because both the bandwidth estimate and Smooth
        // walk the data by segment offsets.
        if (TotalPoints != NData)
            throw new ArgumentException("The segments must cover the data vector exactly.", nameof(segmentLengths));

        double[] Residual = new double[NData];
        for (int i = 0; i < NData; i++)
            Residual[i] = w[i] * (y[i] - yc[i]);

        // An empty mask gives NumAct 0; both parallel loops then do no work and only the inactive
        // diagonal is filled.
        int[] Act = Enumerable.Range(0, NumPars).Where(k => active[k]).ToArray();
        int NumAct = Act.Length;

        // Series of each active parameter: the active Jacobian rows combined through the
        // inverse, multiplied point by point with the weighted residuals.
        double[][] v = new double[NumAct][];

        // Each task writes only its own slot of v and only reads the inputs, so the tasks share no
        // writes.
        Parallel.For(0, NumAct, pIndex =>
        {
            double[] u = new double[NData];
            for (int pIndex2 = 0; pIndex2 < NumAct; pIndex2++)
            {
                double coeff = activeInverse[Act[pIndex], Act[pIndex2]];
                // Skipping zero coefficients saves a full pass over the data, and since adding
                // zero times a finite value changes nothing, the result stays the same for those
                // rows.
                if (coeff == 0.0)
                    continue;
                double[] column = jByParam[Act[pIndex2]];
                for (int k = 0; k < NData; k++)
                    u[k] += coeff * column[k];
            }
            for (int k = 0; k < NData; k++)
                u[k] *= Residual[k];
            v[pIndex] = u;
        });

        // One bandwidth for the whole covariance matrix, chosen from these series.
        (int bandwidth, double alpha, int seriesPoints) = Bandwidth(v, segmentLengths, Longest);

        double[][] covariance = new double[NumPars][];
        for (int pIndex = 0; pIndex < NumPars; pIndex++)
            covariance[pIndex] = new double[NumPars];

        // Parallel over the row parameter: each task owns exactly one row of the matrix,
        // so the writes never overlap.
        Parallel.For(0, NumAct, rowIndex =>
        {
            double[] smoothed = new double[NData];
            // Only the row series is smoothed, so entry (p,q) and entry (q,p) can differ by
            // rounding; the block is symmetrised below.
            Smooth(v[rowIndex], segmentLengths, bandwidth, smoothed);
            double[] row = covariance[Act[rowIndex]];
            for (int pIndex2 = 0; pIndex2 < NumAct; pIndex2++)
            {
                double[] other = v[pIndex2];
                double sum = 0.0;
                for (int k = 0; k < NData; k++)
                    sum += smoothed[k] * other[k];
                row[Act[pIndex2]] = sum * dofFactor;
            }
        });

        // Symmetrise the active block.
        for (int rowIndex = 0; rowIndex < NumAct; rowIndex++)
        {
            for (int colIndex = rowIndex + 1; colIndex < NumAct; colIndex++)
            {
                double avg = 0.5 * (covariance[Act[rowIndex]][Act[colIndex]] + covariance[Act[colIndex]][Act[rowIndex]]);
                covariance[Act[rowIndex]][Act[colIndex]] = avg;
                covariance[Act[colIndex]][Act[rowIndex]] = avg;
            }
        }

        double[] inactiveVariance = new double[NumPars];
        // The pc and smoothedPc buffers are shared across the loop; this is possible because the
        // loop runs sequentially.
        double[] pc = new double[NData];
        double[] smoothedPc = new double[NData];
        for (int p = 0; p < NumPars; p++)
        {
            // Active parameters keep NaN here, because their variance is stored in the active
            // block of the covariance matrix.
            inactiveVariance[p] = double.NaN;
            if (active[p])
                continue;

            double[] column = jByParam[p];
            // An inactive parameter gets a variance from its own column only.  A column
            // whose weighted squared norm is null stays NaN.
            double pp = 0.0;
            for (int k = 0; k < NData; k++)
                pp += w[k] * column[k] * column[k];
            // The pp value divides pc below, so a column counted as null is skipped instead of
            // being divided by a value near zero.
            if (NullColumn.IsNull(pp))
                continue;

            for (int k = 0; k < NData; k++)
                pc[k] = Residual[k] * column[k] / pp;

            Smooth(pc, segmentLengths, bandwidth, smoothedPc);
            double variance = 0.0;
            for (int i = 0; i < NData; i++)
                variance += smoothedPc[i] * pc[i];
            // Same normalisation as the active block.
            inactiveVariance[p] = variance * dofFactor;
            covariance[p][p] = inactiveVariance[p];
        }

        return new HacEstimate(covariance, inactiveVariance, bandwidth, alpha, seriesPoints, segmentLengths.Count);
    }

    /// <summary>
    /// The data-driven bandwidth of Andrews (1991) for the Bartlett kernel, shared by every
    /// block of the covariance matrix.
    /// </summary>
    /// <remarks>
    /// The lag-one autocorrelation of each series is taken within segments only; series whose
    /// autocorrelation is undefined are skipped.  Only segments with at least two points count
    /// towards the number of series points.
    /// </remarks>
    internal static (int Bandwidth, double Alpha, int SeriesPoints) Bandwidth(
        IReadOnlyList<double[]> series,
        IReadOnlyList<int> segmentLengths,
        int longest)
    {
        int SeriesPoints = 0;
        for (int i = 0; i < segmentLengths.Count; i++)
            if (segmentLengths[i] >= 2)
                SeriesPoints += segmentLengths[i];

        List<double> rhos = new List<double>(series.Count);
        foreach (double[] SeriesRow in series)
        {
            double Numerator = 0.0;
            double Denominator = 0.0;
            // Offset advances over every segment, so each lag-one pair lies inside one segment and
            // a one-point or empty segment adds no pair.
            int Offset = 0;
            for (int i = 0; i < segmentLengths.Count; i++)
            {
                int L = segmentLengths[i];
                for (int t = Offset + 1; t < Offset + L; t++)
                {
                    Numerator += SeriesRow[t] * SeriesRow[t - 1];
                    Denominator += SeriesRow[t - 1] * SeriesRow[t - 1];
                }
                Offset += L;
            }
            // A series that is zero at every lagged point gives a zero denominator and is dropped
            // instead of giving NaN or infinity.
            if (Denominator > 0.0 && double.IsFinite(Numerator / Denominator))
                rhos.Add(System.Math.Clamp(Numerator / Denominator, -MaxAbsRho, MaxAbsRho));
        }

        // With no usable series, alpha is NaN and BandwidthFromAlpha falls back to a bandwidth of
        // 1, which makes Smooth copy the series unchanged.
        double Alpha = AlphaFromRhos(rhos);
        int Bandwidth = BandwidthFromAlpha(Alpha, SeriesPoints, longest);
        return (Bandwidth, Alpha, SeriesPoints);
    }

    /// <summary>
    /// Andrews' (1991) AR(1) plug-in constant for the Bartlett kernel,
    /// <code>alpha = sum[4 rho_i^2 / ((1 - rho_i)^6 (1 + rho_i)^2)] / sum[1 / (1 - rho_i)^4]</code>;
    /// <c>NaN</c> when no autocorrelation is given.
    /// </summary>
    internal static double AlphaFromRhos(IReadOnlyList<double> rhos)
    {
        if (rhos.Count == 0)
            return double.NaN;

        // All rho_i are finite, so both terms are bounded for |rho_i| <= MaxAbsRho.
        double Numerator = 0.0, Denominator = 0.0;
        foreach (double rho in rhos)
        {
            double denominator = 1.0 - rho;
            Numerator += 4.0 * rho * rho / (System.Math.Pow(denominator, 6.0) * (1.0 + rho) * (1.0 + rho));
            Denominator += 1.0 / System.Math.Pow(denominator, 4.0);
        }
        return Numerator / Denominator;
    }

    /// <summary>
    /// Andrews' (1991) bandwidth <code>B = round(1.1447 * (alpha * T)^(1/3))</code>,
    /// clamped to the range from 1 to the longest segment; 1 when <paramref name="alpha"/>
    /// is not a positive finite number or there are no series points.
    /// </summary>
    internal static int BandwidthFromAlpha(double alpha, int seriesPoints, int longest)
    {
        if (!double.IsFinite(alpha) || alpha <= 0.0 || seriesPoints <= 0)
            return 1;
        // Example: alpha 0.5 over 1000 points gives 1.1447 * cbrt(500), about 9.09, so B is 9,
        // unless the longest segment is shorter than 9.
        return System.Math.Clamp((int)System.Math.Round(AndrewsBartlettConstant * System.Math.Cbrt(alpha * seriesPoints), MidpointRounding.AwayFromZero), 1, System.Math.Max(1, longest));
    }

    /// <summary>
    /// Smooths one series with the truncated Bartlett kernel, weights <c>1 - |k|/B</c> for
    /// <c>|k| &lt; B</c>, restarted at every segment boundary: the window is clipped at the
    /// segment ends.
    /// </summary>
    /// <remarks>
    /// The kernel sum is evaluated from a prefix sum and a running sum of window sums, one
    /// O(n) pass per segment.
    /// </remarks>
    /// <param name="x">Series, concatenated segments in order.</param>
    /// <param name="segmentLengths">Length of each segment; only the total must match <paramref name="x"/>.</param>
    /// <param name="bandwidth">Kernel bandwidth B; 1 or less copies the series.</param>
    /// <param name="result">Smoothed series, same layout.</param>
    internal static void Smooth(ReadOnlySpan<double> x, IReadOnlyList<int> segmentLengths, int bandwidth, Span<double> result)
    {
        if (bandwidth <= 1)
        {
            x.CopyTo(result);
            return;
        }

        int Offset = 0;
        double[] prefix = [];
        double[] smoothedRun = [];
        for (int i = 0; i < segmentLengths.Count; i++)
        {
            int L = segmentLengths[i];
            // An empty segment has no points and does not move Offset, so it is skipped.
            if (L == 0)
                continue;
            // The work buffers are reused between segments and grow only when a longer segment
            // needs more room.
            if (prefix.Length < L + 1)
                prefix = new double[L + 1];
            if (smoothedRun.Length < L + bandwidth)
                smoothedRun = new double[L + bandwidth];

            ReadOnlySpan<double> run = x.Slice(Offset, L);
            prefix[0] = 0.0;
            for (int k = 0; k < L; k++)
                prefix[k + 1] = prefix[k] + run[k];

            // Running sum of the width-B window sums, clipped to the segment, over the
            // L + B - 1 window positions that overlap it.
            int KernelLength = L + bandwidth - 1;
            double runningSum = 0.0;
            smoothedRun[0] = 0.0;
            // Window j covers segment indices j-B+1 to j, clipped to [0, L); the first B-1 windows
            // stick out to the left and the last B-1 to the right.
            for (int j = 0; j < KernelLength; j++)
            {
                int KernelIndex = j - (bandwidth - 1);
                double segmentSum =
                    prefix[System.Math.Min(KernelIndex + bandwidth, L)] - prefix[System.Math.Max(KernelIndex, 0)];
                runningSum += segmentSum;
                smoothedRun[j + 1] = runningSum;
            }
            // B consecutive window sums, divided by B, give the Bartlett-weighted sum.
            double inverseBandwidth = 1.0 / bandwidth;
            // Each point lies in B consecutive window sums, so a neighbour at distance k is
            // counted B-|k| times; dividing by B gives the weights 1-|k|/B.
            for (int n = 0; n < L; n++)
                result[Offset + n] = (smoothedRun[n + bandwidth] - smoothedRun[n]) * inverseBandwidth;

            Offset += L;
        }
    }
}
