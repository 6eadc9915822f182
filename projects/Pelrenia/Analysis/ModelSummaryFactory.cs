using System.Linq;
using System.Security.Cryptography;
using Pelrenia.Results;

namespace Pelrenia.Analysis;

/// <summary>
/// Builds the model summary of a fitted run from what the GUI already holds
/// after a run: the results view model, and the chart arrays as the drawing
/// floor took them over — the same arrays the pattern buttons export.
/// </summary>
public static class ModelSummaryFactory
{
    public static string DataFingerprint(PelreniaChartData? chart)
    {
        // Empty for a missing chart, so two missing charts share the same fingerprint.
        if (chart == null) return string.Empty;
        using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        foreach (var tensor in new[] { chart.X, chart.Y })
        {
            foreach (var series in tensor ?? Array.Empty<double[][]>())
            {
                foreach (var pattern in series ?? Array.Empty<double[]>())
                {
                    foreach (var value in pattern ?? Array.Empty<double>())
                    {
                        // Hashes the raw bit pattern of each value, so 0.0 and -0.0 differ and the
                        // fingerprint depends on exact bits; null series or patterns add nothing.
                        hash.AppendData(BitConverter.GetBytes(BitConverter.DoubleToInt64Bits(value)));
                    }
                }
            }
        }
        return Convert.ToHexString(hash.GetHashAndReset());
    }

    public static int RefinedParameterCount(ResultsMain? results)
    {
        // Counts only variables flagged Fit; a missing list counts as zero.
        return results?.Variables?.Count(v => v != null && v.Fit) ?? 0;
    }

    public static ModelSummary Summary(ResultsMain? results, PelreniaChartData? chart, int refinedParameters, double serialRho)
    {
        // Sums reflections over every experimental and phase, treating missing lists as empty.
        var reflections = results?.Experimentals?.Sum(e => e.Phases?.Sum(p => p?.Reflections?.Count ?? 0) ?? 0) ?? 0;
        return new ModelSummary(
            results?.Rwp ?? double.NaN,
            refinedParameters,
            results?.TotalPoints ?? 0,
            DataFingerprint(chart),
            reflections,
            serialRho);
    }
}
