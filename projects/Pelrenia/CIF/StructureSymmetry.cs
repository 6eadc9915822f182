using System;
using System.Collections.Generic;
using System.Linq;
using Pelrenia.Crystallography;
using Pelrenia.Math;

namespace Pelrenia.CIF;

/// <summary>
/// Changes to a structure that stay within one space group, or move between space
/// groups by group-subgroup relations. Every change returns a new structure and
/// says which of the old sites and images each new one comes from.
/// </summary>
public sealed class StructureSymmetry : IStructureSymmetry
{
    /// <summary>Where the triclinic space group sits in the catalogue — the one every site can be put into.</summary>
    private static readonly int TriclinicP1Index = Array.FindIndex(Symbols.SpaceGroups, g => g.ITCNumber == 1);

    private const double SamePointTolerance = 1e-6;

    private readonly IStructureEditor editor;

    public StructureSymmetry(IStructureEditor editor = null)
    {
        // Without an injected editor, a default one is built for image listing and cell
        // constraints.
        this.editor = editor ?? new StructureEditor(null);
    }

    public IReadOnlyList<SubgroupOption> Subgroups(StructureModel model)
    {
        var current = Operations(model.SpaceGroupIndex);
        var found = new List<(SubgroupOption option, int itc)>();
        var seen = new HashSet<string>();

        for (int g = 0; g < Symbols.SpaceGroups.Length; g++)
        {
            if (g == model.SpaceGroupIndex) continue;
            var subOps = Operations(g);

            // A subgroup holds fewer operators and divides the group exactly.
            if (subOps.Count >= current.Count || current.Count % subOps.Count != 0) continue;

            // The first origin shift that places this subgroup inside the current group.
            double[] shift = SpaceGroupOperations.SubgroupOriginShifts(subOps, current).FirstOrDefault();
            if (shift is null) continue;

            var key = ShiftedKey(subOps, shift);
            // A subgroup whose shifted operators give a key already seen is skipped, so each
            // relation appears once in the list.
            if (!seen.Add(key)) continue;   // the same relation, reached through another subgroup

            found.Add((new SubgroupOption(g, Symbols.SpaceGroups[g].ShortHM, current.Count / subOps.Count, shift),
                       Symbols.SpaceGroups[g].ITCNumber));
        }

        // Smallest index first, then by ITC number.
        var list = new List<SubgroupOption>();
        // The index comes first, then the ITC number. The catalogue position breaks any remaining
        // ties, so the order is stable.
        list.AddRange(found.OrderBy(o => o.option.IndexInGroup).ThenBy(o => o.itc)
                           .ThenBy(o => o.option.SpaceGroupIndex).Select(o => o.option));
        return list;
    }

    public SymmetryEdit ToSubgroup(StructureModel model, SubgroupOption option)
    {
        var cur = Operations(model.SpaceGroupIndex);
        var sub = Operations(option.SpaceGroupIndex);
        var v = option.OriginShift;

        var sites = new List<StructureSite>();
        var origins = new List<SiteOrigin>();

        for (int s = 0; s < model.Sites.Count; s++)
        {
            var before = model.Sites[s];
            var all = editor.GetSiteFreedom(model, s).Images;

            // The new settings of the images, reduced to the cell.
            var set = all.Select(p => Reduce(new[] { p.X - v[0], p.Y - v[1], p.Z - v[2] })).ToArray();
            var taken = new bool[set.Length];

            // One new site for each orbit the images belong to in the new group.
            var orbits = new List<int>();

            // Each image not yet claimed starts a new orbit. Every subgroup operator applied to it
            // marks the images it reaches, and the identity marks the image itself. The number of
            // orbits is the number of sites that this one site splits into.
            for (int i = 0; i < set.Length; i++)
            {
                if (taken[i]) continue;
                orbits.Add(i);

                foreach (var op in sub)
                {
                    var (px, py, pz) = op.ApplyToPoint(set[i][0], set[i][1], set[i][2]);

                    for (int j = 0; j < set.Length; j++)
                        if (!taken[j] && SamePoint(set[j], new[] { px, py, pz }))
                            taken[j] = true;
                }
            }

            for (int o = 0; o < orbits.Count; o++)
            {
                int img = orbits[o];
                // A site that stays in one orbit keeps its label. Split sites get a, b, c and so
                // on, in the order their orbits were found.
                string label = orbits.Count == 1 ? before.Label : $"{before.Label}{(char)('a' + o)}";

                var u = before.Uanis;
                // The ADP is rotated by the operator that produced the chosen image, so the tensor
                // follows that image. The lattice is the same on both sides.
                double[] uiso = (u != null && u.Length == 6)
                    ? LatticeGeometry.TransformAdp(u, model.Lattice,
                        LatticeGeometry.ToDouble(cur[all[img].OperationIndex].GetRotation()), model.Lattice)
                    : null;

                sites.Add(before with { Label = label, X = set[img][0], Y = set[img][1], Z = set[img][2], Uanis = uiso });
                // A change of group keeps the cell, so all cell offsets are zero.
                origins.Add(new SiteOrigin(s, img, 0, 0, 0));
            }
        }

        var result = new StructureModel(option.SpaceGroupIndex, model.Lattice.ToArray(), sites, null);
        return new SymmetryEdit(result, origins);
    }

    /// <summary>
    /// Repeats the structure na × nb × nc times in space group P1, with one site for
    /// every image of every original site in every cell.
    /// </summary>
    public SymmetryEdit Supercell(StructureModel model, int na, int nb, int nc)
    {
        if (na < 1 || na > MaxMultiplier || nb < 1 || nb > MaxMultiplier || nc < 1 || nc > MaxMultiplier)
            return Unchanged(model, MultiplierNotice);

        var ops = Operations(model.SpaceGroupIndex);
        var images = Enumerable.Range(0, model.Sites.Count).Select(s => editor.GetSiteFreedom(model, s).Images).ToArray();

        // The size is checked before anything is built, so an oversized request allocates nothing.
        int total = images.Sum(i => i.Count) * na * nb * nc;
        if (total > MaxSupercellSites)
            return Unchanged(model, $"The supercell would have {total} sites; the limit is {MaxSupercellSites}.");

        var lattice = new[] { model.Lattice[0] * na, model.Lattice[1] * nb, model.Lattice[2] * nc,
                              model.Lattice[3], model.Lattice[4], model.Lattice[5] };

        // Maps fractions of the original cell to fractions of the larger one.
        var S = new double[,] { { 1.0 / na, 0, 0 }, { 0, 1.0 / nb, 0 }, { 0, 0, 1.0 / nc } };

        var sites = new List<StructureSite>(total);
        var origins = new List<SiteOrigin>(total);

        for (int s = 0; s < model.Sites.Count; s++)
        {
            var before = model.Sites[s];
            int copies = images[s].Count * na * nb * nc;
            int copy = 0;

            for (int img = 0; img < images[s].Count; img++)
            {
                var image = images[s][img];
                var u = before.Uanis;

                var uiso = (u != null && u.Length == 6)
                    ? LatticeGeometry.TransformAdp(u, model.Lattice, LatticeGeometry.Multiply(S, LatticeGeometry.ToDouble(ops[image.OperationIndex].GetRotation())), lattice)
                    : null;

                for (int a = 0; a < na; a++)
                    for (int b = 0; b < nb; b++)
                        for (int c = 0; c < nc; c++)
                        {
                            // A single counter runs across all images and cells of one site. For
                            // example, one image in 2 × 2 × 2 gives Fe_1 to Fe_8. A site with
                            // exactly one copy keeps its label.
                            string label = copies <= 1 ? before.Label : $"{before.Label}_{++copy}";
                            sites.Add(before with
                            {
                                Label = label,
                                X = (image.X + a) / na,
                                Y = (image.Y + b) / nb,
                                Z = (image.Z + c) / nc,
                                Uanis = uiso
                            });
                            // Origins are added in step with the sites, so index i in one matches
                            // index i in the other.
                            origins.Add(new SiteOrigin(s, img, a, b, c));
                        }
            }
        }

        // Every image is now a site of its own, so the result is always in P1.
        var result = new StructureModel(TriclinicP1Index, lattice, sites, null);
        return new SymmetryEdit(result, origins);
    }

    /// <summary>
    /// Turns a site shared half and half by two elements into an ordered supercell:
    /// each copy of the site gets one of the two elements in full, alternating from
    /// cell to cell.
    /// </summary>
    public SymmetryEdit OrderMixedSite(StructureModel model, int site, int na, int nb, int nc)
    {
        var refusal = OrderMixedSiteRestriction(model, site, na, nb, nc);
        if (refusal != null) return Unchanged(model, refusal);

        // Supercell repeats the multiplier check and adds the site-count limit. Its notice is
        // passed through unchanged.
        var made = Supercell(model, na, nb, nc);
        if (made.Notice != null) return made;

        var occupied = model.Sites[site].Occupants;

        var sites = made.Model.Sites.ToList();
        for (int i = 0; i < sites.Count; i++)
        {
            if (made.Origins[i].Site != site) continue;

            // The parity of a + b + c chooses occupant 0 or 1. This produces a checkerboard, so
            // neighbouring cells along any axis hold different elements.
            var taken = occupied[(made.Origins[i].Ta + made.Origins[i].Tb + made.Origins[i].Tc) % 2];
            sites[i] = sites[i] with { Occupants = [new SiteOccupant(taken.Element, 1.0)] };
        }

        return made with { Model = made.Model with { Sites = sites } };
    }

    /// <summary>
    /// Why a half-and-half site won't be put in order - or nothing, if it will. The lengths
    /// are measured along the original cell, the one <see cref="Supercell"/> multiplies it by.
    /// </summary>
    public string OrderMixedSiteRestriction(StructureModel model, int site, int na, int nb, int nc)
    {
        if (na < 1 || na > MaxMultiplier || nb < 1 || nb > MaxMultiplier || nc < 1 || nc > MaxMultiplier)
            return MultiplierNotice;

        var occupants = model.Sites[site].Occupants;

        // The same tolerance used for points also decides whether an occupancy counts as exactly
        // one half.
        if (occupants.Count != 2 || occupants.Any(o => System.Math.Abs(o.Occupancy - 0.5) > SamePointTolerance))
            return MixedSiteNotice;

        // The two elements alternate across the cells, so an odd number of cells
        // would leave one of them short of the other.
        return (na * nb * nc % 2 != 0) ? EvenCountNotice : null;
    }

    /// <summary>
    /// Scales the cell lengths by linear thermal expansion from T0 to T and, when a
    /// Debye temperature is given, scales the displacement parameters by the ratio
    /// of the Debye model's mean-square displacements at the two temperatures.
    /// </summary>
    public SymmetryEdit AtTemperature(StructureModel model, ThermalChange change)
    {
        // Writing !(x > 0) also rejects NaN, which a plain x <= 0 would let through.
        if (!(change.T0 > 0) || !(change.T > 0) || double.IsInfinity(change.T0) || double.IsInfinity(change.T))
            return Unchanged(model, TemperatureNotice);

        if (change.DebyeTemperature is { } d && (!(d > 0) || double.IsInfinity(d)))
            return Unchanged(model, DebyeTemperatureNotice);

        // This is linear expansion. For example, α = 1e-5 per K over 100 K gives a ratio of 1.001.
        double ratio = 1 + change.AlphaLinear * (change.T - change.T0);

        // A large negative α·ΔT can make the ratio zero or negative. That would give a cell with
        // zero or negative length.
        if (!(ratio > 0) || double.IsInfinity(ratio))
            return Unchanged(model, ExpansionNotice);

        var lattice = new[] { model.Lattice[0] * ratio, model.Lattice[1] * ratio, model.Lattice[2] * ratio,
                              model.Lattice[3], model.Lattice[4], model.Lattice[5] };

        // Scaling only the lengths keeps the angles. The editor then brings the cell back to the
        // group's constraints.
        var constrained = editor.ConstrainLattice(model.SpaceGroupIndex, lattice);

        var sites = model.Sites;

        // Both the isotropic and the anisotropic values are scaled, so each site
        // keeps its own ellipsoid.
        if (change.DebyeTemperature is { } debye)
        {
            // Only the ratio is used, and the third argument is the same in the numerator and the
            // denominator.
            double factor = DebyeMethods.DebyeU(change.T, debye, 1.0) / DebyeMethods.DebyeU(change.T0, debye, 1.0);

            var resized = new List<StructureSite>();
            resized.AddRange(model.Sites.Select(s => s with
            {
                Uiso = s.Uiso * factor,
                Uanis = s.Uanis?.Select(u => u * factor).ToArray()
            }));
            sites = resized;
        }

        var result = new StructureModel(model.SpaceGroupIndex, constrained, [.. sites], null);
        var origins = new List<SiteOrigin>();
        // No site is added or removed, so each new site maps to the same index, image 0 and no
        // offset.
        origins.AddRange(Enumerable.Range(0, model.Sites.Count).Select(s => new SiteOrigin(s, 0, 0, 0, 0)));
        return new SymmetryEdit(result, origins);
    }

    /// <summary>
    /// This returns the input model itself, unchanged, with identity origins and a notice
    /// explaining the refusal.
    /// </summary>
    private static SymmetryEdit Unchanged(StructureModel model, string notice)
    {
        var origins = new List<SiteOrigin>();
        origins.AddRange(Enumerable.Range(0, model.Sites.Count).Select(s => new SiteOrigin(s, 0, 0, 0, 0)));
        return new SymmetryEdit(model, origins, notice);
    }

    private static IReadOnlyList<SymmetryOperation> Operations(int spaceGroupIndex)
        => SpaceGroupOperations.FromSpaceGroup(Symbols.SpaceGroups[spaceGroupIndex]).Operations;

    internal const int MaxMultiplier = 4;
    internal const int MaxSupercellSites = 500;
    internal const string MultiplierNotice = "Each supercell multiplier must be between 1 and 4.";
    internal const string MixedSiteNotice = "Only a site shared half and half by two elements can be ordered.";
    internal const string EvenCountNotice = "The supercell needs an even count along some axis to keep the composition.";
    internal const string TemperatureNotice = "Both temperatures must be above 0 K.";
    internal const string DebyeTemperatureNotice = "The Debye temperature must be above 0 K.";
    internal const string ExpansionNotice = "This expansion coefficient would shrink the cell to nothing at that temperature.";

    /// <summary>"This group, but with this origin" written one way per group,
    /// whatever origin the group list happened to hand out - so the same
    /// relation isn't listed twice.</summary>
    private static string ShiftedKey(IReadOnlyList<SymmetryOperation> sub, double[] v)
    {
        var lines = new List<string>(sub.Count);
        foreach (var op in sub)
        {
            var r = op.GetRotation();
            int[] key = new int[12];

            for (int i = 0; i < 3; i++)
            {
                // This is the operator's translation after the origin moves by v: t + v - R·v.
                // Subgroups that differ only in origin then give the same key.
                double t = op.T(i) + v[i] - (r[i, 0] * v[0] + r[i, 1] * v[1] + r[i, 2] * v[2]);
                // Adding 24 before the second modulo keeps negative translations in range. For
                // example, t = -0.25 gives -6 % 24 = -6, and (-6 + 24) % 24 = 18. This means -1/4
                // and 3/4 produce the same key.
                key[9 + i] = ((int)System.Math.Round(t * 24) % 24 + 24) % 24;
                for (int j = 0; j < 3; j++) key[i * 3 + j] = r[i, j];
            }

            lines.Add(string.Join(",", key));
        }

        // Sorting makes the key independent of the order in which the group lists its operators.
        lines.Sort(StringComparer.Ordinal);
        return string.Join(";", lines);
    }

    /// <summary>
    /// This reduces each coordinate into [0, 1). For example, -0.25 becomes 0.75.
    /// </summary>
    private static double[] Reduce(double[] x) => [x[0] - System.Math.Floor(x[0]), x[1] - System.Math.Floor(x[1]), x[2] - System.Math.Floor(x[2])];

    private static bool SamePoint(double[] a, double[] b)
    {
        for (int i = 0; i < 3; i++)
        {
            double d = a[i] - b[i];
            // Points count as the same when each coordinate differs by a whole number within
            // tolerance. For example, 0.9999999 and 0 match, because one image may sit at the
            // opposite face of the cell.
            if (System.Math.Abs(d - System.Math.Round(d)) > SamePointTolerance) return false;
        }
        return true;
    }
}
