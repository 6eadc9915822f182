/*
 * Declares the asynchronous search that turns a SearchMatchRequest into a list of SearchMatchPhase
 * results.
 */
using System.Collections.Generic;
using Brivirel.Models.DiffractogramProcessing;
namespace Brivirel.Business.DiffractogramProcessing;

public interface ISearchMatchService
{
    Task<IReadOnlyList<SearchMatchPhase>> SearchAsync(SearchMatchRequest request, CancellationToken ct = default);
}
