using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BaseLibrary.Math;
using Pelrenia.Crystallography;
using Pelrenia.Math;
using Pelrenia.Objects.Atoms;
using Pelrenia.Objects.Crystallography;
using Pelrenia.Results.Microstructure;

namespace Pelrenia.CIF;

/// <summary>
/// Reads the geometry of a structure and deforms it by its constraints.
/// </summary>
public sealed class StructureGeometry : IStructureGeometry
{
    /// <summary>
    /// Read back for a stretch inside a ring: the ring is closed and the selected atom alone moves.
    /// </summary>
    internal const string RingStretchNotice = "This bond is part of a ring; only the selected atom moves.";

    /// <summary>
    /// Read back for a stretch whose atoms are joined through the lattice: only the selected atom moves.
    /// </summary>
    internal const string PeriodicStretchNotice = "The fragment closes through the periodic lattice; only the selected atom moves.";

    /// <summary>
    /// Read back for a torsion inside a ring: there is no axis to turn the end of the bond around.
    /// </summary>
    internal const string RingTorsionNotice = "This bond is part of a ring; a torsion around it is not possible.";

    /// <summary>
    /// Read back for a torsion whose atoms are joined through the lattice: turning the end of the
    /// bond turns the cell with its polymer along, so there is no turn of the molecule to offer.
    /// </summary>
    internal const string PeriodicTorsionNotice = "The fragment closes through the periodic lattice; a torsion around this bond is not possible.";

    /// <summary>
    /// Read back when the model has no rigid body with the requested name.
    /// </summary>
    internal const string UnknownRigidBodyNotice = "This rigid body is not in the structure.";

    /// <summary>
    /// Read back when a move is asked of a model whose reference group cannot be read back:
    /// the edit changes no site.
    /// </summary>
    internal const string RigidBodyWithoutReferenceNotice = "The reference of this rigid body cannot be recovered: a symmetry code is not valid in this space group, or the distortion is singular.";

    /// <summary>
    /// Read back when a model's distortion cannot be inverted: the edit changes no site.
    /// </summary>
    internal const string RigidBodySingularDistortionNotice = "This distortion collapses the group onto its origin: use a scale or a factor different from zero.";

    /// <summary>
    /// Read back when the group has nothing but its origin: a single atom moves by its own symmetry.
    /// </summary>
    internal const string RigidBodyNoMembersNotice = "The group has no atom besides the origin, so it is not a rigid body.";

    /// <summary>
    /// Read back when two copies of one atom sit in the chosen group and the symmetry of its origin
    /// site does not relate the two.
    /// </summary>
    internal const string RigidBodyRepeatedSiteNotice = "Two atoms of this group are copies of the same atom that the symmetry of the origin site does not relate, so the group cannot be written as a rigid body.";

    /// <summary>
    /// Read back when a chosen atom already belongs to another rigid body: the two would both drag
    /// it, and no single displacement is what it does.
    /// </summary>
    internal const string RigidBodySharedSiteNotice = "An atom of this group already belongs to another rigid body.";

    /// <summary>
    /// Read back when a chosen atom is too far from its written copy for its symmetry code to be written.
    /// </summary>
    internal const string RigidBodyFarImageNotice = "An atom of this group is more than four cells away from its written copy, so its symmetry code cannot be written.";

    private const double RigidMemberMatchTolerance = 1e-5;
    private const double RigidImageTolerance = 0.0001;
    private const double ParallelShearTolerance = 1e-6;
    private const double SameImageTolerance = 0.0001;

    /// <summary>
    /// Largest Cartesian distance between an atom's target and the position the edit reached.
    /// </summary>
    private const double ConstrainedTolerance = 0.0001;

    private static readonly double[,] Identity = { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };

    private readonly IStructureEditor editor;

    public StructureGeometry(IStructureEditor editor = null)
    {
        this.editor = editor ?? new StructureEditor();
    }

    public IReadOnlyList<StructureBond> Bonds(StructureModel model)
    {
        var frame = new Frame(model, editor);
        var sites = new List<BondSite>(model.Sites.Count);

        for (var s = 0; s < model.Sites.Count; s++)
        {
            var site = model.Sites[s];
            // A mixed site is typed by its most occupied species, so bond lengths follow that
            // element only. A site with no occupants throws here.
            var occupant = site.Occupants.OrderByDescending(o => o.Occupancy).First();

            sites.Add(new BondSite(
                site.Label,
                occupant.Element,
                AtomicNumber(occupant.Element),
                frame.Images[s].Select(i => new[] { i.X, i.Y, i.Z }).ToArray(),
                true));
        }

        var metric = new Pelrenia.Math.Matrix.MatrixArrays(3, 3);
        var metricArray = CrystallographyMethods.MetricArray(model.Lattice);
        for (var i = 0; i < 3; i++)
            for (var j = 0; j < 3; j++)
                metric[i, j] = metricArray[i, j];

        var records = new List<Results.ResultsBondDistance>();
        // A bond reaches 1.2 times the sum of the two covalent radii.
        BondGeometryMethods.Compute(BondValenceTable.ForUser(), sites, metric, records, [], 1.2);

        var bonds = new List<StructureBond>();
        var seen = new HashSet<(AtomRef, AtomRef)>();

        foreach (var record in records)
        {
            var i = record.CentralSiteIndex;
            var j = record.NeighborSiteIndex;
            // A record without a three-part shift is taken as a bond inside the same cell.
            var shift = record.LatticeShift is { Length: 3 } s ? s : new[] { 0, 0, 0 };

            var jImage = frame.Images[j][record.NeighborPositionIndex];
            // The bond is found between representatives and then carried by each operation onto
            // every image of the central site, so each symmetry copy gets its own edge.
            var iRep = frame.Representative(i);
            var jRep = new[] { jImage.X + shift[0], jImage.Y + shift[1], jImage.Z + shift[2] };

            foreach (var centre in frame.Images[i])
            {
                var op = frame.Operations[centre.OperationIndex];

                // An operation that lands on no known image of either site contributes no edge.
                if (!frame.TryLocate(i, Apply(op, iRep), out var a) || !frame.TryLocate(j, Apply(op, jRep), out var b))
                    continue;

                // one edge per cell-to-cell pair: the cell of the first atom is the origin
                var second = b.Shift(-a.Ta, -a.Tb, -a.Tc);
                var first = a with { Ta = 0, Tb = 0, Tc = 0 };

                // The pair is keyed after the first atom is moved to the origin cell, so the same
                // bond seen from different cells or through different records is kept once. The
                // pair (a, b) and the pair (b, a) are still separate edges, and Adjacency relies
                // on both directions being present.
                if (seen.Add((first, second)))
                    bonds.Add(new StructureBond(first, second, record.Distance));
            }
        }

        return bonds;
    }

    public double[] Position(StructureModel model, AtomRef atom)
    {
        var frame = new Frame(model, editor);
        return LatticeGeometry.Multiply(frame.M, frame.Fractional(atom));
    }

    public StructureFragment Fragment(StructureModel model, AtomRef a, AtomRef b)
    {
        return FragmentOf(Adjacency(model), a, b);
    }

    private static StructureFragment FragmentOf(Dictionary<(int, int), List<AtomRef>> adjacency, AtomRef a, AtomRef b)
    {
        // the far side from `a`, walking away from it; the fragment is `a` and these
        var found = new List<AtomRef> { b };
        // Visits are keyed by site and image and not by cell, so a second cell of an atom already
        // reached is what reveals a lattice closure.
        var visited = new Dictionary<(int, int), AtomRef> { [(b.Site, b.Image)] = b };
        var queue = new Queue<AtomRef>();
        queue.Enqueue(b);

        while (queue.Count > 0)
        {
            var atom = queue.Dequeue();

            foreach (var next in Neighbors(adjacency, atom))
            {
                // the edge the walk arrived by is not an edge of the fragment
                if (atom == b && next == a)
                    continue;

                // reaching `a` back is a ring; reaching another cell of `a` is a lattice
                if (next.Site == a.Site && next.Image == a.Image)
                    return new StructureFragment(found, next == a ? FragmentClosure.Ring : FragmentClosure.Periodic);

                // the same atom reached again is already part of the fragment, and a different
                // cell of the same site is a lattice the polymer runs back into
                if (visited.TryGetValue((next.Site, next.Image), out var seen))
                {
                    // The same site and image in a different cell means the chain runs on through
                    // the lattice.
                    if (seen != next)
                        return new StructureFragment(found, FragmentClosure.Periodic);

                    continue;
                }

                visited[(next.Site, next.Image)] = next;
                found.Add(next);
                queue.Enqueue(next);
            }
        }

        // When the walk ends without meeting `a` or a second cell, the fragment is finite and can
        // move freely. The list always holds `b` and never holds `a`.
        return new StructureFragment(found, FragmentClosure.None);
    }

    public GeometryEdit StretchBond(StructureModel model, AtomRef a, AtomRef b, double newLength)
    {
        // Cartesian positions come from the image's fractional coordinates plus the cell shift of
        // the reference, so a bond crossing the cell edge keeps its true length.
        var frame = new Frame(model, editor);
        var pa = LatticeGeometry.Multiply(frame.M, frame.Fractional(a));
        var pb = LatticeGeometry.Multiply(frame.M, frame.Fractional(b));

        var bond = LatticeGeometry.Subtract(pb, pa);
        var length = Norm(bond);
        // The shift moves `b` along the bond by the length change. For a 1.5 bond stretched to 1.8
        // the factor is 0.3 / 1.5 = 0.2 of the bond vector. A zero-length bond divides by zero.
        var shift = LatticeGeometry.Scale(bond, (newLength - length) / length);

        // a closed fragment cannot be moved as a whole: only the selected atom moves
        var fragment = FragmentOf(Adjacency(model), a, b);
        var notice = fragment.Closure switch
        {
            FragmentClosure.Ring => RingStretchNotice,
            FragmentClosure.Periodic => PeriodicStretchNotice,
            _ => null,
        };
        // With an open fragment, `a` stays put and every atom on the far side moves by the same
        // vector, so no bond inside the fragment changes length.
        var moved = fragment.Closure == FragmentClosure.None ? fragment.Atoms : new[] { b };

        var targets = moved.Select(atom =>
            (atom, LatticeGeometry.Add(LatticeGeometry.Multiply(frame.M, frame.Fractional(atom)), shift))).ToList();

        // No rotation is passed, because a pure translation leaves the displacement parameters as
        // they are.
        return Apply(frame, targets, null, notice);
    }

    public GeometryEdit Torsion(StructureModel model, AtomRef a, AtomRef b, double degrees)
    {
        var frame = new Frame(model, editor);
        var fragment = FragmentOf(Adjacency(model), a, b);

        // a ring or a periodic fragment has no free end to turn about the bond
        if (fragment.Closure != FragmentClosure.None)
        {
            return new GeometryEdit(model, Array.Empty<int>(),
                fragment.Closure == FragmentClosure.Ring ? RingTorsionNotice : PeriodicTorsionNotice);
        }

        var pa = LatticeGeometry.Multiply(frame.M, frame.Fractional(a));
        var pb = LatticeGeometry.Multiply(frame.M, frame.Fractional(b));

        // The axis runs from `a` to `b`, and the pivot is `b`, so `b` itself stays in place while
        // the far side turns.
        var rotation = RigidBodyMath.RotationAboutAxis(LatticeGeometry.Subtract(pb, pa), degrees);

        // A zero translation is passed, so the fragment only turns about the bond.
        return Rotate(frame, fragment.Atoms, rotation, pb, new double[3], null);
    }

    public double Dihedral(StructureModel model, AtomRef p, AtomRef a, AtomRef b, AtomRef q)
    {
        var frame = new Frame(model, editor);
        var pp = LatticeGeometry.Multiply(frame.M, frame.Fractional(p));
        var pa = LatticeGeometry.Multiply(frame.M, frame.Fractional(a));
        var pb = LatticeGeometry.Multiply(frame.M, frame.Fractional(b));
        var pq = LatticeGeometry.Multiply(frame.M, frame.Fractional(q));

        var b1 = LatticeGeometry.Subtract(pa, pp);
        var b2 = LatticeGeometry.Subtract(pb, pa);
        var b3 = LatticeGeometry.Subtract(pq, pb);

        var n1 = GeometryMethods.Cross(b1, b2);
        var n2 = GeometryMethods.Cross(b2, b3);

        // The atan2 form gives a signed angle in (-180, 180], and it stays well conditioned near 0
        // and 180 where an arccos form would not. It is NaN-free unless two of the four atoms
        // coincide.
        var angle = System.Math.Atan2(Norm(b2) * GeometryMethods.Dot(b1, n2), GeometryMethods.Dot(n1, n2));
        return angle * 180.0 / System.Math.PI;
    }

    public IReadOnlyList<AtomRef> Molecule(StructureModel model, AtomRef atom)
    {
        var adjacency = Adjacency(model);
        var found = new List<AtomRef> { atom };
        var visited = new Dictionary<(int, int), AtomRef> { [(atom.Site, atom.Image)] = atom };
        var queue = new Queue<AtomRef>();
        queue.Enqueue(atom);

        while (queue.Count > 0)
        {
            foreach (var next in Neighbors(adjacency, queue.Dequeue()))
            {
                // another cell of a site already reached means the molecule runs through the
                // lattice: `null` is what says the molecule found no natural end
                if (visited.TryGetValue((next.Site, next.Image), out var seen))
                {
                    // Reaching a second cell of a site already visited means the network has no
                    // finite end, so the whole molecule is refused and not cut short.
                    if (seen != next)
                        return null;

                    continue;
                }

                visited[(next.Site, next.Image)] = next;
                found.Add(next);
                queue.Enqueue(next);
            }
        }

        return found;
    }

    public IReadOnlyList<AtomRef> CoordinationPolyhedron(StructureModel model, AtomRef center)
    {
        var atoms = new List<AtomRef> { center };
        // Distinct removes duplicate edges to the same neighbour cell. The centre always comes
        // first, and a centre with no bonds gives a list of one atom.
        atoms.AddRange(Neighbors(Adjacency(model), center).Distinct());
        return atoms;
    }

    public GeometryEdit MoveRigidGroup(StructureModel model, IReadOnlyList<AtomRef> group,
        double[] axisFractional, double degrees, double[] translationFractional)
    {
        var frame = new Frame(model, editor);

        // translation is a vector; the rotation is applied about the body's centroid
        var translation = LatticeGeometry.Multiply(frame.M, translationFractional);

        // The centroid is taken in fractional coordinates from the group's own cell shifts, so a
        // group straddling a cell edge keeps its atoms together. An empty group divides by zero.
        var fractional = group.Select(frame.Fractional).ToList();

        // the body's centre, the pivot the rotation turns about
        var centroid = new double[3];
        foreach (var atom in fractional)
            centroid = LatticeGeometry.Add(centroid, atom);

        centroid = LatticeGeometry.Scale(centroid, 1.0 / group.Count);

        // With no axis or a zero angle there is no rotation at all, so the displacement parameters
        // of the group are left untouched.
        var rotation = axisFractional != null && degrees != 0.0
            ? RigidBodyMath.RotationAboutAxis(LatticeGeometry.Multiply(frame.M, axisFractional), degrees)
            : null;

        // the centroid is the free-group origin, and the group is drawn to where the move puts it
        var positions = RigidBodyMath.MemberPositions(
            LatticeGeometry.Inverse(frame.M),
            centroid,
            translation,
            rotation ?? Identity,
            Identity,
            RigidBodyMath.ReferenceVectors(frame.M, centroid, fractional));

        var targets = new List<(AtomRef, double[])>();
        targets.AddRange(group.Select((atom, k) => (atom, LatticeGeometry.Multiply(frame.M, positions[k]))));

        // The rotation, which may be null, is passed on so that the anisotropic displacement
        // parameters turn with the group.
        return Apply(frame, new ReadOnlyCollection<(AtomRef, double[])>(targets), rotation, null);
    }

    public GeometryEdit PoseRigidBody(StructureModel model, StructureRigidBody body)
    {
        // found by name, not taken from position: the row says which it is
        var models = model.RigidBodies ?? Array.Empty<StructureRigidBody>();
        var at = -1;

        for (var i = 0; i < models.Count && at < 0; i++)
        {
            if (string.Equals(models[i].Name, body.Name, StringComparison.OrdinalIgnoreCase))
                at = i;
        }

        if (at < 0)
            return new GeometryEdit(model, Array.Empty<int>(), UnknownRigidBodyNotice);

        var model0 = models[at];

        // the pose is projected onto the constraints of the stored body, keeping its origin,
        // members and reference cell
        var reference = StructureRigidBodies.Invert(model, model0);

        if (reference == null)
            return new GeometryEdit(model, Array.Empty<int>(), RigidBodyWithoutReferenceNotice);

        // Only the pose parameters come from the request. The origin, the members and the cell
        // stay those of the stored body, so a caller cannot redefine the group through a pose.
        var projected = StructureRigidBodies.Project(body with
        {
            OriginSite = model0.OriginSite,
            Members = model0.Members,
            ReferenceCell = model0.ReferenceCell,
        }, reference.Constraints);

        if (StructureRigidBodies.IsSingular(projected))
            return new GeometryEdit(model, Array.Empty<int>(), RigidBodySingularDistortionNotice);

        // Place gives the new origin position and one image per member, in the same order as
        // reference.Members.
        var (set, images) = StructureRigidBodies.Place(reference, projected);

        var frame = new Frame(model, editor);
        var targets = new List<(AtomRef, double[])>();

        void AddTarget(int site, double[] currentImage, double[] next)
        {
            // A position that matches no image of the site is skipped silently, and that atom is
            // left unmoved.
            if (!frame.TryLocate(site, currentImage, out var located))
                return;

            // relative to the atom as it already is
            var p = frame.Fractional(located);
            targets.Add(
                (located, LatticeGeometry.Multiply(frame.M, new[] { p[0] + next[0] - currentImage[0], p[1] + next[1] - currentImage[1], p[2] + next[2] - currentImage[2] })));
        }

        AddTarget(model0.OriginSite, reference.OriginEffective, set);

        for (var i = 0; i < images.Length; i++)
            AddTarget(reference.Members[i].Member.Site, reference.Members[i].CurrentImage, images[i]);

        // the rotation relative to the stored pose, carried into the crystal frame; none when
        // the pose keeps the stored rotation
        var relative = RigidBodyMath.Mul(RigidBodyMath.Rotation(projected.Rotation),
            Transpose(RigidBodyMath.Rotation(StructureRigidBodies.Project(model0, reference.Constraints).Rotation)));

        // The rotation is carried from the reference body's frame, through its fractional frame,
        // into the Cartesian frame of this structure.
        var static_ = IsIdentity(relative) ? null : LatticeGeometry.Multiply(
            LatticeGeometry.Multiply(frame.M, LatticeGeometry.Multiply(LatticeGeometry.Multiply(reference.MInverse, relative), reference.M)),
            LatticeGeometry.Inverse(frame.M));

        var edited = Apply(frame, targets, static_, null);

        var projectedModels = new List<StructureRigidBody>(models);
        projectedModels[at] = projected;

        // The stored body is replaced by the projected one, so a later read reports the
        // constrained pose and not the raw request.
        return edited with { Model = edited.Model with { RigidBodies = projectedModels } };
    }

    public GeometryEdit DefineRigidBody(StructureModel model, string name, AtomRef origin, IReadOnlyList<AtomRef> group)
    {
        ArgumentNullException.ThrowIfNull(group);

        // A missing name or an origin site out of range is rejected with the notice for a group
        // with no members, and the model is returned unchanged.
        if (string.IsNullOrWhiteSpace(name) || origin.Site < 0 || origin.Site >= model.Sites.Count)
            return new GeometryEdit(model, Array.Empty<int>(), RigidBodyNoMembersNotice);

        // stored as the file would hold it: the code of each atom is read back about where the
        // origin sits, by the same numbers the space-group operators take
        var frame = new Frame(model, editor);
        var op = frame.Operations[frame.Images[origin.Site][origin.Image].OperationIndex];
        var origin0 = frame.Representative(origin.Site);
        var originFractional = frame.Fractional(origin);

        var (px, py, pz) = op.ApplyToPointRaw(origin0[0], origin0[1], origin0[2]);
        // This is the whole-cell translation that takes the operation's image of the
        // representative onto the chosen origin copy. Members are read back through the same
        // operation and translation, so their codes are relative to the representative origin.
        var translation = new[]
        {
            (int)System.Math.Round(originFractional[0] - px),
            (int)System.Math.Round(originFractional[1] - py),
            (int)System.Math.Round(originFractional[2] - pz),
        };

        // the group is checked against the space group it is stored under: two copies of one
        // atom that the symmetry of the origin site does not relate are no rigid body at all
        var space = Symbols.SpaceGroups[model.SpaceGroupIndex];
        var operations = RigidBodySymmetry.ItaOperations(space);
        // The stabilizer is made of the operations that fix the origin site. Members that it
        // relates are one atom written once.
        var stabilizer = RigidBodySymmetry.Stabilizer(SpaceGroupOperations.FromSpaceGroup(space), origin0);

        var members = new List<StructureRigidMember>();
        var fractionals = new List<double[]>();
        var sites = new HashSet<int> { origin.Site };

        foreach (var atom in group)
        {
            // The origin is never a member, even when it also appears in the group.
            if (atom == origin)
                continue;

            var fractional = RigidBodySymmetry.Representative(op, translation, frame.Fractional(atom));

            // one member per copy the origin's symmetry does not already relate to another member
            if (fractionals.Any(q => stabilizer.Any(s => SameImageAboutOrigin(s, origin0, q, fractional))))
                continue;

            // The origin's site is already in the set, so a copy of the origin itself is also
            // refused here.
            if (!sites.Add(atom.Site))
                return new GeometryEdit(model, Array.Empty<int>(), RigidBodyRepeatedSiteNotice);

            var code = StructureRigidBodies.MemberCode(operations, model.Sites[atom.Site], fractional, RigidMemberMatchTolerance);

            if (code == null)
                return new GeometryEdit(model, Array.Empty<int>(), RigidBodyFarImageNotice);

            members.Add(new StructureRigidMember(atom.Site, code));
            fractionals.Add(fractional);
        }

        if (members.Count == 0)
            return new GeometryEdit(model, Array.Empty<int>(), RigidBodyNoMembersNotice);

        var bodies = (model.RigidBodies ?? Array.Empty<StructureRigidBody>()).Where(b => !string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase)).ToList();

        // Bodies with the same name are left out first, so redefining a body never clashes with
        // its own old atoms.
        if (bodies.Any(b => sites.Contains(b.OriginSite) || b.Members.Any(m => sites.Contains(m.Site))))
            return new GeometryEdit(model, Array.Empty<int>(), RigidBodySharedSiteNotice);

        // at rest the body has no rotation, no shift and no distortion, so it moves none of its atoms
        bodies.Add(new StructureRigidBody(name, origin.Site, members, new double[3], new double[3], null, null));

        return new GeometryEdit(model with { RigidBodies = bodies }, Array.Empty<int>(), null);
    }

    public StructureRigidBodyReadout DescribeRigidBody(StructureModel model, string name)
    {
        var body = (model.RigidBodies ?? Array.Empty<StructureRigidBody>())
            .FirstOrDefault(b => string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase));

        var reference = body == null ? null : StructureRigidBodies.Invert(model, body);

        if (reference == null)
            return null;

        var written = StructureRigidBodies.Project(body, reference.Constraints);

        // the member positions are the constraint applied about the group's origin
        var rotation = RigidBodyMath.Mul(RigidBodyMath.Rotation(written.Rotation), RigidBodyMath.Distortion(written.Distortion));
        var originSite = model.Sites[body.OriginSite];
        var site = SpaceGroupOperations.FromSpaceGroup(Symbols.SpaceGroups[model.SpaceGroupIndex])
            .GetSiteSymmetry(originSite.X, originSite.Y, originSite.Z);

        var cartesian = RigidBodyMath.CartesianOperations(reference.M, site.Operations.Select(RigidBodySymmetry.Rotation));

        var atoms = new List<string>();
        var reference2 = new List<double[]>();
        var current = new List<double[]>();

        // Every member is spread over the site symmetry of the origin, and images that fall on one
        // another within tolerance are kept once. The atom list keeps labels in the same order as
        // the vectors.
        foreach (var member in reference.Members)
        {
            foreach (var r in cartesian)
            {
                var ref2 = RigidBodyMath.Mul(r, member.Vector);
                var duplicate = reference2.Any(p => Distance(p, ref2) < RigidImageTolerance);

                if (duplicate)
                    continue;

                reference2.Add(ref2);
                current.Add(RigidBodyMath.Mul(rotation, ref2));
                atoms.Add(model.Sites[member.Member.Site].Label);
            }
        }

        var geometry = RigidBodyMath.InternalGeometry(reference2);
        var stretched = RigidBodyMath.InternalGeometry(current);
        // The centroid is the origin at zero, because the vectors are already taken relative to
        // the origin site.
        var centroid = new double[3];

        // the indices are taken from the hull of the group as it is drawn
        var hull = Pelrenia.Math.Polyhedra.ConvexHull3D.Build([.. current]);
        var kind = Pelrenia.Math.Polyhedra.PolyhedronIndices.Classify(hull);

        return new StructureRigidBodyReadout(
            originSite.Label,
            atoms,
            geometry,
            stretched,
            Pelrenia.Math.Polyhedra.PolyhedronIndices.BrownShannonDelta(centroid, current),
            Pelrenia.Math.Polyhedra.PolyhedronIndices.QuadraticElongation(centroid, current, hull, kind),
            Pelrenia.Math.Polyhedra.PolyhedronIndices.BondAngleVariance(centroid, current, hull, kind),
            MinimumDistanceRatio(geometry, stretched),
            reference.Constraints.Rotation.Free,
            reference.Constraints.Shift.Free,
            reference.Constraints.Strain.Free,
            site.PointGroupSymbol);
    }

    /// <summary>
    /// The distortion parameters for a kind of distortion: none, an isotropic scale, an axial strain
    /// along a lattice direction, or a shear of a lattice plane along a direction.
    /// </summary>
    public double[] RigidBodyDistortion(StructureModel model, StructureDistortionKind kind, double value, int[] directionUvw, int[] planeHkl)
    {
        if (kind == StructureDistortionKind.None)
            return null;

        if (kind == StructureDistortionKind.IsotropicScale)
            return new[] { value };

        var basis = StructureRigidBodies.Basis(model);
        var direction = RigidBodyMath.Mul(basis, new double[] { directionUvw[0], directionUvw[1], directionUvw[2] });

        // A zero direction gives no distortion. The negated comparison also refuses NaN.
        if (!(Norm(direction) > 0.0))
            return null;

        if (kind == StructureDistortionKind.AxialAlongAxis)
            return RigidBodyMath.AxialStrain(direction, value);

        // Plane indices are turned into a normal through the inverse transpose of the basis, which
        // is how reciprocal vectors transform.
        var normal = RigidBodyMath.Mul(Transpose(RigidBodyMath.Inverse(basis)), new double[] { planeHkl[0], planeHkl[1], planeHkl[2] });

        if (!(Norm(normal) > 0.0))
            return null;

        // a direction lying in the plane is refused
        var normalLength = Norm(normal);
        var dotProduct = direction[0] * normal[0] + direction[1] * normal[1] + direction[2] * normal[2];
        // This is the length of the direction's part along the plane. When it is below one
        // millionth of the direction, the direction is taken as lying along the normal, and such a
        // shear is refused.
        var parallel = Norm(new[]
        {
            direction[0] - dotProduct / (normalLength * normalLength) * normal[0],
            direction[1] - dotProduct / (normalLength * normalLength) * normal[1],
            direction[2] - dotProduct / (normalLength * normalLength) * normal[2],
        }) < ParallelShearTolerance * Norm(direction);

        return parallel
            ? null
            : RigidBodyMath.ShearStrain(normal, direction, value);
    }

    /// <summary>
    /// The smallest mutual distance of the written group over its reference one; NaN when the
    /// reference has no distance to compare with.
    /// </summary>
    private static double MinimumDistanceRatio(Pelrenia.Math.RigidBodyGeometry reference, Pelrenia.Math.RigidBodyGeometry current)
    {
        var ratio = double.PositiveInfinity;

        // distances of atoms that collapse onto each other in the reference are skipped
        for (var i = 0; i < reference.OriginDistances.Length; i++)
        {
            // A pair that coincides in the reference is left out, so there is no division by a
            // near-zero distance.
            if (reference.OriginDistances[i] > RigidImageTolerance)
                ratio = System.Math.Min(ratio, current.OriginDistances[i] / reference.OriginDistances[i]);

            for (var j = i + 1; j < reference.OriginDistances.Length; j++)
            {
                if (reference.Distances[i, j] > RigidImageTolerance)
                    ratio = System.Math.Min(ratio, current.Distances[i, j] / reference.Distances[i, j]);
            }
        }

        // When every reference distance is skipped, the infinite start value is turned into NaN.
        return double.IsPositiveInfinity(ratio) ? double.NaN : ratio;
    }

    private static double Norm(double[] v)
    {
        return System.Math.Sqrt((v[0] * v[0]) + (v[1] * v[1]) + (v[2] * v[2]));
    }

    private static double Distance(double[] a, double[] b)
    {
        return Norm(new[] { a[0] - b[0], a[1] - b[1], a[2] - b[2] });
    }

    /// <summary>
    /// Whether the rotation part of the operation maps q onto p about the origin o.
    /// </summary>
    private static bool SameImageAboutOrigin(SymmetryOperation op, double[] o, double[] q, double[] p)
    {
        for (var i = 0; i < 3; i++)
        {
            if (System.Math.Abs((op.R(i, 0) * (q[0] - o[0])) + (op.R(i, 1) * (q[1] - o[1])) + (op.R(i, 2) * (q[2] - o[2])) - (p[i] - o[i])) > RigidMemberMatchTolerance)
                return false;
        }

        return true;
    }

    private static double[,] Transpose(double[,] a)
    {
        var t = new double[3, 3];

        for (var i = 0; i < 3; i++)
            for (var j = 0; j < 3; j++)
                t[i, j] = a[j, i];

        return t;
    }

    private static bool IsIdentity(double[,] a)
    {
        for (var i = 0; i < 3; i++)
            for (var j = 0; j < 3; j++)
                if (System.Math.Abs(a[i, j] - (i == j ? 1.0 : 0.0)) > 1e-14)
                    return false;

        return true;
    }

    private GeometryEdit Rotate(Frame frame, IReadOnlyList<AtomRef> atoms, double[,] rotation, double[] pivot, double[] translation, string notice)
    {
        var targets = atoms.Select(atom =>
        {
            var rotated = LatticeGeometry.Subtract(LatticeGeometry.Multiply(frame.M, frame.Fractional(atom)), pivot);

            return (atom, LatticeGeometry.Add(LatticeGeometry.Add(LatticeGeometry.Multiply(rotation, rotated), pivot), translation));
        });

        return Apply(frame, targets.ToList(), rotation, notice);
    }

    private GeometryEdit Apply(Frame frame, IReadOnlyList<(AtomRef, double[])> targets, double[,] rotation, string notice)
    {
        var model = frame.Model;
        var mInverse = LatticeGeometry.Inverse(frame.M);
        // This is the Cartesian rotation expressed in fractional coordinates. It is applied to the
        // ADP of the representative after undoing the image's own operation.
        var carry = rotation == null ? null : LatticeGeometry.Multiply(LatticeGeometry.Multiply(mInverse, rotation), frame.M);

        // each site is moved once, by the first of its atoms in the list
        var atThisStep = new HashSet<int>();

        foreach (var (atom, target) in targets)
        {
            if (!atThisStep.Add(atom.Site))
                continue;

            var movedBy = LatticeGeometry.Subtract(LatticeGeometry.Multiply(mInverse, target), frame.Fractional(atom));
            var rotationOp = LatticeGeometry.ToDouble(frame.Operations[frame.Images[atom.Site][atom.Image].OperationIndex].GetRotation());
            var back = LatticeGeometry.Inverse(rotationOp);
            var representative = frame.Representative(atom.Site);

            // The fractional move is pulled back through the inverse rotation of the image's
            // operation, since it is the representative that is stored.
            model = editor.SetSiteCoordinates(model, atom.Site, LatticeGeometry.Add(representative, LatticeGeometry.Multiply(back, movedBy)));

            var moved = model.Sites[atom.Site];
            var adp = moved.Uanis;

            if (carry != null && adp is { Length: 6 })
            {
                var carried = LatticeGeometry.Multiply(LatticeGeometry.Multiply(back, carry), rotationOp);
                model = Replace(model, atom.Site, moved with { Uanis = LatticeGeometry.TransformAdp(adp, model.Lattice, carried, model.Lattice) });
            }
        }

        // The frame is rebuilt after the edits, because special-position constraints applied by
        // the editor may have moved a site somewhere other than where it was asked to go.
        var after = new Frame(model, editor);
        var restored = new SortedSet<int>();

        foreach (var (atom, target) in targets)
        {
            var before = LatticeGeometry.Multiply(frame.M, frame.Fractional(atom));
            // The change of the representative is wrapped into the range [-0.5, 0.5) per axis, so
            // a site that snapped across a cell edge counts as a small move.
            var delta = Wrap(LatticeGeometry.Subtract(after.Representative(atom.Site), frame.Representative(atom.Site)));
            var op = LatticeGeometry.ToDouble(frame.Operations[frame.Images[atom.Site][atom.Image].OperationIndex].GetRotation());
            var realised = LatticeGeometry.Add(before, LatticeGeometry.Multiply(frame.M, LatticeGeometry.Multiply(op, delta)));

            // an atom that did not reach its target gets its site's displacement parameters back
            if (Norm(LatticeGeometry.Subtract(realised, target)) > ConstrainedTolerance)
                restored.Add(atom.Site);
        }

        foreach (var site in restored)
        {
            // A site without its own anisotropic parameters has nothing to restore, and it is
            // still listed as restored.
            if (frame.Model.Sites[site].Uanis != null)
                model = Replace(model, site, model.Sites[site] with { Uanis = frame.Model.Sites[site].Uanis });
        }

        return new GeometryEdit(model, new ReadOnlyCollection<int>([.. restored]), notice);
    }

    private Dictionary<(int, int), List<AtomRef>> Adjacency(StructureModel model)
    {
        var adjacency = new Dictionary<(int, int), List<AtomRef>>();

        foreach (var bond in Bonds(model))
        {
            if (!adjacency.TryGetValue((bond.A.Site, bond.A.Image), out var list))
                adjacency[(bond.A.Site, bond.A.Image)] = list = new List<AtomRef>();

            list.Add(bond.B);
        }

        return adjacency;
    }

    private static IEnumerable<AtomRef> Neighbors(Dictionary<(int, int), List<AtomRef>> adjacency, AtomRef atom)
    {
        if (!adjacency.TryGetValue((atom.Site, atom.Image), out var list))
            return Array.Empty<AtomRef>();

        // Neighbours are stored relative to the origin cell, and here they are shifted into the
        // cell of the atom being asked about.
        return list.Select(n => n.Shift(atom.Ta, atom.Tb, atom.Tc));
    }

    private static StructureModel Replace(StructureModel model, int site, StructureSite edited)
    {
        var sites = model.Sites.ToList();
        sites[site] = edited;

        return model with { Sites = sites };
    }

    private static double[] Apply(SymmetryOperation op, double[] x)
    {
        var (nx, ny, nz) = op.ApplyToPointRaw(x[0], x[1], x[2]);
        return new[] { nx, ny, nz };
    }

    private static double[] Wrap(double[] d)
    {
        return new[]
        {
            d[0] - System.Math.Floor(d[0] + 0.5),
            d[1] - System.Math.Floor(d[1] + 0.5),
            d[2] - System.Math.Floor(d[2] + 0.5),
        };
    }

    private static short AtomicNumber(string element)
    {
        var infos = AtomicWeight.AtomicInfos;

        for (var i = 0; i < infos.Length; i++)
            if (string.Equals(infos[i].Symbol, element, StringComparison.OrdinalIgnoreCase))
                return (short)(i + 1);

        // An unknown element gets zero, and index plus one is used as the atomic number, so the
        // table must follow element order.
        return 0;
    }

    /// <summary>
    /// The crystal frame for one structure: its space-group operations, site images and Cartesian basis.
    /// </summary>
    private sealed class Frame
    {
        public Frame(StructureModel model, IStructureEditor editor)
        {
            Model = model;
            Operations = SpaceGroupOperations.FromSpaceGroup(Symbols.SpaceGroups[model.SpaceGroupIndex]).Operations;
            Images = Enumerable.Range(0, model.Sites.Count).Select(s => editor.GetSiteFreedom(model, s).Images).ToArray();
            M = MicrostructureCrystalFrame.CartesianBasis(model.Lattice, Symbols.SpaceGroups[model.SpaceGroupIndex].Lattice.ToString());
        }

        public StructureModel Model { get; }

        public IReadOnlyList<SymmetryOperation> Operations { get; }

        public IReadOnlyList<SiteImage>[] Images { get; }

        public double[,] M { get; }

        public double[] Representative(int site)
        {
            var s = Model.Sites[site];
            return new[] { s.X, s.Y, s.Z };
        }

        public double[] Fractional(AtomRef atom)
        {
            var i = Images[atom.Site][atom.Image];
            return new[] { i.X + atom.Ta, i.Y + atom.Tb, i.Z + atom.Tc };
        }

        public bool TryLocate(int site, double[] x, out AtomRef atom)
        {
            var images = Images[site];

            for (var k = 0; k < images.Count; k++)
            {
                var dx = x[0] - images[k].X;
                var dy = x[1] - images[k].Y;
                var dz = x[2] - images[k].Z;

                // The difference is rounded to the nearest whole cell, and it matches only when it
                // is within tolerance of that cell on all three axes. The first image that fits
                // wins.
                var ta = (int)System.Math.Round(dx);
                var tb = (int)System.Math.Round(dy);
                var tc = (int)System.Math.Round(dz);

                if (System.Math.Abs(dx - ta) < RigidImageTolerance && System.Math.Abs(dy - tb) < RigidImageTolerance && System.Math.Abs(dz - tc) < RigidImageTolerance)
                {
                    atom = new AtomRef(site, k, ta, tb, tc);
                    return true;
                }
            }

            atom = default;
            return false;
        }
    }
}
