using Pelrenia.Math.Nodes;

namespace Pelrenia.Results;

public partial class ResultsMain
{
    /// <summary>The variables of the inscription with their refined values.</summary>
    public List<ResultsVariable> Variables { get; set; }
}
