using System.Collections.Immutable;
using Viewer3D;
using Viewer3D.Crystal;

namespace Brivirel.ViewModels.Results.Structure;

/// <summary>Screen-free edits of the display decisions.</summary>
internal static class AppearanceActions
{
    /// <summary>The atom image of a clicked thing: its subject site and periodic position.</summary>
    private static AtomImage Image(CrystalItemInfo info) => new(info.AtomIndex, info.Offset);

    /// <summary>The equivalence class each clicked bond belongs to: the symmetry-equivalent bonds of the shown
    /// structure are drawn once, so a class stands for every clicked copy of it.</summary>
    internal static IReadOnlySet<int> BondClasses(CrystalStructure structure, IEnumerable<int> bonds)
    {
        var classes = new HashSet<int>();
        foreach (int index in bonds)
        {
            // The unsigned cast rejects negative indices and indices past the end in one test, so
            // stale or bad clicks are skipped rather than throwing.
            if ((uint)index >= (uint)structure.Bonds.Count) continue;
            int source = structure.Bonds[index].SourceIndex;
            // A negative source marks a bond with no equivalence class; such bonds never join a
            // class. A source already present was covered by an earlier expansion, so it is not
            // expanded again.
            if (source >= 0 && !classes.Contains(source))
                classes.UnionWith(CrystalBondExpansion.EquivalentSources(structure, source));
        }
        return classes;
    }

    /// <summary>The equivalence class each clicked row stands for, for rows that are bond sources of the
    /// structure.</summary>
    internal static IReadOnlySet<int> RowClasses(CrystalStructure structure, IEnumerable<int> rows)
    {
        // Only rows that some bond names as its source form a class; any other row is ignored.
        var bondSources = new HashSet<int>(structure.Bonds.Select(b => b.SourceIndex).Where(s => s >= 0));
        var classes = new HashSet<int>();
        foreach (int row in rows)
            if (bondSources.Contains(row) && !classes.Contains(row))
                classes.UnionWith(CrystalBondExpansion.EquivalentSources(structure, row));
        return classes;
    }

    /// <summary>Adds the equivalence classes of the clicked rows to the removed bonds, or takes them out.</summary>
    internal static CrystalAppearance EditRows(
        CrystalAppearance app, CrystalStructure structure, IEnumerable<int> rows, bool remove)
    {
        var classes = RowClasses(structure, rows);
        return app with
               {
                   RemovedBonds = remove ? Union(app.RemovedBonds, classes) : Except(app.RemovedBonds, classes)
               };
    }

    /// <summary>The number of equivalence classes among the removed keys.</summary>
    internal static int ClassCount(CrystalStructure structure, IReadOnlySet<int> removed)
    {
        var seen = new HashSet<int>();
        int count = 0;
        // Visiting keys in ascending order makes the count independent of set iteration order;
        // each new key opens a class and marks its equivalents as seen. For example, removed {3,
        // 5, 9} with 3 and 9 equivalent counts 2.
        foreach (int key in removed.Order())
            if (seen.Add(key))
            {
                seen.UnionWith(CrystalBondExpansion.EquivalentSources(structure, key));
                count++;
            }
        return count;
    }

    /// <summary>Applies <paramref name="action"/> to the clicked things: atoms by their image, atom, element or
    /// site; polyhedra and bonds by their own rules. <paramref name="color"/> and <paramref name="value"/> carry
    /// the colour and the number the colour, opacity and bond length actions set.</summary>
    internal static CrystalAppearance Apply(CrystalAppearance app, CrystalStructure structure, List<CrystalItemInfo> targets,
        AppearanceAction action, Rgba? color, double? value)
    {
        List<CrystalItemInfo> atoms = targets.Where(t => t.Kind == CrystalItemKind.Atom && (uint)t.AtomIndex < (uint)structure.Atoms.Count).ToList();
        List<int> atomIndices = atoms.Select(t => t.AtomIndex).Distinct().ToList();
        List<string> elements = atomIndices.Select(i => CrystalAppearance.ElementKey(structure.Atoms[i])).Distinct().ToList();
        List<int> sites = atomIndices.Select(i => structure.Atoms[i].SiteIndex).Where(s => s >= 0).Distinct().ToList();
        List<int> polyhedra = targets.Where(t => t.PolyhedronIndex >= 0).Select(t => t.PolyhedronIndex).Distinct().ToList();
        List<int> bonds = targets.Where(t => t.Kind == CrystalItemKind.Bond && t.BondIndex >= 0).Select(t => t.BondIndex).Distinct().ToList();
        double? length = value is { } v && double.IsFinite(v) && v >= 0 ? v : null;
        double? opacity = value is { } o && double.IsFinite(o) ? Math.Clamp(o, 0, 1) : null;

        return action switch
        {
            AppearanceAction.HideImage => app with { ByImage = Edit(app.ByImage, atoms.Select(Image), s => s with { Visible = false }) },
            AppearanceAction.HideAtom => app with { ByAtom = Edit(app.ByAtom, atomIndices, s => s with { Visible = false }) },
            AppearanceAction.HideElement => app with { ByElement = Edit(app.ByElement, elements, s => s with { Visible = false }) },
            AppearanceAction.HideSite => app with { BySite = Edit(app.BySite, sites, s => s with { Visible = false }) },
            // Every atom hidden by default and every rule's visibility cleared, the chosen sites shown.
            AppearanceAction.ShowOnlySite when sites.Count > 0 => app with
            {
                AtomDefault = app.AtomDefault with { Visible = false },
                ByElement = Edit(app.ByElement, app.ByElement.Keys.ToList(), s => s with { Visible = null }),
                BySite = Edit(Edit(app.BySite, app.BySite.Keys.ToList(), s => s with { Visible = null }), sites, s => s with { Visible = true }),
                ByAtom = Edit(app.ByAtom, app.ByAtom.Keys.ToList(), s => s with { Visible = null }),
                ByImage = Edit(app.ByImage, app.ByImage.Keys.ToList(), s => s with { Visible = null }),
            },
            AppearanceAction.Isolate => Isolate(app, structure, atoms),
            AppearanceAction.HidePolyhedron => app with { ByPolyhedron = Edit(app.ByPolyhedron, polyhedra, s => s with { Visible = false }) },
            AppearanceAction.FacesOnly => app with { ByPolyhedron = Edit(app.ByPolyhedron, polyhedra, s => s with { ShowFaces = true, ShowEdges = false }) },
            AppearanceAction.EdgesOnly => app with { ByPolyhedron = Edit(app.ByPolyhedron, polyhedra, s => s with { ShowFaces = false, ShowEdges = true }) },
            AppearanceAction.SetColor when color is not null => app with
            {
                ByAtom = Edit(app.ByAtom, atomIndices, s => s with { Color = color }),
                ByPolyhedron = Edit(app.ByPolyhedron, polyhedra, s => s with { FaceColor = color }),
                ByBond = Edit(app.ByBond, bonds, s => s with { Color = color }),
            },
            AppearanceAction.SetOpacity when opacity is not null => app with
            {
                ByAtom = Edit(app.ByAtom, atomIndices, s => s with { Opacity = opacity }),
                ByPolyhedron = Edit(app.ByPolyhedron, polyhedra, s => s with { FaceOpacity = opacity }),
                ByBond = Edit(app.ByBond, bonds, s => s with { Opacity = opacity }),
            },
            AppearanceAction.ResetColor => app with
            {
                ByAtom = Edit(app.ByAtom, atomIndices, s => s with { Color = null }),
                ByPolyhedron = Edit(app.ByPolyhedron, polyhedra, s => s with { FaceColor = null }),
                ByBond = Edit(app.ByBond, bonds, s => s with { Color = null }),
            },
            AppearanceAction.HideSelection => app with
            {
                ByImage = Edit(app.ByImage, atoms.Select(Image), s => s with { Visible = false }),
                ByPolyhedron = Edit(app.ByPolyhedron, polyhedra, s => s with { Visible = false }),
                RemovedBonds = Union(app.RemovedBonds, BondClasses(structure, bonds)),
            },
            // Every visibility rule cleared: the convention decides again what shows.
            AppearanceAction.ShowAll => app with
            {
                AtomDefault = app.AtomDefault with { Visible = null },
                ByElement = Edit(app.ByElement, app.ByElement.Keys.ToList(), s => s with { Visible = null }),
                BySite = Edit(app.BySite, app.BySite.Keys.ToList(), s => s with { Visible = null }),
                ByAtom = Edit(app.ByAtom, app.ByAtom.Keys.ToList(), s => s with { Visible = null }),
                ByImage = Edit(app.ByImage, app.ByImage.Keys.ToList(), s => s with { Visible = null }),
                ByPolyhedron = Edit(app.ByPolyhedron, app.ByPolyhedron.Keys.ToList(), s => s with { Visible = null }),
            },
            // A bond length limit of zero leaves the atoms without bonds.
            AppearanceAction.NoBondsSite => app with { BySite = Edit(app.BySite, sites, s => s with { MaxBondLength = 0 }) },
            AppearanceAction.NoBondsElement => app with { ByElement = Edit(app.ByElement, elements, s => s with { MaxBondLength = 0 }) },
            AppearanceAction.AutomaticBonds => app with
            {
                BySite = Edit(app.BySite, sites, s => s with { MaxBondLength = null }),
                ByElement = Edit(app.ByElement, elements, s => s with { MaxBondLength = null }),
            },
            AppearanceAction.SetMaxBondLength when length is not null => app with { BySite = Edit(app.BySite, sites, s => s with { MaxBondLength = length }) },
            AppearanceAction.RemoveBonds => app with { RemovedBonds = Union(app.RemovedBonds, BondClasses(structure, bonds)) },
            AppearanceAction.RestoreBonds => app with { RemovedBonds = ImmutableHashSet<int>.Empty },
            _ => app,
        };
    }

    /// <summary>The set union; the set itself is returned when every key is already present.</summary>
    private static ImmutableHashSet<int> Union(ImmutableHashSet<int> set, IReadOnlySet<int> add) =>
        add.All(set.Contains) ? set : set.Union(add);

    /// <summary>The set difference; the set itself is returned when no key is present.</summary>
    private static ImmutableHashSet<int> Except(ImmutableHashSet<int> set, IReadOnlySet<int> remove) =>
        remove.Any(set.Contains) ? set.Except(remove) : set;

    /// <summary>Keeps <paramref name="atoms"/>: hides atoms by default, clears the visibility of every element
    /// and site rule, and shows the given atoms together with the atoms bonded to them.</summary>
    private static CrystalAppearance Isolate(
        CrystalAppearance app, CrystalStructure structure, List<CrystalItemInfo> atoms)
    {
        // With no atoms chosen, the appearance is returned unchanged rather than hiding
        // everything.
        if (atoms.Count == 0) return app;
        var sites = new HashSet<int>(atoms.Select(t => t.AtomIndex));
        foreach (var bond in structure.Bonds)
        {
            // Both ends are checked, so a neighbour is shown whichever side of the bond the chosen
            // atom is on. Only directly bonded sites are added, not their neighbours.
            if (atoms.Any(t => t.AtomIndex == bond.First)) sites.Add(bond.Second);
            if (atoms.Any(t => t.AtomIndex == bond.Second)) sites.Add(bond.First);
        }
        return app with
               {
                   AtomDefault = app.AtomDefault with { Visible = false },
                   ByElement = Edit(app.ByElement, app.ByElement.Keys.ToList(), s => s with { Visible = null }),
                   BySite = Edit(app.BySite, app.BySite.Keys.ToList(), s => s with { Visible = null }),
                   ByAtom = Edit(app.ByAtom, sites, s => s with { Visible = true })
               };
    }

    /// <summary>Applies <paramref name="edit"/> to the rule stored under each key, a missing rule reading as a
    /// new style, and returns the original rules when nothing changed.</summary>
    private static ImmutableDictionary<TKey, TStyle> Edit<TKey, TStyle>(
        ImmutableDictionary<TKey, TStyle> rules, IEnumerable<TKey> keys, Func<TStyle, TStyle> edit)
        where TKey : notnull where TStyle : class, new()
    {
        var builder = rules.ToBuilder();
        // Distinct keeps a duplicated key from being edited twice; an edit applied to its own
        // output could differ from applying it once.
        foreach (var key in keys.Distinct())
            builder[key] = edit(rules.TryGetValue(key, out var rule) ? rule : new TStyle());
        // Reusing the old dictionary when every key already held an equal rule keeps the result
        // reference-equal, so an edit that changes nothing yields the same appearance instance.
        return builder.Count == rules.Count && builder.All(p => rules.TryGetValue(p.Key, out var rule) && Equals(rule, p.Value))
                   ? rules
                   : builder.ToImmutable();
    }
}

/// <summary>A colour option: its name and the colour it stands for.</summary>
public sealed record AppearanceColorOption(string Name, Rgba? Color)
{
    public Rgba? Color { get; } = Color;
}

/// <summary>A named appearance preset: its edit and display settings.</summary>
internal sealed record AppearancePreset(string Name,
                                        Func<CrystalAppearance, CrystalAppearance> Edit,
                                        int BackgroundIndex = 0,
                                        int OutlineIndex = 0,
                                        bool ShowLabels = false,
                                        bool PolyhedraStyle = false)
{
    public string Name { get; } = Name;
    public Func<CrystalAppearance, CrystalAppearance> Edit { get; } = Edit;
    public int BackgroundIndex { get; } = BackgroundIndex;
    public int OutlineIndex { get; } = OutlineIndex;
    public bool ShowLabels { get; } = ShowLabels;
    public bool PolyhedraStyle { get; } = PolyhedraStyle;
}
