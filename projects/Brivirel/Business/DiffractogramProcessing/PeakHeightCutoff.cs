namespace Brivirel.Business.DiffractogramProcessing;

/// <summary>
/// Peak-height threshold shared by the peak list and the Search/Match noise line:
/// a peak whose raw intensity is below <see cref="SearchMatchFraction"/> of the strongest peak
/// (peak height/intensity), across all files, is ignored.
/// </summary>
public static class PeakHeightCutoff
{
    /// <summary>1% of the strongest peak.</summary>
    public const double SearchMatchFraction = 0.01;

    /// <summary>Strongest peak height (highest local maximum) across all files, or NaN when there are no non-NaN heights.</summary>
    public static double GlobalMaximum(IEnumerable<double[]?> heightsPerFile)
    {
        // NaN means no height has been seen yet. It stays NaN when every array is null, empty or
        // all-NaN.
        double max = double.NaN;
        foreach (var heights in heightsPerFile)
        {
            if (heights == null) continue;
            foreach (double h in heights)
                if (!double.IsNaN(h) && (double.IsNaN(max) || h > max)) max = h;
        }
        return max;
    }

    /// <summary>
    /// Indices of the peaks whose height is strictly below <paramref name="fraction"/> of the global
    /// maximum (peak height below, e.g., 1% of the max peak intensity).
    /// None when <paramref name="globalMax"/> is NaN or not positive.
    /// </summary>
    public static int[] IndicesBelowFraction(double[] heights, double globalMax, double fraction)
    {
        // With no usable maximum, nothing is dropped.
        if (heights == null || heights.Length == 0 || double.IsNaN(globalMax) || globalMax <= 0)
            return Array.Empty<int>();
        double threshold = fraction * globalMax;
        var below = new List<int>();
        for (int i = 0; i < heights.Length; i++)
            if (heights[i] < threshold) below.Add(i);
        return below.ToArray();
    }
}
