/*
 * Declares an audit of an imported crystal, with optional CIF text and label, returning
 * plausibility findings.
 */
using Pelrenia.CIF;
using Pelrenia.Analysis;

namespace Pelrenia.SearchMatch;

public interface ICrystalImportAuditor
{
    IReadOnlyList<PlausibilityFinding> Audit(DBCrystal crystal, string? cifText, string? label = null);
}
