using Pelrenia.SearchMatch.Contracts;

namespace Pelrenia.SearchMatch;

/// <summary>
/// Supplies a Crystallography Open Database entry's own cell text.
/// </summary>
public interface ICodCifSource
{
    /// <summary>
    /// Resolves a COD entry; inspect <see cref="CodCifResult.Outcome"/>.
    /// </summary>
    Task<CodCifResult> TryGetAsync(int codId, CancellationToken cancellationToken = default);

    /// <summary>Invalidates any copy of the entry the source holds. Does nothing by default.</summary>
    public void Invalidate(int codId) { }
}
