namespace Pelrenia.Objects;

/// <summary>The options of one optimizer pass (<see cref="NLSOptions"/>).</summary>
public interface IOptimizerOptions
{
}
