/*
 * Exposes the library's script builders behind app-side signatures. Before each multi-phase call,
 * the app's own phase-block record is converted to the library's. The multi-phase Build and
 * BuildFromLines go through Convert. The interval-estimation and single-phase Build overloads take
 * no phase blocks and forward their arguments directly.
 */
using Pelrenia.SearchMatch;
using Pelrenia.SearchMatch.Contracts;

namespace Brivirel.Business.DiffractogramProcessing;

/// <summary>Façade over <see cref="Pelrenia.SearchMatch.SearchMatchPhaseScriptBuilder"/> with its own nested <see cref="PhaseBlock"/> type.</summary>
public static class SearchMatchPhaseScriptBuilder
{
    /// <summary>Default <c>profile</c> psVoigt seed.</summary>
    public const string DefaultProfileLine = "psVoigt 0.0001 0 0.02 0 0.5 0 0";

    /// <summary>Convert to the library's phase-block shape.</summary>
    private static IReadOnlyList<Pelrenia.SearchMatch.SearchMatchPhaseScriptBuilder.PhaseBlock> Convert(IReadOnlyList<SearchMatchPhaseScriptBuilder.PhaseBlock> phases)
    {
        var result = new List<Pelrenia.SearchMatch.SearchMatchPhaseScriptBuilder.PhaseBlock>();
        // Input order is kept. Each phase passes null as the library constructor's fourth
        // argument, and its Notice list reference is carried over as is.
        result.AddRange(phases.Select(p => new Pelrenia.SearchMatch.SearchMatchPhaseScriptBuilder.PhaseBlock(p.Name, p.ScaleSeed, p.CellBlock, null) { Notice = p.Notice }));
        return result;
    }

    /// <summary>
    /// The optional trailing arguments default to zero and are forwarded unchanged, so what zero
    /// means is decided by the library.
    /// </summary>
    public static string Build(
        string experimentalFileName,
        double lambda,
        string profileLine,
        string backgroundLine,
        double backgroundFloor,
        IReadOnlyList<SearchMatchPhaseScriptBuilder.PhaseBlock> phases,
        double structureFactorThreshold = 0,
        double lambda2 = 0,
        double tau = 0,
        double monochromatorTwoTheta = 0) =>
        Pelrenia.SearchMatch.SearchMatchPhaseScriptBuilder.Build(
            experimentalFileName, lambda, profileLine, backgroundLine, backgroundFloor,
            Convert(phases), structureFactorThreshold, lambda2, tau, monochromatorTwoTheta);

    /// <summary>
    /// Takes no experimental file and no phase list. Only the range xi to xf, its step, the profile
    /// and one cell block are forwarded.
    /// </summary>
    public static string BuildIntervalEstimation(
        double lambda,
        double xi,
        double xf,
        double step,
        string profileLine,
        string cellBlock,
        double lambda2 = 0,
        double tau = 0) =>
        Pelrenia.SearchMatch.SearchMatchPhaseScriptBuilder.BuildIntervalEstimation(
            lambda, xi, xf, step, profileLine, cellBlock, lambda2, tau);

    /// <summary>
    /// Takes ready-made experimental child lines in place of the wavelength, profile, background
    /// and floor arguments that Build takes.
    /// </summary>
    public static string BuildFromLines(
        string experimentalFileName,
        IReadOnlyList<string> experimentalChildLines,
        IReadOnlyList<SearchMatchPhaseScriptBuilder.PhaseBlock> phases) =>
        Pelrenia.SearchMatch.SearchMatchPhaseScriptBuilder.BuildFromLines(
            experimentalFileName, experimentalChildLines, Convert(phases));

    /// <summary>
    /// The single-phase form takes the name, scale seed and cell block directly, so no Notice can
    /// be attached.
    /// </summary>
    public static string Build(
        string experimentalFileName,
        double lambda,
        string profileLine,
        string backgroundLine,
        double backgroundFloor,
        string phaseName,
        double scaleSeed,
        string cellBlock) =>
        Pelrenia.SearchMatch.SearchMatchPhaseScriptBuilder.Build(
            experimentalFileName, lambda, profileLine, backgroundLine, backgroundFloor,
            phaseName, scaleSeed, cellBlock);

    /// <summary>
    /// One phase to fit, pure wire data: a display name, its scale-factor seed, and the
    /// cell-block text.
    /// </summary>
    public readonly record struct PhaseBlock(string Name, double ScaleSeed, string CellBlock)
    {
        /// <summary>Optional notices passed on with the phase.</summary>
        public IReadOnlyList<string>? Notice { get; init; }
    }
}
