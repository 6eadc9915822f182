namespace Pelrenia.Results;

/// <summary>A continuous shape measure of a polyhedron against an ideal shape (0 = that shape).</summary>
public class ResultsShapeMeasure
{
    /// <summary>Short label of the ideal shape, e.g. "OC-6".</summary>
    public string Label { get; set; }
    public string Name { get; set; }
    public double Measure { get; set; } = double.NaN;
}
