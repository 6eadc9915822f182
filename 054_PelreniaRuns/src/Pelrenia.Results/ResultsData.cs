namespace Pelrenia.Results;

/// <summary>A data set of the refinement: its label, the files it was read from and its points.</summary>
public class ResultsData : IResults
{
    public string Label { get; set; }
    public List<string> Files { get; set; } = [];
    public int Points { get; set; }
}
