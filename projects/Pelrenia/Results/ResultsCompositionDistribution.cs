using System.Globalization;
using BaseLibrary.Numbers;

namespace Pelrenia.Results;

/// <summary>
/// A distribution of composition refined for a phase: a distribution of the variable x (centre,
/// width, skew) cut into slices, each with its own cell.
/// </summary>
public class ResultsCompositionDistribution : IResults
{
    /// <summary>The name of the composition variable; "x" when blank.</summary>
    public string Variable { get; set; }
    public NumberESD Center { get; set; }
    public NumberESD Width { get; set; }
    public NumberESD Skew { get; set; }
    public bool HasSkew { get; set; }
    public NumberESD MeanComposition { get; set; }
    public ResultsCell MeanCell { get; set; }
    public double XMin { get; set; } = double.NaN;
    public double XMax { get; set; } = double.NaN;
    public List<ResultsCompositionSlice> Slices { get; set; } = [];

    /// <summary>One line: the variable, its centre and width (and skew), and the slice count.</summary>
    public string Summary()
    {
        string name = string.IsNullOrWhiteSpace(Variable) ? "x" : Variable;
        string text = $"{name}: centre {Text(Center)}, width {Text(Width)}";
        if (HasSkew)
            text += $", skew {Text(Skew)}";
        return text + string.Create(CultureInfo.InvariantCulture, $", {Slices.Count} slices");
    }

    private static string Text(NumberESD n) => n.HasValue ? n.NumberText ?? "-" : "-";
}

/// <summary>One slice of a composition distribution: its x, its fractions and its cell.</summary>
public class ResultsCompositionSlice
{
    public double X { get; set; } = double.NaN;
    public double VolumeFraction { get; set; } = double.NaN;
    public double MassFraction { get; set; } = double.NaN;
    /// <summary>The cell of the slice: a, b, c, α, β, γ.</summary>
    public double[] Lattice { get; set; }
}
