namespace Pelrenia.Math;

public static class Statistic
{
    /// <summary>
    /// The noise of a series, robust against its slow trends and its few outliers: the median absolute
    /// deviation of the first differences, scaled to a normal σ (MAD / 0.6745 / √2); 0 for fewer than two values.
    /// </summary>
    public static double EstimateSigma(double[] values)
    {
        if (values is null || values.Length < 2) return 0d;
        var differences = new double[values.Length - 1];
        for (int i = 1; i < values.Length; i++) differences[i - 1] = values[i] - values[i - 1];
        double median = Median(differences);
        for (int i = 0; i < differences.Length; i++) differences[i] = System.Math.Abs(differences[i] - median);
        return Median(differences) / 0.6745 / System.Math.Sqrt(2d);
    }

    private static double Median(double[] values)
    {
        double[] sorted = (double[])values.Clone();
        Array.Sort(sorted);
        int m = sorted.Length / 2;
        return sorted.Length % 2 == 1 ? sorted[m] : (sorted[m - 1] + sorted[m]) / 2d;
    }
}
