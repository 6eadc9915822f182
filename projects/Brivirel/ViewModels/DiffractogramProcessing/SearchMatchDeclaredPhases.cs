using System.Globalization;
using Brivirel.Business.DiffractogramProcessing;

namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>
/// The phase declarations the phase-informed Search Match pass needs (global::Pelrenia.Analysis's
/// <see cref="Pelrenia.Analysis.DeclaredPhase"/>), built from a chosen phase: its formula and Z
/// from the loaded crystal.
/// </summary>
internal static class SearchMatchDeclaredPhases
{
    /// <summary>The declaration for one phase; <paramref name="label"/> is the view's phase label.</summary>
    internal static global::Pelrenia.Analysis.DeclaredPhase From(Models.DiffractogramProcessing.SearchMatchPhase phase, string label, global::Pelrenia.CIF.DBCrystal crystal)
    {
        // A crystal with no crystallographic data declares Z as 0.
        var z = crystal.DBCrystallographic?.Z ?? 0;
        return new global::Pelrenia.Analysis.DeclaredPhase(label, crystal.ChemicalFormula, z, Source(phase));
    }

    /// <summary>
    /// The declared source of a phase: the database prefix and the entry id, so the same
    /// entry always maps to the same source.
    /// </summary>
    internal static string Source(Models.DiffractogramProcessing.SearchMatchPhase phase)
    {
        // Every source other than COD maps to "my"; invariant culture keeps the id free of group
        // separators, so the string is the same on any locale.
        var class_ = phase.Source == Models.DiffractogramProcessing.SearchMatchSource.Cod ? "cod" : "my";
        return $"{class_}:{phase.EntryId.ToString(CultureInfo.InvariantCulture)}";
    }
}
