/*
 * Loads, saves and restores a structure's appearance, builds the editor rows from it, writes row
 * edits back into it, and links bond row selection between the list and the 3D scene. Stored
 * appearance is keyed by the active work folder and AppearanceKey. LoadAppearance and
 * RestoreAppearanceSnapshot reset `appearance`, then call BuildRows and SyncFromAppearance. Row
 * edits return through OnRowChanged and WriteRow into appearance.Apply. While values are being
 * loaded, the shared syncingAppearance flag is set so that OnRowChanged does not write them back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive;
using ReactiveUI.SourceGenerators;
using Brivirel.Models.Results;
using Brivirel.ViewModels.Base;
using Viewer3D;
using Viewer3D.Crystal;

namespace Brivirel.ViewModels.Results.Structure;

public partial class CrystalStructureViewModel : ViewModelPageBase, IBondDrawingTarget
{
    /// <summary>Loads the saved entry for the work folder and key, when persistence is on.
    /// Returns true only when the same entry was already loaded and the current appearance
    /// was kept.</summary>
    private bool LoadAppearance(bool sameAtoms, bool forget = false)
    {
        // The id stays null when persistence is off or the folder or key is blank, so nothing is
        // read from or saved to the store.
        var folder = AppState?.FolderWorkActive;
        (string WorkFolder, string Key)? id =
            PersistAppearance && !string.IsNullOrWhiteSpace(folder) && !string.IsNullOrWhiteSpace(AppearanceKey)
            ? (folder!, AppearanceKey!) : null;
        // Equal nullable tuples count as the same entry, and two nulls are also equal. So with
        // persistence off and the same atoms, the store is never consulted again.
        if (sameAtoms && Equals(id, loadedAppearance))
        {
            // The appearance is rebuilt from the view base only when there is no id and a reset or
            // forget was asked for. In that case the method returns false; otherwise it keeps the
            // current appearance and returns true.
            var keep = (resetToBase || forget) && id is null;
            if (keep)
            {
                appearance.Reset(ViewBase(sameAtoms));
            }
            BuildRows(); SyncFromAppearance();
            return !keep;
        }
        // The id is recorded before loading, so SaveAppearance writes back to it and a repeat call
        // with the same id takes the early path above.
        loadedAppearance = id;
        var entry = id is { } key && structure is not null
            ? AppearanceStore?.Load(key.WorkFolder, key.Key) : null;
        AppearanceCameFromStore = entry is not null;
        // Background and outline stay as they are only when view choices are being carried over
        // and nothing was stored.
        var keepViewChoices = carryViewChoices && entry is null;
        appearance.Reset(entry is not null && structure is not null
            ? StructureAppearanceMapper.FromEntry(entry, structure) : ViewBase(sameAtoms));
        LoadPolyhedronChoice(entry?.PolyhedronSites);
        // OnRowChanged ignores edits while this is set; the finally block clears it even if
        // loading throws.
        syncingAppearance = true;
        try
        {
            if (!keepViewChoices)
            {
                // IndexOf gives -1 for a name not in the presets, which Math.Max turns into the
                // first preset. A missing entry looks up "Theme" and "Default".
                BackgroundIndex = Math.Max(0, AppearancePresets.Backgrounds.ToList()
                    .IndexOf(entry?.Background ?? "Theme"));
                OutlineIndex = Math.Max(0, AppearancePresets.Outlines.ToList()
                    .IndexOf(entry?.Outline ?? "Default"));
            }
            // With an id but no stored entry, these reset the sphere to its defaults (radius 6,
            // centre 0.5) and the bond length cap to null.
            if (id is not null)
            {
                LoadSphere(entry);
                LoadBondLength(entry);
            }
        }
        finally { syncingAppearance = false; }
        BuildRows(); SyncFromAppearance();
        return false;
    }

    /// <summary>
    /// Picks the base that a reset falls back to: the plain base, the base with the current view
    /// toggles carried over, or the base merged with the user's appearance against the previous
    /// base. The merge uses the current base when there is no previous one.
    /// </summary>
    private CrystalAppearance ViewBase(bool sameAtoms)
    {
        if (!carryViewChoices)
        {
            return baseAppearance;
        }
        if (!KeepUserAppearance)
        {
            return CarryViewChoices(baseAppearance, appearance.Current);
        }
        return CarryUserAppearance(baseAppearance, appearance.Current,
            previousBaseAppearance ?? baseAppearance, sameAtoms);
    }

    /// <summary>The next base with the view toggles, label size and default label text of the
    /// current appearance carried over.</summary>
    internal static CrystalAppearance CarryViewChoices(CrystalAppearance next, CrystalAppearance current)
    {
        // Only LabelText is taken from the current atom default; every other AtomDefault value
        // comes from the next base.
        return next with
        {
            ShowAtoms = current.ShowAtoms,
            ShowBonds = current.ShowBonds,
            ShowCell = current.ShowCell,
            ShowPolyhedronCenters = current.ShowPolyhedronCenters,
            LabelSize = current.LabelSize,
            AtomDefault = next.AtomDefault with { LabelText = current.AtomDefault.LabelText },
        };
    }

    /// <summary>Removed bond rows as stable keys, or null when none are removed.</summary>
    private List<StructureRemovedBond>? RemovedBondKeys()
    {
        // Null, rather than an empty list, tells RemapRemovedBonds there is nothing to remap.
        if (structure is not { } current || appearance.Current.RemovedBonds.Count <= 0)
        {
            return null;
        }
        // Rows are turned into keys against the structure they belong to, so they can be mapped
        // onto the rows of a later structure.
        return BondRowKeys.ToKeys(current, appearance.Current.RemovedBonds).ToList();
    }

    /// <summary>Maps removed bond keys back onto the rows of the current structure.</summary>
    private void RemapRemovedBonds(List<StructureRemovedBond>? keys)
    {
        if (keys is null || structure is null)
        {
            return;
        }
        var rows = BondRowKeys.FromKeys(structure, keys);
        // When the mapped rows match what is already removed, the reset and the resync are
        // skipped.
        if (rows.SetEquals(appearance.Current.RemovedBonds))
        {
            return;
        }
        appearance.Reset(appearance.Current with { RemovedBonds = rows });
        SyncFromAppearance();
    }

    private void SaveAppearance()
    {
        // Saving needs persistence on, an id recorded by LoadAppearance, and a structure.
        if (!PersistAppearance || loadedAppearance is not { } id || structure is null)
        {
            return;
        }
        var (folder, key) = id;
        var entry = CaptureAppearanceSnapshot(key);
        if (entry is not null)
        {
            AppearanceStore?.Save(folder, entry);
        }
    }

    public StructureAppearanceEntry? CaptureAppearanceSnapshot(string key)
    {
        if (structure is null)
        {
            return null;
        }
        // The indices are clamped into the preset range. For example, index 9 with three presets
        // saves the last preset and -1 saves the first.
        var background = AppearancePresets.Backgrounds[Math.Clamp(BackgroundIndex, 0,
            AppearancePresets.Backgrounds.Count - 1)];
        var outline = AppearancePresets.Outlines[Math.Clamp(OutlineIndex, 0,
            AppearancePresets.Outlines.Count - 1)];
        var entry = StructureAppearanceMapper.ToEntry(key, appearance.Current, background, outline, structure);
        // Null means no polyhedron choice was made, so loading this entry later leaves the sites'
        // shown state alone.
        entry.PolyhedronSites = polyhedronChoiceMade
            ? PolyhedronSites.Where(s => s.IsShown).Select(s => s.Label).ToList()
            : null;
        SaveSphere(entry);
        entry.MaxBondLength = MaxBondLength;
        return entry;
    }

    public void RestoreAppearanceSnapshot(StructureAppearanceEntry entry)
    {
        if (structure is null)
        {
            return;
        }
        // The previous value is restored in the finally block, not cleared, so a caller that
        // already set settingStructure keeps it set.
        var wasSettingStructure = settingStructure;
        settingStructure = true;
        syncingAppearance = true;
        try
        {
            appearance.Reset(StructureAppearanceMapper.FromEntry(entry, structure));
            // A background or outline name not in the presets falls back to index 0.
            BackgroundIndex = Math.Max(0, AppearancePresets.Backgrounds.ToList().IndexOf(entry.Background));
            OutlineIndex = Math.Max(0, AppearancePresets.Outlines.ToList().IndexOf(entry.Outline));
            LoadSphere(entry);
            LoadBondLength(entry);
            LoadPolyhedronChoice(entry.PolyhedronSites);
        }
        finally
        {
            syncingAppearance = false;
            settingStructure = wasSettingStructure;
        }
        // Rows are rebuilt and synced only after both flags are back, and then Rebuild is called
        // with false.
        BuildRows(); SyncFromAppearance();
        Rebuild(false);
    }

    private void LoadBondLength(StructureAppearanceEntry? entry)
    {
        // Only caps from 0.5 to 3.5 are accepted; anything else, for example 4.0, becomes null.
        MaxBondLength = entry?.MaxBondLength is double length and >= 0.5 and <= 3.5 ? length : (double?)null;
    }

    /// <summary>Writes the clip sphere only when it differs from the defaults.</summary>
    private void SaveSphere(StructureAppearanceEntry entry)
    {
        // Exact comparison with the defaults: not a sphere, radius 6, centre 0.5 on each axis. A
        // default sphere leaves the entry's sphere fields as they are.
        if (!IsSphere && SphereRadius == 6 && SphereCenterX == 0.5 && SphereCenterY == 0.5 && SphereCenterZ == 0.5)
        {
            return;
        }
        // Clip is null for a non-sphere, but radius and centre are still written. For example, a
        // radius changed to 8 is saved even without sphere clipping.
        entry.Clip = IsSphere ? "Sphere" : null;
        entry.SphereRadius = SphereRadius;
        entry.SphereCenterX = SphereCenterX;
        entry.SphereCenterY = SphereCenterY;
        entry.SphereCenterZ = SphereCenterZ;
    }

    private void LoadSphere(StructureAppearanceEntry? entry)
    {
        // Case-sensitive: only the exact text "Sphere" turns sphere clipping on.
        IsSphere = string.Equals(entry?.Clip, "Sphere", StringComparison.Ordinal);
        // Radii outside 1 to 20, or missing, fall back to 6.
        SphereRadius = entry?.SphereRadius is double radius and >= 1 and <= 20 ? radius : 6;
        SphereCenterX = StoredCenter(entry?.SphereCenterX);
        SphereCenterY = StoredCenter(entry?.SphereCenterY);
        SphereCenterZ = StoredCenter(entry?.SphereCenterZ);
    }

    /// <summary>A stored fractional centre coordinate, or the cell's middle when missing or out of range.</summary>
    private static double StoredCenter(double? value)
    {
        // For example, 1.2 or a missing value gives 0.5, while 0 and 1 are kept.
        return value is double center and >= 0 and <= 1 ? center : 0.5;
    }

    private void LoadPolyhedronChoice(List<string>? shown)
    {
        // A null list records that no choice was made, and every site keeps its current IsShown
        // value.
        polyhedronChoiceMade = shown is not null;
        if (shown is null)
        {
            return;
        }
        settingStructure = true;
        try
        {
            foreach (var site in PolyhedronSites)
            {
                // A site that is not available is always hidden; an available one is shown when
                // PolyhedronSiteMatch.Find finds it in the stored labels.
                site.IsShown = site.IsAvailable && PolyhedronSiteMatch.Find(site, PolyhedronSites, shown) != null;
            }
        }
        finally { settingStructure = false; }
    }

    /// <summary>Rows: one per composition element and one per drawn atom site; polyhedron rows
    /// one per centre site.</summary>
    private void BuildRows()
    {
        if (structure is null)
        {
            AtomRows = Array.Empty<AppearanceRowOption>();
            PolyhedronRows = Array.Empty<AppearanceRowOption>();
            return;
        }
        var rows = new List<AppearanceRowOption>();
        // Groups keep the order in which elements first appear. Each group yields its element row
        // followed by its distinct site rows.
        foreach (var group in structure.Atoms.GroupBy(CrystalAppearance.ElementKey, StringComparer.Ordinal))
        {
            rows.Add(new AppearanceRowOption(AppearanceRowKind.Element, group.Key, group.Key, -1, OnRowChanged));
            // Only sites whose atoms are drawn contribute rows.
            foreach (var site in group.Select(a => a.SiteIndex).Where(s => s >= 0).Distinct())
            {
                // A site without a label takes the element key as its title.
                rows.Add(new AppearanceRowOption(AppearanceRowKind.Site, SiteLabel(site) ?? group.Key,
                    group.Key, site, OnRowChanged));
            }
        }
        AtomRows = rows;
        var sites = new List<AppearanceRowOption>();

        // The unsigned cast rejects negative and too-large centre indices in one comparison; for
        // example, -1 becomes a huge value.
        foreach (var center in structure.Polyhedra.Select(p => p.Center).Where(c => (uint)c < (uint)structure.Atoms.Count))
        {
            var site = structure.Atoms[center];
            // Duplicate site indices and atoms with a negative SiteIndex produce no extra
            // polyhedron row.
            if (site.SiteIndex >= 0 && !sites.Any(r => r.Site == site.SiteIndex))
            {
                sites.Add(new AppearanceRowOption(AppearanceRowKind.PolyhedronSite, SiteLabel(site.SiteIndex) ?? site.Label,
                    CrystalAppearance.ElementKey(site), site.SiteIndex, OnRowChanged));
            }
        }
        PolyhedronRows = sites;
    }

    /// <summary>Loads the rows' values from the current appearance.</summary>
    private void LoadRows()
    {
        // Values are layered: default, then element style over it, then site style for site rows.
        var a = appearance.Current;
        foreach (var row in AtomRows)
        {
            var atom = a.ByElement.TryGetValue(row.Element, out var byElement) ? byElement.Over(a.AtomDefault) : a.AtomDefault;
            if (row.Kind == AppearanceRowKind.Site && a.BySite.TryGetValue(row.Site, out var bySite))
            {
                atom = bySite.Over(atom);
            }
            // Missing values fall back to visible, the void or element colour, opacity 1 and scale
            // 1.
            row.Load(atom.Visible ?? true, atom.Color ?? AtomColor(row),
                atom.Opacity ?? 1, atom.RadiusScale ?? 1, true, true, atom.MaxBondLength);
        }
        foreach (var row in PolyhedronRows)
        {
            var parent = a.PolyhedronByElement.TryGetValue(row.Element, out var byElement)
                ? byElement.Over(a.PolyhedronDefault) : a.PolyhedronDefault;
            if (a.PolyhedronBySite.TryGetValue(row.Site, out var bySite))
            {
                parent = bySite.Over(parent);
            }
            // Face opacity falls back to PolyhedronOpacity. Radius scale is fixed at 1 and there
            // is no bond length for polyhedron rows.
            row.Load(parent.Visible ?? true, parent.FaceColor ?? PolyhedronColor(row),
                parent.FaceOpacity ?? PolyhedronOpacity, 1, parent.ShowFaces ?? true,
                parent.ShowEdges ?? true, null);
        }
    }

    private Rgba AtomColor(AppearanceRowOption row)
    {
        // The void colour applies when any void atom has this element; for a site row, the atom
        // must also sit on the row's site.
        return structure is not null && structure.Atoms.Any(at =>
            at.IsVoid && CrystalAppearance.ElementKey(at) == row.Element &&
            (row.Kind == AppearanceRowKind.Element || at.SiteIndex == row.Site))
            ? VoidColor : ElementColor(row.Element);
    }

    private Rgba PolyhedronColor(AppearanceRowOption row)
    {
        // Uses the colour of the first polyhedron centred on an atom of this site. When there is
        // none, or it has no colour, the element colour is used.
        var polyhedron = structure?.Polyhedra.FirstOrDefault(p =>
            (uint)p.Center < (uint)structure.Atoms.Count && structure.Atoms[p.Center].SiteIndex == row.Site)?.Color;
        return polyhedron ?? ElementColor(row.Element);
    }

    /// <summary>Apparent color of an element when no exact-source row carries one.</summary>
    private static Rgba ElementColor(string element)
    {
        // Elements not in the table get opaque mid grey.
        return ElementTable.TryGet(element, out var info) ? info.Color : new Rgba(128, 128, 128, 255);
    }

    /// <summary>A row edit, written into the appearance unless the rows are being synced.</summary>
    private void OnRowChanged(AppearanceRowOption row, string field)
    {
        // Without this check, every value that LoadRows puts into a row would be written straight
        // back into the appearance.
        if (syncingAppearance)
        {
            return;
        }
        // The second argument joins kind, element, site and field, for example
        // "row:Site:Fe:2:Opacity".
        appearance.Apply(a => WriteRow(a, row, field), $"row:{row.Kind}:{row.Element}:{row.Site}:{field}");
    }

    private void SetRowColor(AppearanceRowColorChoice choice)
    {
        // A preset with no colour clears the stored colour, so LoadRows falls back to the void,
        // polyhedron or element colour.
        if (choice.Option.Color is { } color)
        {
            choice.Row.Color = color;
        }
        else
        {
            appearance.Apply(a => WriteRow(a, choice.Row, "ResetColor"), null);
        }
    }

    private static CrystalAppearance WriteRow(CrystalAppearance a, AppearanceRowOption row, string field)
    {
        if (row.Kind == AppearanceRowKind.PolyhedronSite)
        {
            // A site without its own polyhedron style starts from PolyhedronStyle.Empty.
            var prefs = a.PolyhedronBySite.TryGetValue(row.Site, out var choice) ? choice : PolyhedronStyle.Empty;
            prefs = field switch
            {
                nameof(row.IsShown) => prefs with { Visible = row.IsShown },
                nameof(row.Color) => prefs with { FaceColor = row.Color },
                "ResetColor" => prefs with { FaceColor = null },
                nameof(row.Opacity) => prefs with { FaceOpacity = Math.Clamp(row.Opacity, 0, 1) },
                nameof(row.ShowFaces) => prefs with { ShowFaces = row.ShowFaces },
                nameof(row.ShowEdges) => prefs with { ShowEdges = row.ShowEdges },
                _ => prefs,
            };
            return a with { PolyhedronBySite = a.PolyhedronBySite.SetItem(row.Site, prefs) };
        }
        Func<AtomStyle, AtomStyle> write = field switch
        {
            nameof(row.IsShown) => (AtomStyle s) => s with { Visible = row.IsShown },
            nameof(row.Color) => s => s with { Color = row.Color },
            "ResetColor" => s => s with { Color = null },
            nameof(row.Opacity) => s => s with { Opacity = Math.Clamp(row.Opacity, 0.2, 1) },
            nameof(row.RadiusScale) => s => s with { RadiusScale = row.RadiusScale },
            nameof(row.MaxBondLength) => s => s with { MaxBondLength = (double?)row.MaxBondLength },
            _ => (AtomStyle s) => s,
        };
        // Site rows write to BySite and element rows to ByElement, matching the layering LoadRows
        // reads back.
        if (row.Kind == AppearanceRowKind.Site)
        {
            var style = a.BySite.TryGetValue(row.Site, out var choice) ? choice : AtomStyle.Empty;
            return a with { BySite = a.BySite.SetItem(row.Site, write(style)) };
        }
        var byElementStyle = a.ByElement.TryGetValue(row.Element, out var byElementChoice)
            ? byElementChoice : AtomStyle.Empty;
        return a with { ByElement = a.ByElement.SetItem(row.Element, write(byElementStyle)) };
    }

    /// <summary>Publishes the colour legend and the hidden-atom count: real while drawn, silent
    /// (empty / zero) before the first draw.</summary>
    private void PublishAppearanceResults()
    {
        // With no scene, the count is 0 and the text is empty.
        HiddenAtomCount = crystalScene?.HiddenAtomCount ?? 0;
        HiddenAtomsText = HiddenAtomCount switch
        {
            0 => string.Empty,
            1 => "1 atom hidden",
            _ => string.Create(CultureInfo.InvariantCulture, $"{HiddenAtomCount} atoms hidden"),
        };
        // The legend is filled only for a colour scheme other than Element.
        ColorLegend = appearance.Current.ColorScheme != AtomColorScheme.Element
            ? crystalScene?.ColorLegend ?? System.Array.Empty<ColorLegendEntry>()
            : System.Array.Empty<ColorLegendEntry>();
    }

    System.IObservable<Unit> IBondDrawingTarget.BondDrawingChanged => bondDrawingChanged;
    System.IObservable<IReadOnlyList<int>> IBondDrawingTarget.SelectedBondRows => selectedBondRows;
    /// <summary>
    /// Bond rows are read straight from the current appearance, so undo or reset changes them too.
    /// </summary>
    IReadOnlySet<int> IBondDrawingTarget.RemovedBondRows => appearance.Current.RemovedBonds;

    void IBondDrawingTarget.RemoveBondRows(IReadOnlyCollection<int> rows) => EditBondRows(rows, true);
    void IBondDrawingTarget.RestoreBondRows(IReadOnlyCollection<int> rows) => EditBondRows(rows, false);
    void IBondDrawingTarget.SelectBondRows(IReadOnlyCollection<int> rows) => SelectBondRows(rows);

    private void EditBondRows(IReadOnlyCollection<int> rows, bool remove)
    {
        // Without a structure or with no rows, nothing is applied.
        if (structure is not { } current || rows.Count == 0)
        {
            return;
        }
        appearance.Apply(a => AppearanceActions.EditRows(a, current, rows, remove), null);
    }

    private void SelectBondRows(IReadOnlyCollection<int> rows)
    {
        if (crystalScene is null || structure is not { } model || drawnStructure is not { } atoms)
        {
            return;
        }
        // Bond rows become source indices, and these are matched against the SourceIndex of each
        // drawn bond.
        var selected = AppearanceActions.RowClasses(structure, rows);
        // The list choice replaces the whole scene selection rather than adding to it.
        selection.Clear();
        foreach (var id in crystalScene.Scene.Items.Select(i => i.Id))
        {
            // The unsigned check skips scene bonds whose index is outside the drawn bond list.
            if (crystalScene.Lookup(id) is { Kind: CrystalItemKind.Bond } bond
                && (uint)bond.BondIndex < (uint)atoms.Bonds.Count
                && selected.Contains(atoms.Bonds[bond.BondIndex].SourceIndex))
            {
                selection.Add(id);
            }
        }
        // While this field is set, PublishSelectedBondRows records these rows instead of emitting
        // them; the finally block clears it even if publishing throws.
        rowsFromList = rows.Distinct().Order().ToList();
        try { PublishSelection(); }
        finally { rowsFromList = null; }
    }

    private void PublishSelectedBondRows()
    {
        // A selection made from the list is recorded as published without echoing it back.
        if (rowsFromList is not null)
        {
            publishedBondRows = rowsFromList;
            return;
        }
        // Only selected scene items that resolve to bonds give bond indices.
        var picked = selection.Select(id => crystalScene?.Lookup(id))
            .OfType<CrystalItemInfo>().Where(t => t.Kind == CrystalItemKind.Bond)
            .Select(t => t.BondIndex).ToList();
        // Coordination mode publishes no bond rows.
        IReadOnlyList<int> rows = structure is not null && !IsCoordinationMode
            ? AppearanceActions.BondClasses(structure, picked).Order().ToList()
            : Array.Empty<int>();
        // Both lists are sorted, so an order-sensitive compare is enough to skip emitting an
        // unchanged selection.
        if (rows.SequenceEqual(publishedBondRows))
        {
            return;
        }
        publishedBondRows = rows;
        selectedBondRows.OnNext(rows);
    }
}

partial class CrystalStructureViewModel
{
    [Reactive] public partial bool HasCoordinationSource { get; private set; }

    /// <summary>
    /// Private setters mean only this class changes these. While IsCoordinationMode is true,
    /// PublishSelectedBondRows publishes an empty list.
    /// </summary>
    [Reactive] public partial bool IsCoordinationMode { get; private set; }
}
