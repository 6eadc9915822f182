/*
 * Defines a ranker that orders items by the lines each one yields, read either from an async
 * stream or from a plain sequence. Callers supply a lines selector, a long key per item and a
 * request, with optional progress reporting and cancellation.
 */
using Pelrenia.SearchMatch.Contracts;

namespace Pelrenia.SearchMatch;

public interface ISearchMatchRanker
{
    System.Threading.Tasks.Task<SearchMatchRankResult<T>> RankAsync<T>(System.Collections.Generic.IAsyncEnumerable<T> source,
        System.Func<T, System.Collections.Generic.IReadOnlyList<SearchMatchLine>> linesOf, System.Func<T, long> key,
        SearchMatchRankRequest request,
        System.IProgress<SearchMatchProgress>? progress = null,
        System.Threading.CancellationToken cancellationToken = default);

    /// <summary>
    /// Synchronous counterpart of RankAsync, taking the same selectors and request over an ordinary
    /// enumerable.
    /// </summary>
    SearchMatchRankResult<T>
        Rank<T>(System.Collections.Generic.IEnumerable<T> source, System.Func<T, System.Collections.Generic.IReadOnlyList<SearchMatchLine>> linesOf, System.Func<T, long> key,
            SearchMatchRankRequest request, System.IProgress<SearchMatchProgress>? progress = null,
            System.Threading.CancellationToken cancellationToken = default);
}
