namespace Brivirel.ViewModels.Results;

/// <summary>
/// Composition of the two raw result texts into the Tekst section — the engine Results
/// text followed by the analysis report. A registered hook the host overrides
/// with the already-decoupled <c>ResultsTextCompositionService</c>.
/// </summary>
public interface IResultsTextComposer
{
    /// <summary>
    /// The engine Results text comes first and the analysis report follows it in the composed
    /// section.
    /// </summary>
    string Compose(string engineText, string analysisText);
}
