namespace Pelrenia.SearchMatch.Contracts;

/// <summary>
/// Request surface for the search / match ranker: the experimental lines, the wavelength,
/// the 2θ scan window, the ranking options and an optional limit on the number of results.
/// </summary>
public sealed record SearchMatchRankRequest(
    IReadOnlyList<SearchMatchLine> Experimental,
    double Lambda,
    double TwoThetaMin,
    double TwoThetaMax,
    SearchMatchOptions Options,
    int? TopK);
