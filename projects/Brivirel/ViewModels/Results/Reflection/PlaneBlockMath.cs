using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Pelrenia.CIF;
using Viewer3D.Crystal;

namespace Brivirel.ViewModels.Results.Reflection;

/// <summary>One atom caught on a lattice plane by the block search: block-fractional coordinates and whether it is in or beyond the block.</summary>
public readonly record struct PlaneAtom(int Atom, double X, double Y, double Z, Vector3 Position, bool Inside);

/// <summary>
/// The geometry behind the crystallography plane viewer.
/// </summary>
internal static class PlaneBlockMath
{
    /// <summary>
    /// The number of planes drawn: FirstPlane..LastPlane, less two when two or more Miller
    /// indices are non-zero.
    /// </summary>
    public static int DrawnPlanes(PlaneSet set)
    {
        ArgumentNullException.ThrowIfNull(set);
        // This counts non-zero Miller indices, not distinct values: (1,1,0) gives 2.
        int distinct = (set.H != 0 ? 1 : 0) + (set.K != 0 ? 1 : 0) + (set.L != 0 ? 1 : 0);
        int indices = set.LastPlane - set.FirstPlane + 1;
        // E.g. FirstPlane 0, LastPlane 5 gives 6 indices; with h and k non-zero 4 planes are
        // drawn.
        return distinct < 2 ? indices : indices - 2;
    }

    /// <summary>
    /// Grows the block by one along the axis with the largest Miller index (the smaller block on
    /// a tie); axes with a zero index or already at <paramref name="max"/> are skipped.
    /// Null when no axis can grow.
    /// </summary>
    public static (int A, int B, int C)? Grow(int h, int k, int l, int a, int b, int c, int max)
    {
        // Only magnitudes matter, so (−2,1,0) grows along a just like (2,1,0).
        int[] miller = { Math.Abs(h), Math.Abs(k), Math.Abs(l) };
        int[] block = { a, b, c };
        int direction = -1;
        for (int axis = 0; axis < 3; axis++)
        {
            if (miller[axis] == 0 || block[axis] >= max)
                continue;
            // The first eligible axis seeds the choice; a later axis wins only with a larger index
            // or an equal index and a smaller block, so full ties keep the lower axis.
            if (direction < 0 || miller[axis] > miller[direction] ||
                (miller[axis] == miller[direction] && block[axis] < block[direction]))
                direction = axis;
        }
        if (direction < 0)
            return null;
        block[direction]++;
        return (block[0], block[1], block[2]);
    }

    /// <summary>Wraps a fractional coordinate into [0, 1) before the P1 image shift adds its cell indices.</summary>
    public static double Wrap(double v) => v - Math.Floor(v);

    /// <summary>
    /// The atoms caught on one plane: every P1 image of every atom in the block widened by
    /// <paramref name="margin"/>, within 0.1·d of the plane n·r = d·plane. The normal is expected
    /// at unit length.
    /// </summary>
    public static List<PlaneAtom> AtomsOnPlane(IReadOnlyList<CrystalAtom> atoms, CrystalCell cell, Vector3 normal, float d, int plane, int blockA, int blockB, int blockC, int margin)
    {
        ArgumentNullException.ThrowIfNull(atoms);
        ArgumentNullException.ThrowIfNull(cell);
        var hits = new List<PlaneAtom>();
        Vector3 origin = normal * (plane * d);
        for (int i = 0; i < atoms.Count; i++)
        {
            CrystalAtom atom = atoms[i];
            for (int ia = -margin; ia <= blockA + margin; ia++)
                for (int ib = -margin; ib <= blockB + margin; ib++)
                    for (int ic = -margin; ic <= blockC + margin; ic++)
                    {
                        // Wrapping first makes ia, ib, ic whole-cell shifts from the atom's image
                        // in the home cell, whatever cell its stored coordinates lie in.
                        double x = Wrap(atom.X) + ia, y = Wrap(atom.Y) + ib, z = Wrap(atom.Z) + ic;
                        // Only the upper bound needs this check: wrapped values are at least 0, so
                        // the lowest shift −margin never falls below −margin.
                        if (x > blockA + margin + 1e-6 || y > blockB + margin + 1e-6 || z > blockC + margin + 1e-6)
                            continue;
                        Vector3 position = cell.ToCartesian(x, y, z);
                        // The slab is ±0.1·d about the plane; this treats normal as unit length,
                        // otherwise the test is scaled.
                        if (MathF.Abs(Vector3.Dot(normal, position - origin)) > 0.1f * d)
                            continue;
                        // The 1e-6 slack keeps atoms exactly on a block face counted as inside,
                        // e.g. x = 0 or x = blockA.
                        bool inside = x >= -1e-6 && y >= -1e-6 && z >= -1e-6 && x <= blockA + 1e-6 && y <= blockB + 1e-6 && z <= blockC + 1e-6;
                        hits.Add(new PlaneAtom(i, x, y, z, position, inside));
                    }
        }
        return hits;
    }

    /// <summary>
    /// The plane the view shows first: most atoms on it, then the one nearest the block centre,
    /// then the lowest index.
    /// </summary>
    public static int MostPopulated(IReadOnlyList<CrystalAtom> atoms, CrystalCell cell, Vector3 normal, float d, int first, int last, int blockA, int blockB, int blockC)
    {
        ArgumentNullException.ThrowIfNull(cell);
        // Depth of the block centre along the normal, compared with plane depths p·d.
        float depthCenter = Vector3.Dot(normal, cell.ToCartesian(blockA / 2.0, blockB / 2.0, blockC / 2.0));
        // Voids don't count: a plane of nothing but voids must never outrank a real plane.
        int plane = first, best = -1;
        float bestDistance = float.PositiveInfinity;
        for (int p = first; p <= last; p++)
        {
            // Margin 0 counts only images in the block; voids are filtered here, though
            // AtomsOnPlane returns them.
            int hits = AtomsOnPlane(atoms, cell, normal, d, p, blockA, blockB, blockC, 0).Count(a => !atoms[a.Atom].IsVoid);
            float distance = MathF.Abs(p * d - depthCenter);
            // The 1e-4·d slack stops float noise from breaking a distance tie, leaving the lower
            // index in place.
            if (hits > best || (hits == best && distance < bestDistance - 1e-4f * d))
            {
                plane = p;
                best = hits;
                bestDistance = distance;
            }
        }
        return plane;
    }

    /// <summary>
    /// The atoms the view shows on the selected plane. With four or more non-void atoms on it,
    /// the atoms in the block are the answer; with fewer, they are topped up with the nearest
    /// images just beyond the block, ties at the cutoff kept.
    /// </summary>
    public static List<PlaneAtom> ShownAtoms(IReadOnlyList<CrystalAtom> atoms, CrystalCell cell, Vector3 normal, float d, int plane, int blockA, int blockB, int blockC)
    {
        List<PlaneAtom> inside = AtomsOnPlane(atoms, cell, normal, d, plane, blockA, blockB, blockC, 0);
        List<PlaneAtom> onPlane = inside.Where(a => !atoms[a.Atom].IsVoid).ToList();
        // No real atoms means nothing is shown, voids included; with four or more, voids inside
        // the block are kept alongside.
        if (onPlane.Count is 0 or >= 4)
            return onPlane.Count > 0 ? inside : new List<PlaneAtom>();

        // The centroid of the plane's own atoms.
        Vector3 anchor = onPlane.Aggregate(Vector3.Zero, (s, a) => s + a.Position) / onPlane.Count;

        // A margin of one cell, then two, until enough images beyond the block are caught,
        // nearest to the centroid first.
        List<PlaneAtom> nearest = new();
        // Margin stops at 2, so fewer than four atoms may still be returned.
        for (int margin = 1; margin <= 2; margin++)
        {
            // The ThenBy keys make the order deterministic when distances are equal.
            nearest = AtomsOnPlane(atoms, cell, normal, d, plane, blockA, blockB, blockC, margin)
                .Where(a => !a.Inside && !atoms[a.Atom].IsVoid)
                .OrderBy(a => Vector3.Distance(a.Position, anchor))
                .ThenBy(a => a.Atom).ThenBy(a => a.X).ThenBy(a => a.Y).ThenBy(a => a.Z)
                .ToList();
            if (onPlane.Count + nearest.Count >= 4)
                break;
        }
        // At least 1 here, since onPlane holds 1 to 3 atoms.
        int extra = 4 - onPlane.Count;
        if (nearest.Count > extra)
        {
            float cutoff = Vector3.Distance(nearest[extra - 1].Position, anchor);
            // Relative tolerance with a floor of 1 keeps near-equal distances as ties. E.g. cutoff
            // 5 gives 0.005; cutoff 0.2 gives 0.001.
            float tolerance = 1e-3f * MathF.Max(cutoff, 1f);
            nearest = [.. nearest.Where(a => Vector3.Distance(a.Position, anchor) <= cutoff + tolerance)];
        }
        // Voids inside the block stay in the result; images beyond it never include voids.
        return [.. inside, .. nearest];
    }
}
