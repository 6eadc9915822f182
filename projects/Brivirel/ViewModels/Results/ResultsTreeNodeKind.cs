namespace Brivirel.ViewModels.Results;

/// <summary>
/// Sections of the Results tree — one per destination of the register layers
/// of S011 (Treść raportu). The page itself is the root; the rest hang under it.
/// </summary>
/// <remarks>
/// <para>
/// <see cref="Data"/> and <see cref="Experimental"/> are the two root-level fixed
/// sections of the tree (the radio pair); <see cref="Phase"/>, <see cref="Group"/> and <see cref="Compare"/> are dynamic clusters grouping
/// the analysis the current run produced. <see cref="Correlations"/> and
/// <see cref="Plausibility"/> are siblings — the two entities the whole-data
/// analysis treats as independent, each under its own root heading.
/// </para>
/// </remarks>
public enum ResultsTreeNodeKind
{
    /// <summary>The document root — selecting it returns to the whole report.</summary>
    Overview,

    /// <summary>The dat data as collected from the file (may be folded or reduced).</summary>
    Data,

    /// <summary>The data the engine actually worked with.</summary>
    Experimental,

    /// <summary>A phase WPPF — its content lives in the Analysis section.</summary>
    Phase,

    /// <summary>A results group WPPG — its content lives in the Analysis section.</summary>
    Group,

    /// <summary>
    /// Конус корреляций. The root heading is Analysis, same convention as Phase/Group/Compare:
    /// each heading wraps its analysis in an anchor, so the tree placement is independent of
    /// the section's position in the report.
    /// </summary>
    Correlations,

    /// <summary>
    /// Графики правдоподобия. Like <see cref="Correlations"/> it hangs under the same Analysis
    /// root — the two are siblings, since both treat the independence assumption between atoms
    /// and polyhedra as unknown.
    /// </summary>
    Plausibility,

    /// <summary>
    /// A comparison against the results history — an independent root section, since
    /// the comparison source is the journal, not the current run (S011 §3).
    /// </summary>
    Compare,

    /// <summary>
    /// The per-phase run-history page of the current run — its phases' slices of the records
    /// stored under this work folder, map and tree. Results only: on the standalone branches
    /// page the same content is the page body (<see cref="RunHistoryMapMode"/>), not an anchor.
    /// </summary>
    History,
}
