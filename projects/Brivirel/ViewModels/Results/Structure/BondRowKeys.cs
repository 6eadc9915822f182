using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Brivirel.Models.Results;
using Viewer3D.Crystal;

namespace Brivirel.ViewModels.Results.Structure;

/// <summary>The structure-independent keys of the removed bonds (Brivirel.Models.Results.StructureRemovedBond), and their resolution back to plot sources of a mapped crystal structure.</summary>
internal static class BondRowKeys
{
    /// <summary>The key of one source (null for a negative source or a source without a bond between existing atoms).</summary>
    /// <param name="structure">The mapped structure.</param>
    /// <param name="source">The plot source index.</param>
    /// <returns>The key (end labels, end ordinals and lattice shift), or null.</returns>
    public static StructureRemovedBond? Of(CrystalStructure structure, int source)
    {
        System.ArgumentNullException.ThrowIfNull(structure);
        // Negative sources mean the item is not a bond source, so they have no key.
        if (source < 0)
        {
            return null;
        }

        foreach (CrystalBond bond in structure.Bonds)
        {
            // Bonds whose ends fall outside the atom list are skipped, so the label lookups below
            // cannot go out of range.
            if (bond.SourceIndex == source && (uint)bond.First < (uint)structure.Atoms.Count
                && (uint)bond.Second < (uint)structure.Atoms.Count)
            {
                // The key stores labels, ordinals and the lattice shift rather than indices, so it
                // still matches after the structure is rebuilt.
                return new StructureRemovedBond
                {
                    Central = structure.Atoms[bond.First].Label,
                    CentralOrdinal = StructureAppearanceMapper.Ordinal(structure, bond.First),
                    Neighbor = structure.Atoms[bond.Second].Label,
                    NeighborOrdinal = StructureAppearanceMapper.Ordinal(structure, bond.Second),
                    A = bond.Shift.A, B = bond.Shift.B, C = bond.Shift.C,
                };
            }
        }

        return null;
    }

    /// <summary>The plot source index of one key in a mapped structure (null when the ends or edge no longer exist).</summary>
    /// <param name="structure">The mapped structure.</param>
    /// <param name="key">The key.</param>
    /// <returns>The source of the matching edge, or null.</returns>
    public static int? Resolve(CrystalStructure structure, StructureRemovedBond key)
    {
        System.ArgumentNullException.ThrowIfNull(structure);
        System.ArgumentNullException.ThrowIfNull(key);
        int? first = StructureAppearanceMapper.Find(structure, key.Central, key.CentralOrdinal);
        int? second = StructureAppearanceMapper.Find(structure, key.Neighbor, key.NeighborOrdinal);
        // If either end no longer exists in this structure, the key resolves to nothing.
        if (first is not int left || second is not int right)
        {
            return null;
        }

        LatticeShift shift = new(key.A, key.B, key.C);
        foreach (CrystalBond bond in structure.Bonds)
        {
            // The match is directional: first and second must match the central and neighbor ends,
            // with the same shift.
            if (bond.SourceIndex >= 0 && bond.First == left && bond.Second == right && bond.Shift == shift)
            {
                return bond.SourceIndex;
            }
        }

        return null;
    }

    /// <summary>The keys of the given sources, in ascending source order, dropping sources without a key.</summary>
    /// <param name="structure">The mapped structure.</param>
    /// <param name="sources">The plot sources.</param>
    /// <returns>The keys.</returns>
    /// <exception cref="System.ArgumentNullException"><paramref name="sources"/> is <see langword="null"/>.</exception>
    public static IEnumerable<StructureRemovedBond> ToKeys(CrystalStructure structure, IEnumerable<int> sources)
    {
        // Sources are sorted before mapping, so the keys come out in ascending source order;
        // sources with no key are dropped.
        return sources.Order().Select(s => Of(structure, s)).OfType<StructureRemovedBond>();
    }

    /// <summary>The equivalent-source expansion of the keys' sources for a structure.</summary>
    /// <param name="structure">The mapped structure.</param>
    /// <param name="keys">The keys.</param>
    /// <returns>The sources: every source equivalent to a source of one of the keys that exists in the structure.</returns>
    public static ImmutableHashSet<int> FromKeys(CrystalStructure structure, IEnumerable<StructureRemovedBond> keys)
    {
        ImmutableHashSet<int>.Builder builder = ImmutableHashSet.CreateBuilder<int>();
        foreach (StructureRemovedBond? key in keys)
        {
            // A source already in the set came from an earlier expansion, so expanding it again
            // would add nothing.
            if (key is null || Resolve(structure, key) is not int source || builder.Contains(source))
            {
                continue;
            }

            // Each resolved source is widened to all its equivalent sources, using a tolerance of
            // 0.0001.
            builder.UnionWith(CrystalBondExpansion.EquivalentSources(structure, source,
                0.0001));
        }

        return builder.ToImmutable();
    }
}
