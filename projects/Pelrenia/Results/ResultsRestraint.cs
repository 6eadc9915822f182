namespace Pelrenia.Results;

/// <summary>A restraint of the inscription and how far the refinement left it from its target.</summary>
public class ResultsRestraint
{
    public string Label { get; set; }
    public int Line { get; set; }
    /// <summary>The restrained expression as written.</summary>
    public string Form { get; set; }
    public double Value { get; set; } = double.NaN;
    public double ValueEsd { get; set; } = double.NaN;
    public double ValueEsdCorrected { get; set; } = double.NaN;
    public double Target { get; set; } = double.NaN;
    public double Sigma { get; set; } = double.NaN;
    /// <summary>(Value - Target) / Sigma.</summary>
    public double Residual { get; set; } = double.NaN;
    /// <summary>The restraint's weighted term in χ².</summary>
    public double Contribution { get; set; } = double.NaN;
}
