/*
 * Declares residual analysis over x, observed and calculated arrays; errors and reflection
 * positions default to null, and wavelength defaults to NaN.
 */
namespace Pelrenia.Analysis;

public interface IResidualAnalyzer
{
    ResidualSummary Analyze(
        double[] x,
        double[] observed,
        double[] calculated,
        double[]? errors = null,
        IReadOnlyList<double>? reflectionPositions = null,
        double wavelength = double.NaN);
}
