namespace Pelrenia.Results;

/// <summary>A node of the results of a refinement, as the results views take it.</summary>
public interface IResults
{
}
