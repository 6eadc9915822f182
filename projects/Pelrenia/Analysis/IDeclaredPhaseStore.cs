/*
 * Declares reading, writing and upserting lists of declared phases, each keyed by a work string.
 */
namespace Pelrenia.Analysis;

public interface IDeclaredPhaseStore
{
    IReadOnlyList<DeclaredPhase> Read(string work);

    void Write(string work, IReadOnlyList<DeclaredPhase> phases);

    void Upsert(string work, IReadOnlyList<DeclaredPhase> phases);
}
