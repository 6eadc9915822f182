namespace Viewer3D.Crystal;

/// <summary>The radius scale that brings atoms into contact, and the packing fraction it gives.</summary>
public sealed record PackingMeasure(
    double TouchingScale, double SphereVolume, double CellVolume, double Fraction);

/// <summary>Packing diagnostics and canonical radius scaling.</summary>
public static class CrystalPacking
{
    /// <summary>
    /// Measure a structure's packing.
    ///
    /// An atom's own <see cref="CrystalAtom.Radius"/> wins; atoms that carry
    /// none take their main element's table radius, so the packing fraction is
    /// defined for every structure with a valid cell.
    /// </summary>
    public static PackingMeasure Measure(CrystalStructure structure)
    {
        ArgumentNullException.ThrowIfNull(structure);
        CellBasis basis = structure.Cell.Basis();
        // Without a valid cell no volume or distance is defined, so every field of the result is
        // zero.
        if (!basis.Valid) return new(0, 0, 0, 0);

        IReadOnlyList<CrystalAtom> atoms = structure.Atoms;
        // Reduce is called once per atom here and the results are shared by every bond and pair
        // distance below.
        var reduced = new CrystalSceneBuilder.Reduced[atoms.Count];
        var radii = new double[atoms.Count];
        for (int i = 0; i < atoms.Count; i++)
        {
            reduced[i] = CrystalSceneBuilder.Reduce(atoms[i].X, atoms[i].Y, atoms[i].Z);
            radii[i] = RadiusOf(atoms[i]);
        }

        double scale = TouchingScale(structure, basis, reduced, radii);
        double spheres = 0;
        for (int i = 0; i < atoms.Count; i++)
        {
            // Void atoms still carry a radius slot so indexes line up, but add no volume.
            if (atoms[i].IsVoid) continue;
            double radius = scale * radii[i];
            // Partial occupancy weights the sphere; for example scale 1, radius 1 and occupancy
            // 0.5 add about 2.094 cubic angstroms.
            spheres += OccupancyOf(atoms[i]) * 4.0 / 3.0 * Math.PI * radius * radius * radius;
        }
        double volume = basis.Volume;
        return new(scale, spheres, volume, volume > 0 ? spheres / volume : 0);
    }

    /// <summary>
    /// Radius in angstroms.  An atom may carry one, or we derive it from the
    /// main element's table; an unknown element gets one angstrom.
    /// </summary>
    internal static double RadiusOf(CrystalAtom atom)
    {
        // A missing, zero or negative radius falls through to the table.
        if (atom.Radius is { } radius && radius > 0) return radius;
        return ElementTable.TryGet(CrystalSceneBuilder.MainElement(atom), out ElementInfo info)
            ? info.Radius : 1.0;
    }

    /// <summary>
    /// The atom's occupancy: the sum of its element shares when it has any,
    /// otherwise its own occupancy.  Negative values count as zero.
    /// </summary>
    private static double OccupancyOf(CrystalAtom atom)
    {
        IReadOnlyList<ElementShare>? shares = atom.Shares;
        // Shares, when present, replace the atom's own occupancy rather than adding to it.
        if (shares is null || shares.Count <= 0) return Math.Max(atom.Occupancy, 0);
        double sum = 0;
        foreach (ElementShare share in shares) sum += Math.Max(share.Fraction, 0);
        return sum;
    }

    /// <summary>
    /// The common factor on the radii that brings the nearest contact down to
    /// the sum of the radii scaled by it.
    ///
    /// Bonds declare contacts, so the shortest bond, its periodic copy
    /// included, sets the factor.  A structure without a usable bond falls
    /// back to the nearest pair among the atoms of the cell and its 26
    /// neighbouring images.  Void atoms take no part, and a structure with no
    /// pair at all keeps a factor of one.
    /// </summary>
    internal static double TouchingScale(CrystalStructure structure, CellBasis basis,
        CrystalSceneBuilder.Reduced[] reduced, double[] radius, bool periodic = true)
    {
        double scale = double.PositiveInfinity;
        IReadOnlyList<CrystalAtom> atoms = structure.Atoms;
        int atomCount = atoms.Count;
        foreach (CrystalBond bond in structure.Bonds)
        {
            // The unsigned cast rejects negative and past-the-end indexes in one comparison each.
            if ((uint)bond.First >= (uint)atomCount || (uint)bond.Second >= (uint)atomCount) continue;
            if (atoms[bond.First].IsVoid || atoms[bond.Second].IsVoid) continue;
            // The bond's shift is given relative to the atoms' original positions, so the floors
            // removed by reduction are added back to get the shift between the reduced positions.
            var shift = reduced[bond.Second].Floor + bond.Shift
                      - reduced[bond.First].Floor;
            // A non-periodic structure keeps only bonds within one cell.
            if (!periodic && shift != LatticeShift.Zero) continue;
            double distance = PairDistance(bond.First, bond.Second, shift, basis, reduced);
            // A zero-length bond would drive the scale to zero, so it is skipped.
            if (distance > 0) scale = Math.Min(scale, distance / (radius[bond.First] + radius[bond.Second]));
        }
        // Any usable bond settles the factor and the pair search below never runs.
        if (double.IsFinite(scale)) return scale;

        for (int i = 0; i < atomCount; i++)
        {
            if (atoms[i].IsVoid) continue;
            // Starting j at i lets an atom meet its own images in neighbouring cells.
            for (int j = i; j < atomCount; j++)
            {
                if (atoms[j].IsVoid) continue;
                for (int a = -1; a <= 1; a++)
                for (int b = -1; b <= 1; b++)
                for (int c = -1; c <= 1; c++)
                {
                    if (!periodic && (a != 0 || b != 0 || c != 0)) continue;
                    if (i == j && a == 0 && b == 0 && c == 0) continue;
                    double distance = PairDistance(i, j, new(a, b, c), basis, reduced);
                    // Coincident atoms, such as a site shared by two entries, are ignored so they
                    // do not collapse the scale to zero.
                    if (distance > 1e-6)
                        scale = Math.Min(scale, distance / (radius[i] + radius[j]));
                }
            }
        }
        // With no counted pair, the radii are left unscaled.
        return double.IsFinite(scale) ? scale : 1;
    }

    private static double PairDistance(int first, int second, LatticeShift shift, CellBasis basis,
        ReadOnlySpan<CrystalSceneBuilder.Reduced> reduced)
    {
        var a = reduced[first];
        var b = reduced[second];
        return basis.Distance(b.X + shift.A - a.X, b.Y + shift.B - a.Y, b.Z + shift.C - a.Z);
    }
}
