/*
 * Forwards to Pelrenia.SearchMatch.SearchMatchSimulationBuilder, exposing its build and
 * line-extraction calls under the Brivirel namespace together with two string constants.
 */
using System.Collections.Generic;
using Pelrenia.SearchMatch;
namespace Brivirel.Business.DiffractogramProcessing;
/// <summary>Builds simulation .fit scripts for Search &amp; Match previews.</summary>
public static class SearchMatchSimulationBuilder
{
    public const string PreviewLabel = "preview";
    public const string DefaultProfileLine = "psVoigt 0.0001 0 0.02 0 0.5 0 0";

    /// <summary>
    /// Each reflection pairs a 2θ position with a peak height; all arguments pass to the library
    /// call unchanged.
    /// </summary>
    public static string Build(
        double lambda,
        double xi,
        double xf,
        double step,
        string profileLine,
        string backgroundLine,
        double backgroundFloor,
        IReadOnlyList<(double TwoTheta, double PeakHeight)> reflections)
        => Pelrenia.SearchMatch.SearchMatchSimulationBuilder.Build(lambda, xi, xf, step, profileLine, backgroundLine, backgroundFloor, reflections);

    /// <summary>
    /// Both extract methods accept a null script and leave the result for that case to the library.
    /// </summary>
    public static string ExtractProfileLine(string? fitScript)
        => Pelrenia.SearchMatch.SearchMatchSimulationBuilder.ExtractProfileLine(fitScript);

    public static string ExtractBackgroundLine(string? fitScript)
        => Pelrenia.SearchMatch.SearchMatchSimulationBuilder.ExtractBackgroundLine(fitScript);
}
