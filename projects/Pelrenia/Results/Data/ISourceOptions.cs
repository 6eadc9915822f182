namespace Pelrenia.Results.Data;

/// <summary>The options of the X-ray source of a simulated acquisition.</summary>
public interface ISourceOptions
{
}
