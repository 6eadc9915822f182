namespace Pelrenia.Results;

/// <summary>
/// The correlation of the refined parameters at the end of a pass: the parameters in the order of
/// the matrix and the correlation coefficients between them.
/// </summary>
public class ResultsCorrelation
{
    public List<ResultsCorrelationParameter> Parameters { get; set; } = [];
    /// <summary>Correlation coefficients, [i][j] in the order of <see cref="Parameters"/>.</summary>
    public double[][] Rho { get; set; } = [];
    /// <summary>Where the covariance comes from, as a sentence for the user.</summary>
    public string Source { get; set; }
    /// <summary>True when the covariance was taken at the final point with every parameter free.</summary>
    public bool FullFinalPoint { get; set; }
    /// <summary>The run's HighCorrelationLimit: with HighCorrelation, the |ρ| above which the engine left parameters out of the joint step (NaN when none was reported).</summary>
    public double HighCorrelationLimit { get; set; } = double.NaN;
    /// <summary>Parameters whose variance could not be determined.</summary>
    public int UndeterminedVarianceCount { get; set; }

    /// <summary>Pairs i &lt; j with |ρ| at or above <paramref name="threshold"/>.</summary>
    public IEnumerable<ResultsCorrelationPair> PairsAtOrAbove(double threshold)
    {
        for (int i = 0; i < Rho.Length; i++)
            for (int j = i + 1; j < (Rho[i]?.Length ?? 0); j++)
                if (double.IsFinite(Rho[i][j]) && System.Math.Abs(Rho[i][j]) >= threshold)
                    yield return new ResultsCorrelationPair(i, j, Rho[i][j]);
    }

    /// <summary>Pairs with |ρ| above <see cref="HighCorrelationLimit"/>; none when there is no limit.</summary>
    public IEnumerable<ResultsCorrelationPair> PairsAboveLimit => double.IsFinite(HighCorrelationLimit)
        ? PairsAtOrAbove(HighCorrelationLimit).Where(p => System.Math.Abs(p.Rho) > HighCorrelationLimit)
        : [];

    /// <summary>Indices of the parameters whose esd is larger than their value.</summary>
    public IEnumerable<int> EsdLargerThanValue => Enumerable.Range(0, Parameters.Count)
        .Where(i => Parameters[i] is { } p && double.IsFinite(p.Esd) && double.IsFinite(p.Value) && p.Esd > System.Math.Abs(p.Value));
}

/// <summary>A refined parameter as it stands in the correlation matrix.</summary>
public class ResultsCorrelationParameter
{
    public string Label { get; set; }
    /// <summary>The inscription line the parameter is written on.</summary>
    public int Line { get; set; }
    public double Value { get; set; } = double.NaN;
    public double Esd { get; set; } = double.NaN;
    public double EsdCorrected { get; set; } = double.NaN;
    /// <summary>False for a parameter refined outside the joint covariance (e.g. in its own block).</summary>
    public bool InJointCovariance { get; set; } = true;
}

/// <summary>Two parameters, by index into <see cref="ResultsCorrelation.Parameters"/>, and their correlation.</summary>
public readonly record struct ResultsCorrelationPair(int I, int J, double Rho);
