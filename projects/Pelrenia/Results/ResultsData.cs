namespace Pelrenia.Results;

/// <summary>A data set of the refinement: its label, the files it was read from and its points;
/// as an inscription object, its properties, its functions and its children that stand once.</summary>
public class ResultsData : ResultsObjectsGeneral, IResults
{
    public string Label { get; set; }
    /// <summary>The label names the results where the page lists them (the results tree).</summary>
    public override string ToString() => Label;
    public List<string> Files { get; set; } = [];
    public int Points { get; set; }
    public List<ResultsObjectsGeneral> Functions { get; set; }
    public List<ResultsObjectsGeneral> UniqueChildren { get; set; }
}
