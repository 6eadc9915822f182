namespace Pelrenia.Results.Text;

/// <summary>Writes a node of the results as plain text.</summary>
public interface IResultsText<in T>
{
    string GetResultText(T results);
}
