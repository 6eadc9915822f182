/*
 * Immutable analyzer settings; crystal and acceptance default to the values of one shared
 * AnalyzerCrystal instance.
 */
using Pelrenia.Diffractometer;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;


/// <summary>Analyzer's Options</summary>
public sealed record AnalyzerOptions
{
    private static readonly AnalyzerCrystal Library = new ();
    

    /// <summary>
    /// Required, so every object initializer must set it.
    /// </summary>
    public required bool IsOn { get; init; }

    public string Crystal { get; init; } = Library.Crystal;

    public double AcceptanceDeg { get; init; } = Library.AcceptanceDeg;
}
