namespace Brivirel.ViewModels.Results.Structure;

/// <summary>
/// What a row of the appearance panel stands for (S009 §3): one entry of the composition
/// table — a row per (site × element) in multi-element mode, a row per element site otherwise
/// (§5.1) — or one site of the polyhedra table (§5.3).
/// </summary>
public enum AppearanceRowKind
{
    /// <summary>
    /// Element rows come from the composition table, Site is one element site, and PolyhedronSite
    /// is a polyhedra-table row.
    /// </summary>
    Element,
    Site,
    PolyhedronSite,
}
