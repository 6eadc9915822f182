/*
 * Converts a crystal viewer appearance to a flat list of persisted rules and back again. ToEntry
 * walks each style layer in turn: the atom default, element, site, atom, image, then the matching
 * polyhedron layers. It emits one rule for each non-empty style and keys atoms by label and
 * ordinal rather than by raw index, so the rules can be matched against a structure on reload.
 * FromEntry starts from the default appearance and folds each rule in through Add, which turns
 * labels back into indices with Find and ignores rules that no longer match. On the way back in,
 * values are clamped to fixed ranges, and anything unparseable becomes null.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Brivirel.Models.Results;
using Viewer3D;
using Viewer3D.Crystal;

namespace Brivirel.ViewModels.Results.Structure;

/// <summary>
/// Translates between the viewer's <see cref="CrystalAppearance"/> and the transport rule
/// list.
/// </summary>
internal static class StructureAppearanceMapper
{
    /// <summary>
    /// Builds the persisted entry from the viewer's appearance.
    /// </summary>
    /// <param name="phaseLabel">Label of the phase, used to match on reload.</param>
    /// <param name="app">Current appearance of the viewer.</param>
    /// <param name="background">Viewport background colour text.</param>
    /// <param name="outline">Outline colour text.</param>
    /// <param name="structure">Structure the appearance belongs to.</param>
    public static StructureAppearanceEntry ToEntry(
        string phaseLabel,
        CrystalAppearance app,
        string background,
        string outline,
        CrystalStructure structure)
    {
        ArgumentNullException.ThrowIfNull(app);
        ArgumentNullException.ThrowIfNull(structure);

        // Rules are appended in a fixed layer order. On reload, a later rule for the same key
        // replaces an earlier one through SetItem.
        var rules = new List<StructureAppearanceRule>();

        // The default rule has no key, so the no-op action leaves Label, Element and Ordinal
        // unset.
        AddAtom(rules, "Default", app.AtomDefault, _ => { });

        foreach (KeyValuePair<string, AtomStyle> pair in app.ByElement)
        {
            (string? element, AtomStyle style) = pair;
            AddAtom(rules, "Element", style, r => r.Element = element);
        }

        foreach (KeyValuePair<int, AtomStyle> pair in app.BySite)
        {
            (int site, AtomStyle style) = pair;
            // The site layer is keyed by site index, but the rule stores the label of the first
            // atom on that site. A site with no atom produces no rule, and on reload Find with
            // ordinal 0 recovers that same atom.
            int? atom = SiteAtom(structure, site);
            if (atom is { } idx)
                AddAtom(rules, "Site", style, r => r.Label = structure.Atoms[idx].Label);
        }

        foreach (KeyValuePair<int, AtomStyle> pair in app.ByAtom)
        {
            (int atom, AtomStyle style) = pair;
            // The unsigned cast rejects negative and too-large indices in one comparison; for
            // example, -1 becomes 4294967295, which is never below Count.
            if ((uint)atom < (uint)structure.Atoms.Count)
                AddAtom(rules, "Atom", style, r => Key(r, structure, atom));
        }

        foreach (KeyValuePair<AtomImage, AtomStyle> pair in app.ByImage)
        {
            (AtomImage image, AtomStyle style) = pair;
            // Image rules store the atom's label and ordinal plus the lattice offset, so the pair
            // can be rebuilt as an AtomImage on reload.
            if ((uint)image.Atom < (uint)structure.Atoms.Count)
                AddAtom(rules, "Image", style, r =>
                {
                    Key(r, structure, image.Atom);
                    r.A = image.Offset.A;
                    r.B = image.Offset.B;
                    r.C = image.Offset.C;
                });
        }

        AddPolyhedron(rules, "PolyhedronDefault", app.PolyhedronDefault, _ => { });

        foreach (KeyValuePair<string, PolyhedronStyle> pair in app.PolyhedronByElement)
        {
            (string? element, PolyhedronStyle style) = pair;
            AddPolyhedron(rules, "PolyhedronElement", style, r => r.Element = element);
        }

        foreach (KeyValuePair<int, PolyhedronStyle> pair in app.PolyhedronBySite)
        {
            (int site, PolyhedronStyle style) = pair;
            int? atom = SiteAtom(structure, site);
            if (atom is { } idx)
                AddPolyhedron(rules, "PolyhedronSite", style,
                    r => r.Label = structure.Atoms[idx].Label);
        }

        foreach (KeyValuePair<int, PolyhedronStyle> pair in app.ByPolyhedron)
        {
            (int index, PolyhedronStyle style) = pair;
            // Both the polyhedron index and its centre atom must be in range. The rule is keyed by
            // the centre atom's label and ordinal, and IndexOfCenter maps it back to a polyhedron
            // index on reload.
            if ((uint)index < (uint)structure.Polyhedra.Count
                && (uint)structure.Polyhedra[index].Center < (uint)structure.Atoms.Count)
                AddPolyhedron(rules, "Polyhedron", style,
                    r => Key(r, structure, structure.Polyhedra[index].Center));
        }

        // RemovedBonds is written as null when no bonds were removed, so an empty set is not
        // persisted.
        return new()
        {
            PhaseLabel = phaseLabel,
            ShowAtoms = app.ShowAtoms,
            ShowBonds = app.ShowBonds,
            ShowCell = app.ShowCell,
            ShowPolyhedronCenters = app.ShowPolyhedronCenters,
            ColorScheme = app.ColorScheme.ToString(),
            LabelSize = app.LabelSize,
            Background = background,
            Outline = outline,
            Rules = rules,
            RemovedBonds = app.RemovedBonds.Count > 0
                ? BondRowKeys.ToKeys(structure, app.RemovedBonds).ToList()
                : null,
        };
    }

    /// <summary>
    /// Builds the viewer's appearance from a persisted entry.
    /// </summary>
    /// <param name="entry">Persisted appearance.</param>
    /// <param name="structure">Structure the appearance will be applied to.</param>
    public static CrystalAppearance FromEntry(
        StructureAppearanceEntry entry,
        CrystalStructure structure)
    {
        ArgumentNullException.ThrowIfNull(entry);
        ArgumentNullException.ThrowIfNull(structure);

        // Starting from CrystalAppearance.Default means any layer without rules keeps its default.
        // Enum.TryParse also accepts numeric text such as "99", which IsDefined rejects, so that
        // value falls back to Element. A NaN, infinite or non-positive LabelSize becomes null.
        var app = CrystalAppearance.Default with
        {
            ShowAtoms = entry.ShowAtoms,
            ShowBonds = entry.ShowBonds,
            ShowCell = entry.ShowCell,
            ShowPolyhedronCenters = entry.ShowPolyhedronCenters,
            ColorScheme = Enum.TryParse(entry.ColorScheme, out AtomColorScheme scheme)
                          && Enum.IsDefined(scheme)
                ? scheme
                : AtomColorScheme.Element,
            LabelSize = entry.LabelSize is { } size && double.IsFinite(size) && size > 0
                ? size
                : null,
        };

        // A null rule list is treated as empty. Rules are applied in stored order.
        foreach (StructureAppearanceRule rule in entry.Rules ?? [])
        {
            app = Add(app, rule, structure);
        }

        // A null or empty list keeps the default RemovedBonds instead of replacing it.
        if (entry.RemovedBonds is { Count: > 0 } removed)
        {
            app = app with { RemovedBonds = BondRowKeys.FromKeys(structure, removed) };
        }

        return app;
    }

    private static CrystalAppearance Add(
        CrystalAppearance app,
        StructureAppearanceRule rule,
        CrystalStructure structure)
    {
        // Level text must match the strings ToEntry writes exactly. An unknown level, or a case
        // whose guard fails, falls through to default, and that rule is dropped without error.
        switch (rule.Level)
        {
            case "Default":
                return app with { AtomDefault = AtomOf(rule) };

            // Element keys pass through ElementTable.Normalize before use, so entries differing
            // only in how the element is written share one key.
            case "Element" when !string.IsNullOrWhiteSpace(rule.Element):
                return app with
                {
                    ByElement = app.ByElement.SetItem(
                        ElementTable.Normalize(rule.Element), AtomOf(rule)),
                };

            // Site rules always look up ordinal 0, the first atom with the label, mirroring
            // SiteAtom on save. An atom with a negative SiteIndex sits on no site, so the rule is
            // dropped.
            case "Site" when Find(structure, rule.Label, 0) is { } siteAtom
                             && structure.Atoms[siteAtom].SiteIndex >= 0:
            {
                return app with
                {
                    BySite = app.BySite.SetItem(structure.Atoms[siteAtom].SiteIndex, AtomOf(rule)),
                };
            }

            // Label plus ordinal finds the atom even if indices moved, as long as the structure
            // still has that many atoms with the label.
            case "Atom" when Find(structure, rule.Label, rule.Ordinal) is { } atom:
                return app with { ByAtom = app.ByAtom.SetItem(atom, AtomOf(rule)) };

            case "Image" when Find(structure, rule.Label, rule.Ordinal) is { } imageAtom:
                return app with
                {
                    ByImage = app.ByImage.SetItem(
                        new AtomImage(imageAtom, new LatticeShift(rule.A, rule.B, rule.C)),
                        AtomOf(rule)),
                };

            case "PolyhedronDefault":
                return app with { PolyhedronDefault = PolyhedronOf(rule) };

            case "PolyhedronElement" when !string.IsNullOrWhiteSpace(rule.Element):
                return app with
                {
                    PolyhedronByElement = app.PolyhedronByElement.SetItem(
                        ElementTable.Normalize(rule.Element), PolyhedronOf(rule)),
                };

            case "PolyhedronSite" when Find(structure, rule.Label, 0) is { } polyhedronSiteAtom
                                       && structure.Atoms[polyhedronSiteAtom].SiteIndex >= 0:
            {
                return app with
                {
                    PolyhedronBySite = app.PolyhedronBySite.SetItem(
                        structure.Atoms[polyhedronSiteAtom].SiteIndex, PolyhedronOf(rule)),
                };
            }

            // The pattern `and >= 0` filters out the -1 that IndexOfCenter returns when no
            // polyhedron is centred on the atom.
            case "Polyhedron"
                when Find(structure, rule.Label, rule.Ordinal) is { } center
                     && IndexOfCenter(structure, center) is { } index and >= 0:
                return app with
                {
                    ByPolyhedron = app.ByPolyhedron.SetItem(index, PolyhedronOf(rule)),
                };

            default:
                return app;
        }
    }

    private static void AddAtom(
        List<StructureAppearanceRule> rules,
        string level,
        AtomStyle style,
        Action<StructureAppearanceRule> key)
    {
        // An empty style produces no rule, so unstyled entries in a layer leave nothing in the
        // file.
        if (style == AtomStyle.Empty)
            return;

        var rule = new StructureAppearanceRule
        {
            Level = level,
            Visible = style.Visible,
            Color = Format(style.Color),
            Opacity = style.Opacity,
            RadiusScale = style.RadiusScale,
            MaxBondLength = style.MaxBondLength,
            LabelText = style.LabelText?.ToString(),
            ShowLabel = style.ShowLabel,
        };

        // The key action runs after the common fields are set and fills only the identifying
        // fields, such as Label, Element, Ordinal or offset.
        key(rule);
        rules.Add(rule);
    }

    private static void AddPolyhedron(
        List<StructureAppearanceRule> rules,
        string level,
        PolyhedronStyle style,
        Action<StructureAppearanceRule> key)
    {
        if (style == PolyhedronStyle.Empty)
            return;

        var rule = new StructureAppearanceRule
        {
            Level = level,
            Visible = style.Visible,
            FaceColor = Format(style.FaceColor),
            FaceOpacity = style.FaceOpacity,
            ShowFaces = style.ShowFaces,
            EdgeColor = Format(style.EdgeColor),
            EdgeWidth = style.EdgeWidth,
            ShowEdges = style.ShowEdges,
        };

        key(rule);
        rules.Add(rule);
    }

    /// <summary>
    /// Values read back are clamped: opacity to 0–1, radius scale to 0.05–10, and maximum bond
    /// length to 0–3.5. For example, a RadiusScale of 25 becomes 10, and NaN becomes null.
    /// </summary>
    private static AtomStyle AtomOf(StructureAppearanceRule rule) => new()
    {
        Visible = rule.Visible,
        Color = Parse(rule.Color),
        Opacity = Finite(rule.Opacity, 0, 1),
        RadiusScale = Finite(rule.RadiusScale, 0.05, 10),
        MaxBondLength = Finite(rule.MaxBondLength, 0, 3.5),
        LabelText = Enum.TryParse(rule.LabelText, out AtomLabelText label)
                    && Enum.IsDefined(label)
            ? label
            : null,
        ShowLabel = rule.ShowLabel,
    };

    /// <summary>
    /// Face opacity is clamped to 0–1 and edge width to 0–20. A NaN or infinite width becomes null
    /// instead of clamped.
    /// </summary>
    private static PolyhedronStyle PolyhedronOf(StructureAppearanceRule rule) => new()
    {
        Visible = rule.Visible,
        FaceColor = Parse(rule.FaceColor),
        FaceOpacity = Finite(rule.FaceOpacity, 0, 1),
        ShowFaces = rule.ShowFaces,
        EdgeColor = Parse(rule.EdgeColor),
        EdgeWidth = rule.EdgeWidth is { } width && float.IsFinite(width)
            ? Math.Clamp(width, 0f, 20f)
            : null,
        ShowEdges = rule.ShowEdges,
    };

    private static double? Finite(double? value, double min, double max)
    {
        // Null, NaN and infinities all map to null; finite values are clamped, so Finite(1.4, 0,
        // 1) gives 1.
        return value is { } v && double.IsFinite(v) ? Math.Clamp(v, min, max) : null;
    }

    private static void Key(
        StructureAppearanceRule rule,
        CrystalStructure structure,
        int atom)
    {
        rule.Label = structure.Atoms[atom].Label;
        // The ordinal disambiguates atoms that share a label, and Find reverses it on reload.
        rule.Ordinal = Ordinal(structure, atom);
    }

    /// <summary>
    /// Zero-based position among the atoms that share this label, in document order.
    /// </summary>
    internal static int Ordinal(CrystalStructure structure, int atom)
    {
        string label = structure.Atoms[atom].Label;
        // Counts the earlier atoms with the same label. With labels [O1, Fe1, O1, O1], atom 3
        // gives 2. Each call scans every atom before the given one.
        return Enumerable.Range(0, atom).Count(i => structure.Atoms[i].Label == label);
    }

    /// <summary>
    /// Atom carrying <paramref name="label"/> and the given zero-based ordinal.
    /// </summary>
    internal static int? Find(CrystalStructure structure, string? label, int ordinal)
    {
        // A null label or a negative ordinal can never match, so it returns null without scanning.
        if (label is null || ordinal < 0)
            return null;

        for (int i = 0, seen = 0; i < structure.Atoms.Count; i++)
        {
            if (structure.Atoms[i].Label != label)
                continue;

            // The counter advances only on matching labels. With [O1, Fe1, O1, O1], Find("O1", 2)
            // returns 3, which is the inverse of Ordinal.
            if (seen++ == ordinal)
                return i;
        }

        return null;
    }

    /// <summary>
    /// First atom assigned to a site.
    /// </summary>
    private static int? SiteAtom(CrystalStructure structure, int site)
    {
        for (int i = 0; i < structure.Atoms.Count; i++)
        {
            // The lowest atom index wins when several atoms share a site.
            if (structure.Atoms[i].SiteIndex == site)
                return i;
        }

        return null;
    }

    private static int IndexOfCenter(CrystalStructure structure, int center)
    {
        for (int i = 0; i < structure.Polyhedra.Count; i++)
        {
            if (structure.Polyhedra[i].Center == center)
                return i;
        }

        // -1 means no polyhedron has this centre; the Polyhedron case in Add rejects it.
        return -1;
    }

    /// <summary>
    /// Renders a colour as <c>#AARRGGBB</c>, or null for "not set".
    /// </summary>
    internal static string? Format(Rgba? color) => color is { } c
        ? string.Create(System.Globalization.CultureInfo.InvariantCulture,
            $"#{c.A:X2}{c.R:X2}{c.G:X2}{c.B:X2}")
        : null;

    /// <summary>
    /// Parses <c>#AARRGGBB</c>; anything else is null rather than an exception, so a
    /// hand-edited file cannot take the viewer down.
    /// </summary>
    internal static Rgba? Parse(string? text)
    {
        // Only a '#' followed by eight hex digits is accepted. Any other length or prefix returns
        // null.
        if (text is null || text.Length != 9 || text[0] != '#'
            || !uint.TryParse(text.AsSpan(1), System.Globalization.NumberStyles.HexNumber,
                System.Globalization.CultureInfo.InvariantCulture, out uint value))
        {
            return null;
        }

        // The top byte is alpha, as Format writes it first. For example, "#80FF0000" gives red
        // 0xFF, green 0, blue 0 and alpha 0x80.
        return new Rgba(
            (byte)(value >> 16),
            (byte)(value >> 8),
            (byte)value,
            (byte)(value >> 24));
    }
}
