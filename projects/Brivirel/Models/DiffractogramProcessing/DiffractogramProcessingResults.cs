/*
 * Groups the per-file results with the phases chosen by search-match. Both lists start empty
 * rather than null.
 */
using Pelrenia.SearchMatch.Contracts;

namespace Brivirel.Models.DiffractogramProcessing;

public sealed class DiffractogramProcessingResults
{
    public List<DiffractogramFileResult> Files { get; set; } = [];
    public List<SearchMatchChosenPhase> ChosenPhases { get; set; } = [];
}

public sealed class SearchMatchChosenPhase
{
    /// <summary>
    /// Source plus EntryId identify a chosen phase. The other fields are optional text.
    /// </summary>
    public SearchMatchSource Source { get; set; }
    public int EntryId { get; set; }
    public string? Name { get; set; }
    public string? Formula { get; set; }
    public string? SpaceGroup { get; set; }
}
