using Pelrenia.CIF;

namespace Pelrenia.SearchMatch.Contracts
{
    /// <summary>
    /// The result of a <c>cod.cif</c> fetch: the raw CIF text and the fetch outcome.
    /// </summary>
    public sealed record CodCifResult(string CifText,
        CodCifOutcome Outcome)
    {
        /// <summary><c>true</c> when the CIF text is not blank.</summary>
        public bool HasText => !string.IsNullOrWhiteSpace(CifText);
    }

    /// <summary>
    /// A phase's structure for simulation, with its origin and the fallback reason.
    /// </summary>
    public sealed record CodPhaseStructure(DBCrystal Crystal,
        CodStructureOrigin Origin, string? FallbackReason = null)
    {
        /// <summary>
        /// Only QuantisedDatabase counts as a fallback; the other origins report
        /// false even when FallbackReason is set.
        /// </summary>
        public bool IsFallback => Origin == CodStructureOrigin.QuantisedDatabase;
        /// <summary>The <c>cod.cif</c> outcome, when one was performed.</summary>
        public CodCifOutcome? CifOutcome { get; init; }
    }
}
