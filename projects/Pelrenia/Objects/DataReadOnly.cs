namespace Pelrenia.Objects;

/// <summary>
/// Read-only view of the observed values, the calculated values, the previously
/// calculated values and the weights.
/// </summary>
internal record DataReadOnly(
    IReadOnlyList<double> Y,
    IReadOnlyList<double> Yc,
    IReadOnlyList<double> YcOld,
    IReadOnlyList<double> W);

/// <summary>
/// Experimental data: the design values x, the observed values y, the weights w,
/// and the scale lambda.
/// </summary>
public record ExperimentalInfo(
    double[][] x,
    double[][] y,
    double[][] w,
    double lambda);
