/*
 * Holds declarative display rules for a crystal structure as an immutable record, and resolves the
 * effective style of each atom, bond or polyhedron from them. Each Resolve method starts from the
 * matching default and folds in matching rule dictionaries from coarse to fine, passing the
 * accumulated style to the next rule's Over. Element-keyed lookups use ElementTable.Normalize of
 * CrystalSceneBuilder.MainElement, the same form ElementKey returns, so keys built with ElementKey
 * match them. Changes are made through with-expressions, and ShowAll returns a copy with all
 * visibility settings reset.
 */
using System.Collections.Immutable;

namespace Viewer3D.Crystal;

/// <summary>
/// 構造に対して宣言的に適用される表示条件。描画状態と見た目の規則を分離し、
/// 構造が変わっても条件を再利用できるようにする。
/// 適用順は元素既定、サイト、群、個別対象。より個別な規則が上書きする。
/// </summary>
public sealed record CrystalAppearance
{
    /// <summary>原子を表示するかどうか。</summary>
    public bool ShowAtoms { get; init; } = true;

    /// <summary>結合を表示するかどうか。</summary>
    public bool ShowBonds { get; init; } = true;

    /// <summary>単位格子の枠を表示するかどうか。</summary>
    public bool ShowCell { get; init; } = true;

    /// <summary>配位多面体の中心原子を表示するかどうか。</summary>
    public bool ShowPolyhedronCenters { get; init; } = true;

    /// <summary>注釈を表示するかどうか。</summary>
    public bool ShowAnnotations { get; init; } = true;

    /// <summary>原子の配色。</summary>
    public AtomColorScheme ColorScheme { get; init; } = AtomColorScheme.Element;

    /// <summary>ラベルの大きさ。</summary>
    public double? LabelSize { get; init; }

    /// <summary>原子の既定。</summary>
    public AtomStyle AtomDefault { get; init; } = AtomStyle.Empty;

    /// <summary>元素ごとの原子規則。キーは元素名の正規形。</summary>
    public ImmutableDictionary<string, AtomStyle> ByElement { get; init; } = ImmutableDictionary<string, AtomStyle>.Empty;

    /// <summary>サイトごとの原子規則。</summary>
    public ImmutableDictionary<int, AtomStyle> BySite { get; init; } = ImmutableDictionary<int, AtomStyle>.Empty;

    /// <summary>グループごとの原子規則。</summary>
    public ImmutableDictionary<int, AtomStyle> ByGroup { get; init; } = ImmutableDictionary<int, AtomStyle>.Empty;

    /// <summary>原子ごとの規則。</summary>
    public ImmutableDictionary<int, AtomStyle> ByAtom { get; init; } = ImmutableDictionary<int, AtomStyle>.Empty;

    /// <summary>原子像ごとの規則。</summary>
    public ImmutableDictionary<AtomImage, AtomStyle> ByImage { get; init; } = ImmutableDictionary<AtomImage, AtomStyle>.Empty;

    /// <summary>結合の既定。</summary>
    public BondStyle BondDefault { get; init; } = BondStyle.Empty;

    /// <summary>元素対ごとの結合規則。</summary>
    public ImmutableDictionary<ElementPair, BondStyle> ByElementPair { get; init; } = ImmutableDictionary<ElementPair, BondStyle>.Empty;

    /// <summary>結合ごとの規則。</summary>
    public ImmutableDictionary<int, BondStyle> ByBond { get; init; } = ImmutableDictionary<int, BondStyle>.Empty;

    /// <summary>除いた結合の集合。</summary>
    public ImmutableHashSet<int> RemovedBonds { get; init; } = ImmutableHashSet<int>.Empty;

    /// <summary>多面体の既定。</summary>
    public PolyhedronStyle PolyhedronDefault { get; init; } = PolyhedronStyle.Empty;

    /// <summary>中心元素ごとの多面体規則。</summary>
    public ImmutableDictionary<string, PolyhedronStyle> PolyhedronByElement { get; init; } = ImmutableDictionary<string, PolyhedronStyle>.Empty;

    /// <summary>中心サイトごとの多面体規則。</summary>
    public ImmutableDictionary<int, PolyhedronStyle> PolyhedronBySite { get; init; } = ImmutableDictionary<int, PolyhedronStyle>.Empty;

    /// <summary>多面体ごとの規則。</summary>
    public ImmutableDictionary<int, PolyhedronStyle> ByPolyhedron { get; init; } = ImmutableDictionary<int, PolyhedronStyle>.Empty;

    /// <summary>規則を使わない既定。</summary>
    public static CrystalAppearance Default { get; } = new();

    /// <summary>原子が属する元素名の正規形。混合位置は主成分で引く。</summary>
    public static string ElementKey(CrystalAtom atom)
    {
        ArgumentNullException.ThrowIfNull(atom);

        // For a mixed site the key comes from the main component alone, so the other occupants
        // never select an element rule.
        return ElementTable.Normalize(CrystalSceneBuilder.MainElement(atom));
    }

    /// <summary>原子に適用される見た目。属性は粗い範囲から細かい範囲の順に重ねる。</summary>
    public AtomStyle ResolveAtom(CrystalStructure structure, int atom, LatticeShift? offset = null)
    {
        ArgumentNullException.ThrowIfNull(structure);

        // The atom index is used directly with no range check, and the same index is later the key
        // for ByAtom and ByImage.
        var crystalAtom = structure.Atoms[atom];
        var style = AtomDefault;
        // The key is built exactly as ElementKey builds it, so a rule stored under
        // ElementKey(atom) is found here.
        if (ByElement.TryGetValue(ElementTable.Normalize(CrystalSceneBuilder.MainElement(crystalAtom)), out var byElement))
        {
            // The more specific rule is the receiver and the accumulated style the argument, so
            // each later step is layered over all earlier ones.
            style = byElement.Over(style);
        }

        // A negative SiteIndex skips the site lookup, so such atoms get no site rule even if
        // BySite holds a negative key.
        if (crystalAtom.SiteIndex >= 0 && BySite.TryGetValue(crystalAtom.SiteIndex, out var site))
        {
            style = site.Over(style);
        }

        // The group rule uses the same guard: a negative Group skips the lookup.
        if (crystalAtom.Group >= 0 && ByGroup.TryGetValue(crystalAtom.Group, out var group))
        {
            style = group.Over(style);
        }

        if (ByAtom.TryGetValue(atom, out var byAtom))
        {
            style = byAtom.Over(style);
        }

        // Image rules apply only when the caller passes a lattice shift; without one, an atom is
        // resolved only up to its ByAtom rule.
        if (offset is { } shift && ByImage.TryGetValue(new AtomImage(atom, shift), out var byImage))
        {
            style = byImage.Over(style);
        }

        return style;
    }

    /// <summary>結合に適用される見た目。</summary>
    public BondStyle ResolveBond(CrystalStructure structure, int bond)
    {
        ArgumentNullException.ThrowIfNull(structure);

        var style = BondDefault;
        var crystalBond = structure.Bonds[bond];
        var count = structure.Atoms.Count;
        // The unsigned casts reject negative and too-large indices in one comparison, e.g. First =
        // -1 becomes 4294967295, which is not below Count. An out-of-range endpoint skips only the
        // element-pair rule, not the per-bond rule below.
        if ((uint)crystalBond.First < (uint)count
            && (uint)crystalBond.Second < (uint)count
            && ByElementPair.Count > 0
            && ByElementPair.TryGetValue(ElementPair.Of(
                CrystalSceneBuilder.MainElement(structure.Atoms[crystalBond.First]),
                CrystalSceneBuilder.MainElement(structure.Atoms[crystalBond.Second])), out var byElement))
        {
            style = byElement.Over(style);
        }

        // The per-bond rule applies last, so it is layered over the element-pair result.
        if (ByBond.TryGetValue(bond, out var byBond))
        {
            style = byBond.Over(style);
        }

        return style;
    }

    /// <summary>多面体に適用される見た目。中心原子の元素とサイトで引く。</summary>
    public PolyhedronStyle ResolvePolyhedron(CrystalStructure structure, int polyhedron)
    {
        ArgumentNullException.ThrowIfNull(structure);

        var style = PolyhedronDefault;
        var center = structure.Polyhedra[polyhedron].Center;
        // A center outside the atom list skips the element and site rules, but the per-polyhedron
        // rule below still applies.
        if ((uint)center < (uint)structure.Atoms.Count)
        {
            var atom = structure.Atoms[center];
            // The center atom's normalized main element selects the rule, the same key form
            // ElementKey returns.
            if (PolyhedronByElement.TryGetValue(ElementTable.Normalize(CrystalSceneBuilder.MainElement(atom)), out var byElement))
            {
                style = byElement.Over(style);
            }

            // As with atoms, a negative SiteIndex skips the site lookup.
            if (atom.SiteIndex >= 0 && PolyhedronBySite.TryGetValue(atom.SiteIndex, out var bySite))
            {
                style = bySite.Over(style);
            }
        }

        // The per-polyhedron rule is applied last and so is layered over the center-based rules.
        if (ByPolyhedron.TryGetValue(polyhedron, out var byPolyhedron))
        {
            style = byPolyhedron.Over(style);
        }

        return style;
    }

    /// <summary>表示要素と条件を初期状態へ戻した規則。対象ごとの色と大きさは保つ。</summary>
    public CrystalAppearance ShowAll() =>
        this with
        {
            ShowAtoms = true,
            ShowBonds = true,
            ShowCell = true,
            ShowPolyhedronCenters = true,
            ShowAnnotations = true,
            AtomDefault = AtomDefault with { Visible = null },
            ByElement = Clear(ByElement, s => s with { Visible = null }),
            BySite = Clear(BySite, s => s with { Visible = null }),
            ByGroup = Clear(ByGroup, s => s with { Visible = null }),
            ByAtom = Clear(ByAtom, s => s with { Visible = null }),
            ByImage = Clear(ByImage, s => s with { Visible = null }),
            BondDefault = BondDefault with { Visible = null },
            ByElementPair = Clear(ByElementPair, s => s with { Visible = null }),
            ByBond = Clear(ByBond, s => s with { Visible = null }),
            PolyhedronDefault = PolyhedronDefault with { Visible = null },
            PolyhedronByElement = Clear(PolyhedronByElement, s => s with { Visible = null }),
            PolyhedronBySite = Clear(PolyhedronBySite, s => s with { Visible = null }),
            ByPolyhedron = Clear(ByPolyhedron, s => s with { Visible = null }),
        };

    /// <summary>
    /// Applies clear to every value of a rule dictionary and returns a new dictionary with the same
    /// keys.
    /// </summary>
    private static ImmutableDictionary<TKey, TStyle> Clear<TKey, TStyle>(
        ImmutableDictionary<TKey, TStyle> rules,
        Func<TStyle, TStyle> clear) where TKey : notnull
    {
        // An empty dictionary is returned as is to avoid allocating. Otherwise the original key
        // and value comparers are passed on, so lookups in the rebuilt dictionary match keys
        // exactly as before.
        return rules.Count == 0
            ? rules
            : rules.ToImmutableDictionary(p => p.Key, p => clear(p.Value), rules.KeyComparer, rules.ValueComparer);
    }
}
