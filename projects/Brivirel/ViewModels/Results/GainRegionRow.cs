using System.Globalization;

namespace Brivirel.ViewModels.Results;

/// <summary>
/// One row of the gain-weighting region table - a summary of an adaptive
/// <c>GainBins</c> bin.
/// </summary>
public sealed record GainRegionRow(
    string Region,
    int Points,
    double MeanResidualSimple,
    double MeanResidualComplex,
    double Gain,
    double GainFraction)
{
    /// <summary>The number of points in the region.</summary>
    public int Points { get; } = Points;

    /// <summary>The mean residual of the simple model.</summary>
    public double MeanResidualSimple { get; } = MeanResidualSimple;

    /// <summary>The mean residual of the complex model.</summary>
    public double MeanResidualComplex { get; } = MeanResidualComplex;

    /// <summary>The gain.</summary>
    public double Gain { get; } = Gain;

    /// <summary>The gain as a fraction of the total gain.</summary>
    public double GainFraction { get; } = GainFraction;

    /// <summary>The point count rendered as text, for the table grid.</summary>
    public string PointsText { get; init; } = Points.ToString(CultureInfo.InvariantCulture);

    /// <summary>The mean signal residual of the simple model, as text.</summary>
    public string MeanResidualSimpleText =>
        MeanResidualSimple.ToString("F3", CultureInfo.InvariantCulture);

    /// <summary>The mean signal residual of the complex model, as text.</summary>
    public string MeanResidualComplexText =>
        MeanResidualComplex.ToString("F3", CultureInfo.InvariantCulture);

    /// <summary>The gain, as text.</summary>
    public string GainText => Gain.ToString("G6", CultureInfo.InvariantCulture);

    /// <summary>The gain as a fraction of the total gain, as text.</summary>
    public string GainFractionText =>
        double.IsFinite(GainFraction) ? GainFraction.ToString("F4", CultureInfo.InvariantCulture) : "-";
}
