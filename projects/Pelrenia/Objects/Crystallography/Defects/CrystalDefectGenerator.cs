using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Pelrenia.Objects.Crystallography.Defects;

/// <summary>
/// Builds blocks of crystal with defects from a unit cell: point defects with their radial
/// relaxation, straight dislocations with their isotropic elastic fields and Burgers circuit,
/// and the planar faults (twin, stacking faults, antiphase boundary); and the animated mechanisms.
/// </summary>
public sealed partial class CrystalDefectGenerator
{
    /// <summary>Covalent radii of the usual interstitial elements, Å (Cordero et al., Dalton Trans. 2008, 2832).</summary>
    public static IReadOnlyDictionary<string, double> InterstitialRadii { get; } =
        new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase)
        {
            ["H"] = 0.31, ["B"] = 0.84, ["C"] = 0.76, ["N"] = 0.71, ["O"] = 0.66,
        };

    /// <summary>The spacing D of the lines of a tilt wall, in lattice parameters, nearest θ = b/D with b = a.</summary>
    public static int BoundarySpacingCells(double angleDegrees) =>
        System.Math.Max(1, (int)System.Math.Round(180 / (System.Math.PI * angleDegrees)));

    /// <summary>The tilt angle θ = b/D, in degrees, that the whole spacing of <see cref="BoundarySpacingCells"/> draws.</summary>
    public static double QuantizedBoundaryAngle(double angleDegrees) =>
        180 / System.Math.PI / BoundarySpacingCells(angleDegrees);

    private static bool IsLine(DefectKind kind) => kind is DefectKind.EdgeDislocation or DefectKind.ScrewDislocation;

    private static bool IsPlanar(DefectKind kind) => kind >= DefectKind.TwinBoundary;

    private static DefectCellCounts CellsOf(DefectRequest request) =>
        request.Cells ?? new DefectCellCounts(2 * System.Math.Max(1, request.BlockCells), 2 * System.Math.Max(1, request.BlockCells), 2 * System.Math.Max(1, request.BlockCells));

    private static readonly DefectVector[] CellFrame = [new(1, 0, 0), new(0, 1, 0), new(0, 0, 1)];

    /// <summary>
    /// The frame of a line: its Burgers vector is the shortest translation of the crystal, its
    /// glide plane the densest plane that holds it; x along b and z along the line for an edge,
    /// z along b for a screw. b in the block frame.
    /// </summary>
    private static (DefectVector[] Frame, DefectVector Burgers, DefectVector Cartesian) LineFrame(DefectLattice lattice, bool screw)
    {
        DefectVector b = DefectLattice.Preferred(lattice.ShortTranslations());
        DefectVector n = lattice.DensestPlaneNormal(b);
        DefectVector u = b.Normalized();
        DefectVector[] frame = screw ? [n.Cross(u), n, u] : [u, n, u.Cross(n)];
        return (frame, screw ? new DefectVector(0, 0, b.Length) : new DefectVector(b.Length, 0, 0), b);
    }

    /// <summary>Builds the block a request asks for.</summary>
    public static DefectBlock Generate(DefectCrystalCell cell, DefectRequest request, CancellationToken token = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        var lattice = new DefectLattice(cell);
        IReadOnlyList<DefectRequest> members = request.Defects is { Count: > 0 } listed ? listed : [request];
        DefectRequest main = members[System.Math.Clamp(request.PrimaryDefect, 0, members.Count - 1)];
        if (IsPlanar(main.Kind))
            return Planar(lattice, main);

        DefectRequest? firstLine = members.FirstOrDefault(m => IsLine(m.Kind));
        var (frame, _, _) = firstLine is null ? (CellFrame, DefectVector.Zero, DefectVector.Zero)
            : LineFrame(lattice, firstLine.Kind == DefectKind.ScrewDislocation);
        var scene = new DefectScene(lattice, frame, CellsOf(main), main.Poisson);
        IReadOnlyList<DefectVoidSite> voids = scene.VoidSites();
        var taken = new HashSet<DefectScene.Work>();
        (DefectVector Core, DefectVector B)? onlyLine = null;
        int lines = 0;
        foreach (DefectRequest member in members)
        {
            token.ThrowIfCancellationRequested();
            if (IsLine(member.Kind))
            {
                lines++;
                onlyLine = AddLine(scene, lattice, member);
            }
            else if (!IsPlanar(member.Kind))
                AddPoint(scene, member, voids, taken);
        }
        scene.Core = scene.Members.Count > 0 ? scene.Members[System.Math.Clamp(request.PrimaryDefect, 0, scene.Members.Count - 1)].Center : DefectVector.Zero;
        int half = System.Math.Clamp(main.CircuitHalfSize, 1, 10);
        return scene.Finish(voids, circuitOf: lines == 1 && onlyLine is { } line
            ? (atoms, bonds) => Circuit(atoms, bonds, line.Core, half, scene.ToLocalAll(lattice.ShortTranslations()), scene.Nearest)
            : null);
    }

    /// <summary>Adds one straight line at its (snapped) core; returns the core and b.</summary>
    private static (DefectVector Core, DefectVector B) AddLine(DefectScene scene, DefectLattice lattice, DefectRequest request)
    {
        bool screw = request.Kind == DefectKind.ScrewDislocation;
        // The shortest translation nearest the line (screw) or across it (edge); in the block's own
        // frame that is the b the frame was built from.
        DefectVector cartesian = lattice.ShortTranslations().MaxBy(v => screw ? v.Dot(scene.Frame[2]) : v.Dot(scene.Frame[0]));
        DefectVector b = scene.ToLocal(cartesian);
        var (plane, column) = scene.Spacings();
        // A further line without a place of its own stands two channels beside the one before it, inside the block.
        int before = scene.Members.Count(m => IsLine(m.Kind));
        DefectVector asked = request.CorePosition ?? new DefectVector(System.Math.Min(2 * before * column, scene.Half.X - 2 * column), 0, 0);
        double xc = asked.X, yc = asked.Y;
        if (request.SnapCore || request.CorePosition is null)
        {
            xc = column / 2 + System.Math.Round((xc - column / 2) / column) * column;
            yc = plane / 2 + System.Math.Round((yc - plane / 2) / plane) * plane;
        }
        double factor = request.CoreRadiusFactor is { } f && double.IsFinite(f) && f > 0 ? f : 1;
        scene.AddLine(b, xc, yc, factor * scene.Nearest);
        var core = new DefectVector(xc, yc, 0);
        scene.Burgers ??= b;
        scene.BurgersText ??= lattice.LatticeText(cartesian);
        scene.NoteLine(xc, yc, symbol: screw ? "↻" : "⊥");
        scene.NotePlane(yc, "glide-plane");
        scene.Notes.Add(new DefectAnnotation(DefectAnnotationKind.Arrow,
            [new(xc - b.X / 2, yc - plane, scene.Half.Z - b.Z), new(xc + b.X / 2, yc - plane, scene.Half.Z)], "burgers"));
        var coreAtoms = scene.Present.Where(a => a.Class is DefectAtomClass.DislocationCore or DefectAtomClass.ExtraHalfPlane
            && System.Math.Abs(a.Reference.X - xc) < 2 * scene.Nearest).ToList();
        scene.Members.Add((request.Kind, core, coreAtoms));
        return (core, b);
    }

    /// <summary>Adds one point defect on its site or void.</summary>
    private static void AddPoint(DefectScene scene, DefectRequest request, IReadOnlyList<DefectVoidSite> voids,
        HashSet<DefectScene.Work> taken)
    {
        double nn = scene.Nearest;
        var defectAtoms = new List<DefectScene.Work>();
        DefectVector center;
        double delta, r1 = nn;
        switch (request.Kind)
        {
            case DefectKind.Vacancy:
            {
                DefectScene.Work site = scene.NearestAtom(request.Site ?? DefectVector.Zero, taken);
                site.Removed = true;
                taken.Add(site);
                center = site.Reference;
                delta = request.RelaxVacancy ? -0.03 * nn : 0;
                scene.Notes.Add(new DefectAnnotation(DefectAnnotationKind.Marker, [center], "vacant-site"));
                break;
            }
            case DefectKind.SubstitutionalLarger or DefectKind.SubstitutionalSmaller:
            {
                DefectScene.Work site = scene.NearestAtom(request.Site ?? DefectVector.Zero, taken);
                double ratio = request.RadiusRatio is { } r && double.IsFinite(r) && r > 0
                    ? r : request.Kind == DefectKind.SubstitutionalSmaller ? 0.85 : 1.15;
                site.Element = string.IsNullOrWhiteSpace(request.SubstitutionalElement) ? site.Element : request.SubstitutionalElement.Trim();
                site.Class = DefectAtomClass.SubstitutionalDefect;
                taken.Add(site);
                defectAtoms.Add(site);
                center = site.Reference;
                delta = request.RelaxNeighbours ? (ratio - 1) * nn / 2 : 0;
                break;
            }
            case DefectKind.Interstitial:
            {
                if (voids.Count == 0)
                    throw new InvalidOperationException("The cell has no voids (Va): choose a preset with voids.");
                var kind = voids.Where(v => string.Equals(v.Kind, request.VoidKind, StringComparison.OrdinalIgnoreCase)).ToList();
                DefectVector asked = request.VoidSite ?? DefectVector.Zero;
                DefectVoidSite chosen = (kind.Count > 0 ? kind : voids).MinBy(v => v.Position.DistanceTo(asked))!;
                string element = string.IsNullOrWhiteSpace(request.InterstitialElement) ? "C" : request.InterstitialElement.Trim();
                var atom = new DefectScene.Work(element, chosen.Position) { Class = DefectAtomClass.SubstitutionalDefect };
                scene.Atoms.Add(atom);
                taken.Add(atom);
                defectAtoms.Add(atom);
                center = chosen.Position;
                r1 = scene.Present.Where(a => a != atom).Min(a => a.Reference.DistanceTo(center));
                double voidRadius = scene.Lattice.Voids.FirstOrDefault(v => v.Kind == chosen.Kind).Radius;
                double radius = request.InterstitialRadius ?? (InterstitialRadii.TryGetValue(element, out double known) ? known : InterstitialRadii["C"]);
                delta = request.RelaxNeighbours ? System.Math.Max(0, radius - voidRadius) : 0;
                break;
            }
            case DefectKind.SelfInterstitial:
            {
                DefectScene.Work site = scene.NearestAtom(request.Site ?? DefectVector.Zero, taken);
                site.Removed = true;
                taken.Add(site);
                center = site.Reference;
                // The dumbbell lies along <110> in a body-centred cubic crystal (8 neighbours) and <100> otherwise.
                DefectVector axis = scene.ToLocal(scene.Lattice.NeighbourVectors(0).Count == 8
                    ? new DefectVector(1, 1, 0).Normalized() : new DefectVector(1, 0, 0));
                DefectVector half = 0.4 * nn * axis;
                foreach (DefectVector end in new[] { center - half, center + half })
                {
                    var atom = new DefectScene.Work(site.Element, end) { Class = DefectAtomClass.SubstitutionalDefect };
                    scene.Atoms.Add(atom);
                    taken.Add(atom);
                    defectAtoms.Add(atom);
                }
                scene.Notes.Add(new DefectAnnotation(DefectAnnotationKind.Lines, [center - half, center + half], "dumbbell-axis"));
                delta = request.RelaxNeighbours ? 0.1 * nn : 0;
                break;
            }
            default:
                throw new ArgumentOutOfRangeException(nameof(request), request.Kind, "Not a point defect.");
        }
        List<DefectScene.Work> neighbours = scene.AddPoint(center, delta, r1, taken);
        scene.Members.Add((request.Kind, center, [.. defectAtoms, .. neighbours]));
    }

    /// <summary>
    /// The Burgers circuit (FS/RH) around a line along z: a loop of nearest-neighbour hops in the
    /// deformed crystal, right-handed about +z, that closes on its first atom. Each hop is read as
    /// the perfect-crystal translation nearest the bond; the same translations in the perfect
    /// crystal fail to close by the Burgers vector.
    /// </summary>
    private static BurgersCircuit? Circuit(List<DefectAtom> atoms, List<(int, int)> bonds, DefectVector core, int halfSteps,
        IReadOnlyList<DefectVector> translations, double nn)
    {
        var adjacent = atoms.Select(_ => new List<int>()).ToArray();
        foreach ((int i, int j) in bonds)
        {
            adjacent[i].Add(j);
            adjacent[j].Add(i);
        }
        DefectVector P(int i) => atoms[i].Position;
        double s = (halfSteps + 0.5) * nn;
        int start = Enumerable.Range(0, atoms.Count).MinBy(i => P(i).DistanceTo(core + new DefectVector(-s, -s, 0)));
        double z0 = P(start).Z;
        double Cost(int j, DefectVector target) =>
            System.Math.Sqrt((P(j).X - target.X) * (P(j).X - target.X) + (P(j).Y - target.Y) * (P(j).Y - target.Y)) + System.Math.Abs(P(j).Z - z0);
        DefectVector[] corners = [core + new DefectVector(s, -s, 0), core + new DefectVector(s, s, 0), core + new DefectVector(-s, s, 0)];
        var path = new List<int> { start };
        var visited = new HashSet<int> { start };
        int current = start;
        for (int leg = 0; leg <= corners.Length; leg++)
        {
            bool last = leg == corners.Length;
            for (int guard = 0; guard < 8 * (halfSteps + 2); guard++)
            {
                DefectVector target = last ? P(start) : corners[leg];
                int from = current;
                var next = adjacent[from].Where(j => last ? j == start || !visited.Contains(j) : !visited.Contains(j))
                    .Where(j => Cost(j, target) < Cost(from, target) - 0.1 * nn).DefaultIfEmpty(-1).MinBy(j => j < 0 ? double.MaxValue : Cost(j, target));
                if (next < 0)
                    break;
                current = next;
                path.Add(current);
                visited.Add(current);
                if (current == start)
                    break;
            }
        }
        if (current != start || path.Count < 5)
            return null;

        var steps = new List<BurgersStep> { new(start, atoms[start].Reference) };
        DefectVector perfect = atoms[start].Reference;
        for (int k = 1; k < path.Count; k++)
        {
            DefectVector bond = P(path[k]) - P(path[k - 1]);
            perfect += translations.MinBy(t => t.DistanceTo(bond));
            steps.Add(new BurgersStep(path[k], perfect));
        }
        return new BurgersCircuit(steps, atoms[start].Reference - perfect, new DefectVector(0, 0, 1));
    }
}
