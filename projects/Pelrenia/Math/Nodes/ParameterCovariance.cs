namespace Pelrenia.Math.Nodes;

/// <summary>
/// The covariance block of the refined parameters of a least-squares pass: the parameter keys, the
/// columns that took part in the joint solve and their covariance, with the high-correlation
/// limit the run used.
/// </summary>
public sealed class ParameterCovariance(IReadOnlyList<int> keys, bool[] active, double[,] covariance, double highCorrelationLimit)
{
    /// <summary>The pool index of each parameter, in the order of the matrix rows.</summary>
    public IReadOnlyList<int> Keys { get; } = keys;

    /// <summary>Whether each parameter was in the joint solve (false: frozen in that pass, own variance only).</summary>
    public bool[] Active { get; } = active;

    public double[,] Covariance { get; } = covariance;

    public double HighCorrelationLimit { get; } = highCorrelationLimit;

    /// <summary>True when the covariance comes from a full Jacobian at the final point.</summary>
    public bool FullFinalPoint { get; init; }

    /// <summary>The correlation coefficient of parameters i and j; NaN when a variance is not positive.</summary>
    public double Correlation(int i, int j)
    {
        double d = Covariance[i, i] * Covariance[j, j];
        return d > 0 ? Covariance[i, j] / System.Math.Sqrt(d) : double.NaN;
    }
}
