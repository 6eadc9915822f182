/*
 * Finds runs whose inscription adds or removes a Phase item compared with the latest earlier run
 * that has no legacy name, when no comparison between the two is recorded. It returns that earlier
 * run's number, otherwise null.
 */
namespace Pelrenia.Runs;

public sealed class ModelComparisonGuard
{
    private IRunHistoryStore _store;
    private readonly IInscriptionDiff diff;

    public ModelComparisonGuard(IRunHistoryStore store, IInscriptionDiff? diff = null)
    {
        _store = store;
        this.diff = diff ?? new InscriptionDiff(null);
    }

    public int? UntestedAgainst(string work, int number)
    {
        var history = _store.List(work, 0, int.MaxValue);
        var entry = history.FirstOrDefault(e => e.Number == number);
        var previous = history
            .Where(e => e.Number < number && e.LegacyName == null)
            .MaxBy(e => e.Number);
        if (entry == null || previous == null) return null;

        // A comparison recorded in either order, with either run as the simple one, counts as
        // tested.
        if (_store.Comparisons(work).Any(c => c.SimpleNumber == previous.Number && c.ComplexNumber == number
           || c.SimpleNumber == number && c.ComplexNumber == previous.Number))
            return null;

        string? previousText = _store.ReadText(work, previous.InputHash);
        string? text = _store.ReadText(work, entry.InputHash);
        // If either run's stored text is unreadable, the answer is null.
        if (previousText == null || text == null) return null;

        return diff.Compare(previousText, text, default).ChangesPhaseSet ? previous.Number : null;
    }
}
