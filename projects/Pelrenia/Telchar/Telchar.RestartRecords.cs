/*
 * Declares two nested immutable records inside Telchar, each bundling a text with related values;
 * both compare by value.
 */
using Pelrenia.Analysis;
using Pelrenia.Objects;
using static Pelrenia.Services.WaveletPeakDetectionServices;
namespace Pelrenia.Telchar;

public sealed partial class Telchar : ITelchar
{
    /// <summary>
    /// Holds a text with its Chi2 value and a TelcharStateHealth.
    /// </summary>
    internal sealed record RestartEvaluation(
        string Text,
        double Chi2,
        TelcharStateHealth Health);

    /// <summary>
    /// Holds a text, a chosen index and a StartingPointProbe.
    /// </summary>
    internal sealed record RestartOutcome(
        string Text,
        int ChosenIndex,
        StartingPointProbe Probe);
}
