namespace Brivirel.ViewModels.Results.Structure;

/// <summary>
/// One structural site as it matters to anion-polyhedra drawing: its element, whether
/// it is present and unconstrained in this structure, whether it is a positively
/// charged species (a cation), and whether it is already bonded to an anion. All
/// knowledge passed here has been downcast already (see
/// <see cref="ResultsStructureAdapter.ElementOf"/>), so nothing here touches Pelrenia's
/// type names.
/// </summary>
internal readonly record struct PolyhedronCenter(string Element, bool IsAvailable, bool IsCation, bool BondedToAnion);

/// <summary>
/// Decides which sites' polyhedra to draw when nothing is chosen yet (ADR A5 amended:
/// cations are always eligible, anions never; among the metals, metalloids included,
/// only those bonded to an anion are). When none of these qualifies, the sites whose
/// element is the least electronegative present become the default; with no element
/// known to the atomic tables at all, the default falls back to the first available
/// site rather than drawing nothing.
/// </summary>
/// <remarks>
/// A plain static class under test; the ViewModel above it holds the state.
/// </remarks>
internal static class PolyhedronDefaultSelection
{
    // Semimetals counted among the metals whatever the atomic tables say of them.
    private static readonly HashSet<string> Semimetals = new(["B", "Si", "Ge", "As", "Sb", "Te"],
                                                             StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Which sites to start out shown, one flag per input entry in the same order.
    /// </summary>
    /// <param name="otherShown">
    /// Whether some polyhedra are already shown, which stops the fallback from
    /// overriding the selection with the least electronegative site.
    /// </param>
    public static bool[] Choose(IReadOnlyList<PolyhedronCenter> centers, bool otherShown = false)
    {
        ArgumentNullException.ThrowIfNull(centers);

        // A site is drawable only when available and either a cation or a metal or semimetal
        // bonded to an anion; anions that are not cations never qualify here.
        var drawable = centers.Select(c => c.IsAvailable && (c.IsCation || IsMetalOrSemimetal(c.Element) && c.BondedToAnion)).ToArray();

        // The published contract only reads "is any site displayed?", so the fallback
        // must fire the moment there are none left to show, not merely when nothing
        // had been drawn at all: otherwise the display stays permanently empty the
        // moment the second available site loses its displayed state.
        if (otherShown
            || drawable.Any(m => m)
            || !centers.Any(c => c.IsAvailable))
        {
            // With nothing available at all, this returns every flag false, so an empty or
            // all-unavailable input draws nothing.
            return drawable;
        }

        // No cation present and nothing bonded to an anion: draw the least
        // electronegative site anyway (see ADR A5 amended).
        // A site whose element Pelrenia's atomic tables do not know yields 0 (see
        // Electronegativity below), which DefaultIfEmpty cannot tell from a genuine
        // empty result: drop it up front, so an all-unknown structure falls through to
        // the first-available branch rather than trusting a fabricated minimum of 0.
        var best = centers.Where(c => c.IsAvailable).Select(c => Electronegativity(c.Element)).Where(e => e > 0).DefaultIfEmpty(double.NaN).Min();

        // Every available site sharing the minimum electronegativity is drawn, so two elements
        // tied at the minimum both start out shown.
        for (int i = 0; i < centers.Count; i++)
            drawable[i] = centers[i].IsAvailable
                          && (double.IsNaN(best) ? i == FirstAvailable(centers)
                                         : Electronegativity(centers[i].Element) == best);
        // Entries that are not available stay false in either branch.
        return drawable;
    }

    /// <summary>
    /// Whether the element is a metal or semimetal. A semimetal by name counts even
    /// where the atomic tables do not call it a metal.
    /// </summary>
    internal static bool IsMetalOrSemimetal(string element) =>
        Semimetals.Contains(element)
            || AtomicNumber(element) is { } z && global::Pelrenia.Objects.Crystallography.MetalElements.IsMetal(z);

    /// <summary>
    /// Whether the type is an anion: by its charge where the type carries one,
    /// otherwise by being a known element that is neither a metal nor a semimetal.
    /// </summary>
    internal static bool IsAnion(string type) =>
        ResultsStructureAdapter.ChargeOf(type) is { } charge
            ? charge < 0
            : AtomicNumber(ResultsStructureAdapter.ElementOf(type)) is not null
              && !IsMetalOrSemimetal(ResultsStructureAdapter.ElementOf(type));

    /// <summary>
    /// Returns -1 only when no site is available, which Choose never reaches because it returns
    /// earlier in that case.
    /// </summary>
    private static int FirstAvailable(IReadOnlyList<PolyhedronCenter> centers)
    {
        for (int i = 0; i < centers.Count; i++)
            if (centers[i].IsAvailable)
                return i;
        return -1;
    }

    /// <summary>
    /// Null or empty symbols short-circuit to null, and lookup is a linear case-insensitive scan of
    /// the atomic tables on every call.
    /// </summary>
    private static global::Pelrenia.Objects.Atoms.AtomicWeightInfo? Info(string element) =>
        string.IsNullOrEmpty(element) ? null
            : Array.Find(global::Pelrenia.Objects.Atoms.AtomicWeight.AtomicInfos,
                         a => string.Equals(a.Symbol, element, StringComparison.OrdinalIgnoreCase));

    private static int? AtomicNumber(string element) => Info(element)?.AtomicNumber;
    /// <summary>
    /// Unknown elements give 0, which Choose filters out as "no value" rather than a real minimum.
    /// </summary>
    private static double Electronegativity(string element) => Info(element)?.Eletronegativity ?? 0f;
}
