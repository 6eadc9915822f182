/*
 * Extends a structure's bond list so that equal sites get equal bonds. Each existing bond defines
 * a motif: a site pair and its length. ExtendToEquivalentAtoms searches every atom pair of those
 * sites over nearby lattice shifts and adds each image found at a motif length, with that motif's
 * source and automatic flag. EquivalentSources uses the same site-pair and length test to group
 * the source indices of bonds. Key makes a bond and its reverse count once.
 */
namespace Viewer3D.Crystal;

/// <summary>Adds bonds between atoms of the same sites at the distances of the existing bonds.</summary>
public static class CrystalBondExpansion
{
	/// <summary>
	/// Caps span below, so each atom pair tries at most 11 shifts per axis, 1331 in all.
	/// </summary>
	public const int MaxShift = 5;

	public static IReadOnlyList<CrystalBond> ExtendToEquivalentAtoms(CrystalStructure structure, double tolerance = 0.0001)
	{
		ArgumentNullException.ThrowIfNull(structure);
		IReadOnlyList<CrystalAtom> atoms = structure.Atoms;
		IReadOnlyList<CrystalBond> bonds = structure.Bonds;
		CellBasis basis = structure.Cell.Basis();
		List<CrystalBond> expanded = new(bonds);
		// An invalid basis or an empty bond list returns a copy of the input bonds.
		if (!basis.Valid || bonds.Count == 0)
			return expanded;

		// Canonical keys of every known bond, so a bond given as (j, i, -s) matches one given as
		// (i, j, s).
		HashSet<(int, int, LatticeShift)> present = [];
		foreach (CrystalBond b in bonds)
			present.Add(Key(b.First, b.Second, b.Shift));
		// Maps an ordered site pair to its distinct lengths; each length keeps the source and
		// automatic flag of the first bond found at it.
		Dictionary<(int, int), List<(double Distance, int Source, bool Automatic)>> motifs = [];
		foreach (CrystalBond b in bonds)
		{
			if ((uint)b.First >= (uint)atoms.Count || (uint)b.Second >= (uint)atoms.Count)
				continue;
			int first = atoms[b.First].SiteIndex, second = atoms[b.Second].SiteIndex;
			if (first < 0 || second < 0)
				continue;
			double distance = Distance(basis, atoms[b.First], atoms[b.Second], b.Shift);
			if (!motifs.TryGetValue((first, second), out List<(double Distance, int Source, bool Automatic)> list))
				motifs[(first, second)] = list = [];
			if (!list.Exists(m => Math.Abs(m.Distance - distance) <= tolerance))
				list.Add((distance, b.SourceIndex, b.IsAutomatic));
		}
		Dictionary<int, List<int>> bySite = [];
		for (int i = 0; i < atoms.Count; ++i)
		{
			int site = atoms[i].SiteIndex;
			if (site >= 0)
			{
				if (!bySite.TryGetValue(site, out List<int> list))
					bySite[site] = list = [];
				list.Add(i);
			}
		}
		foreach (var ((first, second), motif) in motifs)
		{
			if (!bySite.TryGetValue(first, out List<int> firstAtoms) || !bySite.TryGetValue(second, out List<int> secondAtoms))
				continue;
			// Shifts to search each way: a longest length of 2.9 with MinEdge 3 gives ceil(0.967)
			// + 1 = 2, so the search runs from -2 to 2 around the offset.
			int span = Math.Min((int)Math.Ceiling((motif.Max(m => m.Distance) + tolerance) / basis.MinEdge) + 1, MaxShift);
			foreach (int p in firstAtoms)
			foreach (int q in secondAtoms)
			{
				CrystalAtom pa = atoms[p], qa = atoms[q];
				// Negated rounded fractional difference, centring the search on q's nearest image:
				// a difference of 0.8 along a gives -1.
				LatticeShift offset = new((int)-Math.Round(qa.X - pa.X), (int)-Math.Round(qa.Y - pa.Y), (int)-Math.Round(qa.Z - pa.Z));
				for (int i = -span; i <= span; ++i)
				for (int j = -span; j <= span; ++j)
				for (int k = -span; k <= span; ++k)
				{
					LatticeShift total = offset + new LatticeShift(i, j, k);
					if (p == q && total == LatticeShift.Zero)
						continue;
					double d = Distance(basis, pa, qa, total);
					int match = motif.FindIndex(m => Math.Abs(m.Distance - d) <= tolerance);
					// present.Add is false for a known key, so neither input bonds nor earlier
					// additions are added twice.
					if (match >= 0 && present.Add(Key(p, q, total)))
						expanded.Add(new CrystalBond(p, q, total) { SourceIndex = motif[match].Source, IsAutomatic = motif[match].Automatic });
				}
			}
		}
		return expanded;
	}

	/// <summary>
	/// Collects sources of bonds matching the site pair, in either order, and the length of the
	/// first valid bond carrying source; the result always includes source.
	/// </summary>
	public static IReadOnlySet<int> EquivalentSources(CrystalStructure structure, int source, double tolerance = 0.0001)
	{
		ArgumentNullException.ThrowIfNull(structure);
		HashSet<int> result = [source];
		if (source < 0)
			return result;
		IReadOnlyList<CrystalAtom> atoms = structure.Atoms;
		CellBasis basis = structure.Cell.Basis();
		CrystalBond? motif = null;
		foreach (CrystalBond b in structure.Bonds)
			if (b.SourceIndex == source && (uint)b.First < (uint)atoms.Count && (uint)b.Second < (uint)atoms.Count)
			{ motif = b; break; }
		if (motif is null || !basis.Valid)
			return result;
		int first = atoms[motif.First].SiteIndex, second = atoms[motif.Second].SiteIndex;
		if (first < 0 || second < 0)
			return result;
		double distance = Distance(basis, atoms[motif.First], atoms[motif.Second], motif.Shift);
		foreach (CrystalBond b in structure.Bonds)
		{
			if (b.SourceIndex < 0 || (uint)b.First >= (uint)atoms.Count || (uint)b.Second >= (uint)atoms.Count)
				continue;
			int p = atoms[b.First].SiteIndex, q = atoms[b.Second].SiteIndex;
			if ((p == first && q == second || p == second && q == first) && Math.Abs(Distance(basis, atoms[b.First], atoms[b.Second], b.Shift) - distance) <= tolerance)
				result.Add(b.SourceIndex);
		}
		return result;
	}

	/// <summary>
	/// Swaps the ends and negates the shift unless first is smaller, or equal with a non-negative
	/// shift: Key(5, 2, (1, 0, -1)) is (2, 5, (-1, 0, 1)).
	/// </summary>
	private static (int, int, LatticeShift) Key(int first, int second, LatticeShift shift) =>
		first < second || first == second && Positive(shift) ? (first, second, shift) : (second, first, LatticeShift.Zero - shift);

	/// <summary>
	/// Lexicographic sign, counting zero as positive: (0, 1, -1) passes, (0, -1, 2) does not.
	/// </summary>
	private static bool Positive(LatticeShift s) =>
		s.A > 0 || s.A == 0 && (s.B > 0 || s.B == 0 && s.C >= 0);

	private static double Distance(CellBasis basis, CrystalAtom p, CrystalAtom q, LatticeShift s) =>
		basis.Distance(q.X + s.A - p.X, q.Y + s.B - p.Y, q.Z + s.C - p.Z);
}
