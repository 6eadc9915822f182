using System.Collections.Generic;
using System.Linq;

using Brivirel.Models.DiffractogramProcessing;

namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>
/// Candidate ordering for GSAS-II SearchMatch: a primary coverage/FoM key first, then FoM.
/// </summary>
internal static class SearchMatchCandidateOrdering
{
    /// <summary>
    /// Orders candidates by the chosen primary key (FoM or coverage, ascending or descending), then by descending FoM.
    /// </summary>
    public static List<SearchMatchPhase> Apply(IEnumerable<SearchMatchPhase> phasesInSearchOrder, SearchMatchCandidateOrder order)
    {
        // Any order value not listed, including an undefined enum value, falls back to descending
        // FoM. LINQ ordering is stable, so candidates equal on every key keep their search order.
        IOrderedEnumerable<SearchMatchPhase> primary = order switch
        {
            SearchMatchCandidateOrder.FigureOfMeritAscending => phasesInSearchOrder.OrderBy(p => p.Score.FigureOfMerit),
            SearchMatchCandidateOrder.CoverageDescending => phasesInSearchOrder.OrderByDescending(p => p.Score.Coverage),
            SearchMatchCandidateOrder.CoverageAscending => phasesInSearchOrder.OrderBy(p => p.Score.Coverage),
            _ => phasesInSearchOrder.OrderByDescending(p => p.Score.FigureOfMerit),
        };

        // For the FoM orders this secondary key never changes the result. It only breaks coverage
        // ties.
        return
        [
            .. primary.ThenByDescending(p => p.Score.FigureOfMerit),
        ];
    }
}
