using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Pelrenia.Crystallography;
using static Pelrenia.Crystallography.Symbols;
using Pelrenia.Math;
using Pelrenia.Results;

namespace Pelrenia.CIF;

/// <summary>Reads structure models from Cell text and results cells, edits their lattice, sites
/// and displacements under the space group's symmetry, and writes them back as Cell.sin text.</summary>
public sealed class StructureEditor : IStructureEditor
{
    private const double SymmetrizeTolerance = 0.001;
    private const double SamePositionTolerance = 1e-5;

    private readonly ICellInscriptionReader reader;

    public StructureEditor(ICellInscriptionReader? reader = null) =>
        this.reader = reader ?? new CellInscriptionReader();

    /// <summary>Reads a Cell text as a model.</summary>
    public StructureRead FromCellText(string cellText)
    {
        var cellResult = reader.Read(cellText);
        if (!cellResult.Success || cellResult.Cell is null)
            return new StructureRead(null, cellResult.Diagnostics);

        var model = Build(cellResult.Cell, cellResult.SpaceGroupIndex);
        return model is null
            ? new StructureRead(null, new[] { new CellDiagnostic(0, 0, "The Cell has no space group or no lattice parameters.") })
            : new StructureRead(model, Array.Empty<CellDiagnostic>());
    }

    /// <summary>Builds a model from a results cell's atoms.</summary>
    public StructureModel FromResults(ResultsCell cell) =>
        Build(cell, ResultsCellInscription.SpaceGroupIndex(cell));

    /// <summary>Groups the cell's atoms into sites: atoms that are elements of the same site, or
    /// that sit on the same position, share one site and become its occupants. Null when the
    /// space group or a lattice parameter is missing.</summary>
    private static StructureModel Build(ResultsCell cell, int spaceGroupIndex)
    {
        if (spaceGroupIndex < 0 || spaceGroupIndex >= SpaceGroups.Length
            || !cell.A.HasValue || !cell.B.HasValue || !cell.C.HasValue
            || !cell.Alpha.HasValue || !cell.Beta.HasValue || !cell.Gamma.HasValue)
            return null;
        var lattice = new double[]
        {
            cell.A.Value, cell.B.Value, cell.C.Value,
            cell.Alpha.Value, cell.Beta.Value, cell.Gamma.Value
        };
        var group = SpaceGroupOperations.FromSpaceGroup(SpaceGroups[spaceGroupIndex]);

        var groups = new List<List<ResultsAtom>>();
        foreach (var atom in cell.Atoms ?? new List<ResultsAtom>())
        {
            // An atom joins a group when both are elements of the same site index, or when it lies
            // within SamePositionTolerance of the group's first atom modulo a lattice translation;
            // X, Y and Z are assumed present on every atom.
            var same = groups.FirstOrDefault(g =>
                atom.IsSiteElement && atom.SiteIndex >= 0 && g[0].IsSiteElement
                    && g[0].SiteIndex == atom.SiteIndex
                || SamePosition(new[] { g[0].X!.Value, g[0].Y!.Value, g[0].Z!.Value },
                    new[] { atom.X!.Value, atom.Y!.Value, atom.Z!.Value }));
            if (same is null)
                groups.Add(new List<ResultsAtom> { atom });
            else
                same.Add(atom);
        }
        var sites = new List<StructureSite>(groups.Count);
        foreach (var group0 in groups)
        {
            var atom = group0[0];
            double x = atom.X!.Value, y = atom.Y!.Value, z = atom.Z!.Value;
            // A generator sits on its own position, where the group's site symmetry is the
            // multiplicity the source wrote; where it does not, the site is symmetrized.
            if (atom.Multiplicity > 0
                && group.GetSiteSymmetry(x, y, z).Multiplicity != atom.Multiplicity)
                (x, y, z, _) = group.SymmetrizeSite(x, y, z, SymmetrizeTolerance);
            var rawUanis = atom.Uanis;
            // Only a full six-component tensor is kept; any other length leaves the site
            // isotropic.
            var uanis = rawUanis is { Length: 6 } ? rawUanis.ToArray() : null;
            // An anisotropic ellipsoid the source wrote also gives the site its isotropic equivalent.
            var uiso = uanis is null ? (atom.Uiso.HasValue ? atom.Uiso.Value : 0) : EquivalentU(uanis, lattice);
            // Every atom grouped on this site is one of its occupants, with its occupancy as
            // that element's share on the site.
            sites.Add(new StructureSite(atom.DisplayLabel, Reduce(x), Reduce(y), Reduce(z),
                group0.Select(a => new SiteOccupant(ElementCase(a.Type), a.Occupation.HasValue ? a.Occupation.Value : 1)).ToList(),
                uiso, uanis));
        }
        return new StructureModel(spaceGroupIndex, lattice, sites, RigidBodies(cell, groups));
    }

    /// <summary>The cell's saved rigid bodies on the model's sites. A body whose origin or one of
    /// whose members is not among the sites is left out; null when the cell has none.</summary>
    private static IReadOnlyList<StructureRigidBody> RigidBodies(
        ResultsCell cell, List<List<ResultsAtom>> groups)
    {
        int SiteOf(string label) => groups.FindIndex(g => g.Any(
            p => string.Equals(p.Label, label, StringComparison.OrdinalIgnoreCase)
              || string.Equals(p.DisplayLabel, label, StringComparison.OrdinalIgnoreCase)));
        var saved = cell.RigidBodies;
        if (saved is null || saved.Count == 0)
            return null;
        var rigidBodies = new List<StructureRigidBody>(saved.Count);
        foreach (var group in saved)
        {
            var origin = SiteOf(group.Origin);
            var members = new List<StructureRigidMember>();
            foreach (var member in group.Members)
            {
                // The origin and the image members are not kept as members; any other member
                // must be one of the sites.
                if (member.IsOrigin || member.IsImage)
                    continue;
                var site = SiteOf(member.Label);
                if (site < 0)
                {
                    // A member with no site drops the whole body, so a body is never kept with
                    // gaps in its membership.
                    origin = -1;
                    break;
                }
                members.Add(new StructureRigidMember(site, member.Symmetry));
            }
            if (origin < 0)
                continue;
            var distortion = group.Distortion is { Length: > 0 } d
                ? d.Select(v => v.Value).ToArray()
                : null;
            // A reference cell is kept only where its source is the reference cell itself.
            var reference = group.ReferenceCellSource == "reference cell"
                && group.ReferenceCell is { Length: 6 } names
                    ? names.ToArray() : null;
            rigidBodies.Add(new StructureRigidBody(group.Name, origin,
                members, group.Rotation.Select(v => v.Value).ToArray(), group.Shift.Select(v => v.Value).ToArray(),
                distortion, reference));
        }
        return rigidBodies;
    }

    /// <summary>Writes the model as Cell.sin text: one atom per occupant in site order, the first
    /// with the site's label and the others with the label and their element; sites in a rigid
    /// body are written where the body puts them.</summary>
    public string ToCellText(StructureModel model, string comment)
    {
        var rigidPositions = new Dictionary<int, double[]>();
        var rigidSites = new HashSet<int>();
        var rigidBodies = new List<(StructureRigidBody Site, StructureRigidBody Cell)>();
        foreach (var rigidBody in model.RigidBodies ?? Array.Empty<StructureRigidBody>())
        {
            // A body whose inversion fails is written with its sites at their model positions and
            // without the body itself.
            var reference = StructureRigidBodies.Invert(model, rigidBody);
            if (reference is null)
                continue;
            rigidPositions[rigidBody.OriginSite] = reference.OriginWritten;
            rigidSites.Add(rigidBody.OriginSite);
            var members = StructureRigidBodies.WrittenMembers(model, reference, rigidBody.ReferenceCell);
            for (int m = 0; m < rigidBody.Members.Count; m++)
            {
                // WrittenMembers returns positions in the same order as rigidBody.Members, and the
                // loop relies on that pairing by index.
                rigidPositions[rigidBody.Members[m].Site] = members[m];
                rigidSites.Add(rigidBody.Members[m].Site);
            }
            rigidBodies.Add((rigidBody, StructureRigidBodies.Project(rigidBody, reference.Constraints)));
        }
        var labels = model.Sites.Select(s => s.Label).ToArray();
        var taken = new HashSet<string>(labels.Where(l => !string.IsNullOrWhiteSpace(l))
            .Select(l => l), StringComparer.Ordinal);
        // Only sites inside a rigid body get generated labels, because the body refers to them;
        // sites are handled in index order so the numbering is repeatable.
        foreach (var i in rigidSites.OrderBy(v => v))
            if (string.IsNullOrWhiteSpace(labels[i]) || labels[i] == "-")
            {
                var element = model.Sites[i].Occupants.Count > 0 ? model.Sites[i].Occupants[0].Element : "X";
                int n = 1;
                while (taken.Contains(element + n.ToString(CultureInfo.InvariantCulture))) n++;
                labels[i] = element + n.ToString(CultureInfo.InvariantCulture);
                taken.Add(labels[i]);
            }
        var atoms = new List<DBAtom>();
        var firstAtom = new int[model.Sites.Count];
        for (int i = 0; i < model.Sites.Count; i++)
        {
            var site = model.Sites[i];
            // Records the index of each site's first atom so rigid bodies can point at atoms and
            // not at sites.
            firstAtom[i] = atoms.Count;
            var written = rigidPositions.TryGetValue(i, out var position)
                ? position
                : new[] { site.X, site.Y, site.Z };
            for (int o = 0; o < site.Occupants.Count; o++)
            {
                var occupant = site.Occupants[o];
                var atom = new DBAtom
                {
                    Label = o == 0 ? labels[i] : labels[i] + "_" + occupant.Element,
                    Type = occupant.Element,
                    X = written[0],
                    Y = written[1],
                    Z = written[2],
                    Occ = occupant.Occupancy,
                    Uiso = site.Uiso
                };
                var uanis = site.Uanis;
                if (uanis is { Length: 6 })
                {
                    atom.U11 = uanis[0];
                    atom.U22 = uanis[1];
                    atom.U33 = uanis[2];
                    atom.U12 = uanis[3];
                    atom.U13 = uanis[4];
                    atom.U23 = uanis[5];
                }
                atoms.Add(atom);
            }
        }
        var cellComplex = new DBCrystallographic
        {
            SpaceGroupIndex = model.SpaceGroupIndex,
            Lattice = model.Lattice.ToArray(),
            Z = 0,
            DBAtoms = atoms,
            RigidBodies = rigidBodies.Count == 0
                ? null
                : rigidBodies.Select(p => new DBRigidBody(p.Item1.Name, firstAtom[p.Item1.OriginSite],
                    p.Item2.Rotation, p.Item2.Shift,
                    p.Item2.Distortion, p.Item1.ReferenceCell,
                    new System.Collections.ObjectModel.Collection<DBRigidBodyMember>(
                        p.Item1.Members.Select(m => new DBRigidBodyMember(firstAtom[m.Site], m.Symmetry))
                            .ToList()))).ToList()
        };
        return CifMethods.WriteCellSin(cellComplex, null, null, comment, true, null, true);
    }

    /// <summary>Carries a lattice's constraints from a space group's crystal system: cubic ties
    /// a, b and c together at 90°, monoclinic keeps the unique axis' angle free and the other two
    /// at 90°, and the rhombohedral group constrains a, b and c to one length and all three
    /// angles to one value, while the hexagonal one keeps a equal to b on arms of 120°.</summary>
    public LatticeFreedom GetLatticeFreedom(int spaceGroupIndex)
    {
        LatticeParameterRule Free(int i) => new(true, i, null);
        LatticeParameterRule Same(int source) => new(false, source, null);
        LatticeParameterRule Fixed(int i, double value) => new(false, i, value);
        LatticeParameterRule[] MonoclinicRules(SpaceGroupOperations group)
        {
            // The three lengths and the angle at the setting's unique axis stay free; the other
            // two angles are fixed at 90°.
            var unique = MonoclinicUniqueAxis(group);
            var rules = new LatticeParameterRule[6];
            for (int i = 0; i < 3; i++)
                rules[i] = Free(i);
            for (int i = 0; i < 3; i++)
                rules[3 + i] = i == unique ? Free(3 + i) : Fixed(3 + i, 90);
            return rules;
        }
        var info = SpaceGroups[spaceGroupIndex];
        var rules = info.Lattice switch
        {
            Lattice.Cubic => new[] { Free(0), Same(0), Same(0), Fixed(3, 90), Fixed(4, 90), Fixed(5, 90) },
            Lattice.Tetragonal => new[] { Free(0), Same(0), Free(2), Fixed(3, 90), Fixed(4, 90), Fixed(5, 90) },
            Lattice.Hexagonal => new[] { Free(0), Same(0), Free(2), Fixed(3, 90), Fixed(4, 90), Fixed(5, 120) },
            Lattice.Rhombohedral => new[] { Free(0), Same(0), Same(0), Free(3), Same(3), Same(3) },
            Lattice.Orthorhombic => new[] { Free(0), Free(1), Free(2), Fixed(3, 90), Fixed(4, 90), Fixed(5, 90) },
            Lattice.Monoclinic => MonoclinicRules(SpaceGroupOperations.FromSpaceGroup(info)),
            _ => new[] { Free(0), Free(1), Free(2), Free(3), Free(4), Free(5) }
        };
        return new LatticeFreedom(info.Lattice, rules);
    }

    private static int MonoclinicUniqueAxis(SpaceGroupOperations group)
    {
        // The unique axis is the one a diagonal two-fold or mirror treats unlike the other two;
        // a group with no such operation keeps b.
        foreach (var op in group.Operations)
        {
            // The identity and the inversion (trace -3) tell nothing about an axis and are
            // skipped.
            if (op.IsRotationIdentity || op.Trace == -3)
                continue;
            bool diagonal = true;
            for (int row = 0; row < 3 && diagonal; row++)
                for (int col = 0; col < 3; col++)
                    if (row != col && op.R(row, col) != 0)
                    {
                        diagonal = false;
                        break;
                    }
            if (!diagonal)
                continue;
            for (int axis = 0; axis < 3; axis++)
            {
                // A two-fold along b is diag(-1, 1, -1) and a mirror normal to b is diag(1, -1,
                // 1); in both, the axis entry is the negative of the two equal others.
                int others = op.R((axis + 1) % 3, (axis + 1) % 3);
                // The other two axes act alike and this one the opposite way.
                if (others == op.R((axis + 2) % 3, (axis + 2) % 3)
                    && op.R(axis, axis) == -others)
                    return axis;
            }
        }
        // No diagonal two-fold or mirror singles out an axis, so the b-unique setting is assumed.
        return 1;
    }

    /// <summary>The lattice with the space group's rules applied: free parameters are kept,
    /// fixed ones set to their value and tied ones copied from their source.</summary>
    public double[] ConstrainLattice(int spaceGroupIndex, double[] lattice)
    {
        var rules = GetLatticeFreedom(spaceGroupIndex).Parameters;
        var result = new double[6];
        for (int i = 0; i < 6; i++)
        {
            var rule = rules[i];
            // A fixed rule's value wins over its source; a tied rule copies from its source index,
            // which must come earlier in the same array to be already set in the input lattice.
            result[i] = rule.IsFree ? lattice[i] : rule.Value ?? lattice[rule.Source];
        }
        return result;
    }

    public SiteFreedom GetSiteFreedom(StructureModel model, int site)
    {
        var group = Operations(model);
        var atom = model.Sites[site];
        var symmetry = group.GetSiteSymmetry(atom.X, atom.Y, atom.Z);
        var images = new List<SiteImage>();
        for (int op = 0; op < group.Operations.Count; op++)
        {
            // Images are computed from the stored position and are not reduced into the unit cell.
            var (x, y, z) = group.Operations[op].ApplyToPoint(atom.X, atom.Y, atom.Z);
            // A general position has one symop per image, but a special one receives the same
            // image from several, and it is listed only once.
            if (!images.Any(p => SamePosition(new[] { p.X, p.Y, p.Z }, new[] { x, y, z })))
                images.Add(new SiteImage(op, x, y, z));
        }
        return new SiteFreedom(symmetry.FreeCoordinateCount, symmetry.DisplacementProjector, images);
    }

    public StructureModel MoveSite(StructureModel model, int site, int image, double[] fractionalDelta)
    {
        var freedom = GetSiteFreedom(model, site);
        // The delta is given at the chosen image, so the inverse of that image's rotation carries
        // it back to the site itself before the projector keeps only the allowed directions.
        var delta = Apply(InverseRotation(Operations(model).Operations[freedom.Images[image].OperationIndex]
            .GetRotation()), fractionalDelta);
        return Displace(model, site, Apply(freedom.Projector, delta));
    }

    public StructureModel SetSiteCoordinates(StructureModel model, int site, double[] xyz)
    {
        var atom = model.Sites[site];
        // Each component is wrapped to the nearest equivalent, so asking for 0.99 on a site at
        // 0.01 moves it by -0.02 and not by 0.98.
        var move = new[] { WrapHalf(xyz[0] - atom.X), WrapHalf(xyz[1] - atom.Y), WrapHalf(xyz[2] - atom.Z) };
        var projector = Operations(model).GetSiteSymmetry(atom.X, atom.Y, atom.Z).DisplacementProjector;
        return Displace(model, site, Apply(projector, move));
    }

    /// <summary>Sets the site's equivalent isotropic displacement to uEquivalent and rescales its
    /// Uani tensor so its shape stays; an atom with no usable Uani gets only its Uiso.</summary>
    public StructureModel ScaleAdp(StructureModel model, int site, double uEquivalent)
    {
        var atom = model.Sites[site];
        // A site without a tensor has a current value of 0, so it falls into the isotropic branch.
        var current = atom.Uanis is null ? 0.0 : EquivalentU(atom.Uanis, model.Lattice);
        var edited = atom with
        {
            Uiso = uEquivalent,
            Uanis = atom.Uanis is { } u && current > 0
                ? u.Select(t => t * uEquivalent / current).ToArray()
                : null
        };
        return Replace(model, site, edited);
    }

    /// <summary>The equivalent isotropic displacement of a Uani tensor given as U11, U22, U33,
    /// U12, U13, U23 on the given lattice.</summary>
    internal static double EquivalentU(double[] u, double[] lattice)
    {
        var g = Pelrenia.Math.CrystallographyMethods.MetricArray(lattice);
        var gInverse = SettingTransformation.Inverse(g);
        var m = new[,] { { u[0], u[3], u[4] }, { u[3], u[1], u[5] }, { u[4], u[5], u[2] } };
        double trace = 0;
        for (int i = 0; i < 3; i++)
            for (int j = 0; j < 3; j++)
                trace += m[i, j] * System.Math.Sqrt(gInverse[i, i]) * System.Math.Sqrt(gInverse[j, j]) * g[i, j];
        return trace / 3;
    }

    private static SpaceGroupOperations Operations(StructureModel model) =>
        SpaceGroupOperations.FromSpaceGroup(SpaceGroups[model.SpaceGroupIndex]);

    private static StructureModel Displace(StructureModel model, int site, double[] delta)
    {
        var atom = model.Sites[site];
        return Replace(model, site, atom with
        {
            X = Reduce(atom.X + delta[0]),
            Y = Reduce(atom.Y + delta[1]),
            Z = Reduce(atom.Z + delta[2])
        });
    }

    private static StructureModel Replace(StructureModel model, int site, StructureSite edited)
    {
        var sites = model.Sites.ToList();
        // Works on a copy of the site list, so the model passed in is left unchanged.
        sites[site] = edited;
        return model with { Sites = sites };
    }

    private static double[] Apply(double[,] m, double[] v) =>
    [
        m[0, 0] * v[0] + m[0, 1] * v[1] + m[0, 2] * v[2],
        m[1, 0] * v[0] + m[1, 1] * v[1] + m[1, 2] * v[2],
        m[2, 0] * v[0] + m[2, 1] * v[1] + m[2, 2] * v[2]
    ];

    private static double[,] InverseRotation(int[,] r)
    {
        // The adjugate over the determinant (±1 on a symmetry operation) is the inverse.
        int det = r[0, 0] * (r[1, 1] * r[2, 2] - r[1, 2] * r[2, 1])
            - r[0, 1] * (r[1, 0] * r[2, 2] - r[1, 2] * r[2, 0])
            + r[0, 2] * (r[1, 0] * r[2, 1] - r[1, 1] * r[2, 0]);
        var inverse = new double[3, 3];
        for (int i = 0; i < 3; i++)
            for (int j = 0; j < 3; j++)
            {
                // Entry (i, j) is the cofactor of r[j, i], taken through cyclic index shifts so
                // the sign alternation comes out without an explicit (-1)^(i+j) factor.
                int r1 = (j + 1) % 3, r2 = (j + 2) % 3, c1 = (i + 1) % 3, c2 = (i + 2) % 3;
                inverse[i, j] = (double)(r[r1, c1] * r[r2, c2] - r[r1, c2] * r[r2, c1]) / det;
            }
        return inverse;
    }

    private static bool SamePosition(double[] a, double[] b)
    {
        for (int i = 0; i < 3; i++)
            if (System.Math.Abs(WrapHalf(a[i] - b[i])) > SamePositionTolerance)
                return false;
        return true;
    }

    /// <summary>
    /// Maps a coordinate difference into [-0.5, 0.5), so positions one lattice translation apart
    /// compare as equal; 0.97 - 0.02 = 0.95 wraps to -0.05.
    /// </summary>
    private static double WrapHalf(double d) => d - System.Math.Floor(d + 0.5);

    private static string ElementCase(string type) =>
        string.IsNullOrEmpty(type) ? type : char.ToUpperInvariant(type[0]) + type[1..].ToLowerInvariant();

    private static double Reduce(double v)
    {
        var r = v - System.Math.Floor(v);
        // Floor can leave r equal to 1.0 when v is a tiny negative number (-1e-17 - Floor gives
        // 1.0 after rounding), so the result is pulled back into [0, 1).
        return r >= 1 ? r - 1 : r;
    }
}
