/*
 * Finds bonds from covalent element radii. Each atom with a known, non-void element is placed in
 * Cartesian space and hashed into cubic bins. It is then compared with the atoms in the 27 bins
 * around it, once for each lattice shift from -1 to 1 when periodic and only at zero otherwise. A
 * pair bonds when its distance lies between MinDistance and the radius sum plus Tolerance.
 * Metal–metal pairs are dropped whenever a non-metal is present, and the result is sorted by first
 * atom, second atom, then shift.
 */
namespace Viewer3D.Crystal;

/// <summary>Covalent element-radius bonds, with hashed cells and lattice shifts.</summary>
public static class CrystalBondFinder
{
	public const double Tolerance = 0.45;
	public const double MinDistance = 0.4;

	public static IReadOnlyList<CrystalBond> Find(CrystalStructure structure, bool periodic)
	{
		ArgumentNullException.ThrowIfNull(structure);
		CellBasis basis = structure.Cell.Basis();
		IReadOnlyList<CrystalAtom> atoms = structure.Atoms;
		// Periodic search needs only one atom, since an atom can bond to its own image in a
		// neighbouring cell.
		if (!basis.Valid || atoms.Count < (periodic ? 1 : 2))
			return [];

		double[] radius = new double[atoms.Count];
		bool[] metal = new bool[atoms.Count];
		LatticeShift[] floors = new LatticeShift[atoms.Count];
		(double X, double Y, double Z)[] points = new (double X, double Y, double Z)[atoms.Count];
		bool hasNonMetal = false;
		double maxRadius = 0;
		for (int i = 0; i < atoms.Count; ++i)
		{
			CrystalAtom a = atoms[i];
			// NaN marks void or unknown atoms; they get no bin and are skipped as the first atom.
			radius[i] = double.NaN;
			if (!a.IsVoid && ElementTable.TryGet(a.Element, out ElementInfo element))
			{
				radius[i] = element.Radius;
				metal[i] = element.IsMetal;
				hasNonMetal |= !element.IsMetal;
				maxRadius = Math.Max(maxRadius, element.Radius);
			}
			CrystalSceneBuilder.Reduced reduced = periodic ? CrystalSceneBuilder.Reduce(a.X, a.Y, a.Z) : new(a.X, a.Y, a.Z, LatticeShift.Zero);
			// The floors re-express each found shift in terms of the atoms' given coordinates
			// rather than their reduced ones.
			floors[i] = reduced.Floor;
			basis.ToCartesian(reduced.X, reduced.Y, reduced.Z, out double x, out double y, out double z);
			points[i] = (x, y, z);
		}
		// The bin edge is at least the longest possible cutoff, radius sum plus Tolerance, so
		// every partner lies in the 27 adjacent bins.
		double cell = 2 * maxRadius + Tolerance;
		// The negated test also rejects a NaN size.
		if (!(cell > 0))
			return [];
		Dictionary<(int, int, int), List<int>> bins = [];
		for (int i = 0; i < atoms.Count; ++i)
		{
			if (double.IsNaN(radius[i]))
				continue;
			(int X, int Y, int Z) bin = Bin(points[i], cell);
			if (!bins.TryGetValue(bin, out List<int> atomsInCell))
				bins[bin] = atomsInCell = [];
			atomsInCell.Add(i);
		}
		List<CrystalBond> bonds = [];
		int max = periodic ? 1 : 0;
		for (int si = -max; si <= max; ++si)
		for (int sj = -max; sj <= max; ++sj)
		for (int sk = -max; sk <= max; ++sk)
		{
			LatticeShift shift = new(si, sj, sk);
			basis.ToCartesian(si, sj, sk, out double shx, out double shy, out double shz);
			for (int i = 0; i < atoms.Count; ++i)
			{
				if (double.IsNaN(radius[i]))
					continue;
				double x0 = points[i].X - shx, y0 = points[i].Y - shy, z0 = points[i].Z - shz;
				(int x, int y, int z) = Bin((x0, y0, z0), cell);
				for (int ix = x - 1; ix <= x + 1; ++ix)
				for (int iy = y - 1; iy <= y + 1; ++iy)
				for (int iz = z - 1; iz <= z + 1; ++iz)
				{
					if (!bins.TryGetValue((ix, iy, iz), out List<int> list))
						continue;
					foreach (int j in list)
					{
						// Keeps only j ≥ i, and for j = i only positive shifts, so each pair and
						// shift is found once and an atom never bonds to itself.
						if (j < i || j == i && !Positive(shift))
							continue;
						if (metal[i] && metal[j] && hasNonMetal)
							continue;
						double dx = points[j].X - x0, dy = points[j].Y - y0, dz = points[j].Z - z0;
						double distance = Math.Sqrt(dx * dx + dy * dy + dz * dz);
						// With radii of 0.76 each, the cutoff is 0.76 + 0.76 + 0.45 = 1.97.
						if (distance < MinDistance || distance > radius[i] + radius[j] + Tolerance)
							continue;
						bonds.Add(new CrystalBond(i, j, shift - floors[j] + floors[i]));
					}
				}
			}
		}
		bonds.Sort(static (x, y) => x.First == y.First ? x.Second == y.Second ? Compare(x.Shift, y.Shift) : x.Second.CompareTo(y.Second) : x.First.CompareTo(y.First));
		return bonds;
	}

	private static (int X, int Y, int Z) Bin((double X, double Y, double Z) p, double size) =>
		((int)Math.Floor(p.X / size), (int)Math.Floor(p.Y / size), (int)Math.Floor(p.Z / size));

	/// <summary>
	/// Zero is not positive: (0, 0, 1) passes, (0, 0, 0) and (0, 0, -1) fail.
	/// </summary>
	private static bool Positive(LatticeShift s) => s.A != 0 ? s.A > 0 : s.B != 0 ? s.B > 0 : s.C > 0;
	private static int Compare(LatticeShift x, LatticeShift y) =>
		x.A != y.A ? x.A.CompareTo(y.A) : x.B != y.B ? x.B.CompareTo(y.B) : x.C.CompareTo(y.C);
}
