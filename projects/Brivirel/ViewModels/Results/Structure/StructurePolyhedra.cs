using System.Collections.Generic;

namespace Brivirel.ViewModels.Results.Structure;

/// <summary>
/// One polyhedral site as the view sees it: a label (the composition's legacy name when one applies
/// — “octahedron”, “tetrahedron”, “cuboctahedron” — else the generic one, e.g. “13-fold”), which
/// polyhedra share it, and whether it is <see cref="IsAvailable"/> at all.
/// </summary>
public sealed record PolyhedronSite(
    string Label,
    IReadOnlyList<int> Polyhedra,
    string Reason = null,
    bool ShownByDefault = true)
{
    /// <summary>
    /// Re-declared so the positional parameter has a get-only property; with-expressions still copy
    /// it.
    /// </summary>
    public IReadOnlyList<int> Polyhedra { get; } = Polyhedra;

    /// <summary>
    /// Not read by any member shown here; it travels with the site for the view to show.
    /// </summary>
    public string Reason { get; } = Reason;

    /// <summary>Whether this site has any polyhedra at all (a composition can fail on every one).</summary>
    public bool IsAvailable => Polyhedra.Count > 0;

    /// <summary>The legacy name for this composition.</summary>
    public string LegacyLabel { get; init; } = Label;

    /// <summary>The shape the legacy algorithm assumes for this composition.</summary>
    public string CompositionShape { get; init; }
}

/// <summary>
/// The polyhedra of a structure: one entry per polyhedral site.
/// </summary>
public sealed record StructurePolyhedra
{
    /// <summary>
    /// A bare constructor stands in for a positional record, so the record has no Deconstruct
    /// method for Sites.
    /// </summary>
    public StructurePolyhedra(
        IReadOnlyList<PolyhedronSite> Sites)
    {
        this.Sites = Sites;
    }

    /// <summary>The polyhedral sites.</summary>
    public IReadOnlyList<PolyhedronSite> Sites { get; }
}
