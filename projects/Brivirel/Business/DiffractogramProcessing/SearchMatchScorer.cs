/*
 * Each method forwards its arguments unchanged to the same-named library scorer method and returns
 * its result. Handling of null options and of the 2θ range is therefore decided by the library.
 */
using Pelrenia.SearchMatch;
using Pelrenia.SearchMatch.Contracts;

namespace Brivirel.Business.DiffractogramProcessing;

/// <summary>
/// Façade over <see cref="Pelrenia.SearchMatch.SearchMatchScorer"/> using the library's
/// <see cref="SearchMatchOptions"/> / <see cref="SearchMatchScore"/> / <see cref="SearchMatchLine"/> types.
/// </summary>
public static class SearchMatchScorer
{
    /// <summary>
    /// Takes peaks as 2θ/intensity pairs plus the wavelength. The returned lines have the type that
    /// Score and StrongestDKeys accept as experimental input.
    /// </summary>
    public static IReadOnlyList<SearchMatchLine> BuildExperimentalLines(
        IReadOnlyList<(double TwoTheta, double Intensity)> peaks, double lambda) =>
        Pelrenia.SearchMatch.SearchMatchScorer.BuildExperimentalLines(peaks, lambda);

    public static IReadOnlyList<SearchMatchLine> NormalizeByMaxIntensityDescending(
        IReadOnlyList<SearchMatchLine> lines) =>
        Pelrenia.SearchMatch.SearchMatchScorer.NormalizeByMaxIntensityDescending(lines);

    /// <summary>Compare candidate vs experimental lines.</summary>
    public static SearchMatchScore Score(
        IReadOnlyList<SearchMatchLine> experimental,
        IReadOnlyList<SearchMatchLine> candidate,
        double lambda,
        double twoThetaMin,
        double twoThetaMax,
        SearchMatchOptions? options = null) =>
        Pelrenia.SearchMatch.SearchMatchScorer.Score(experimental, candidate, lambda, twoThetaMin, twoThetaMax, options);

    /// <summary>Mandatory-peak gate for the SearchMatch interval.</summary>
    public static bool SatisfiesRequiredPeaks(
        IReadOnlyList<SearchMatchLine> candidate,
        IReadOnlyList<double> requiredTwoTheta,
        double lambda,
        double twoThetaMin,
        double twoThetaMax,
        SearchMatchOptions? options = null) =>
        Pelrenia.SearchMatch.SearchMatchScorer.SatisfiesRequiredPeaks(candidate, requiredTwoTheta, lambda, twoThetaMin, twoThetaMax, options);

    /// <summary>
    /// The count is passed through without any check here. The result is a list of integer keys
    /// taken from the experimental lines.
    /// </summary>
    public static IReadOnlyList<int> StrongestDKeys(IReadOnlyList<SearchMatchLine> experimental, int count) =>
        Pelrenia.SearchMatch.SearchMatchScorer.StrongestDKeys(experimental, count);
}
