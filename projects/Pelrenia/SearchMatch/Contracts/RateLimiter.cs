/*
 * Lists how fetching a CIF can end and where a structure's data came from.
 */
namespace Pelrenia.SearchMatch.Contracts;

public enum CodCifOutcome
{
    Fetched,
    Cached,
    NotFound,
    NetworkFailed,
    TimedOut,
    NotACif
}

public enum CodStructureOrigin
{
    OriginalCif,
    QuantisedDatabase,
    DatabaseByChoice
}
