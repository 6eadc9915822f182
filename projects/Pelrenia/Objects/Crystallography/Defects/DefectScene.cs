using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelrenia.Objects.Crystallography.Defects;

/// <summary>
/// A block under construction: the atoms of the perfect crystal in the block's frame, which the
/// defects then remove, add, recolour and displace, and what is said about them.
/// </summary>
internal sealed class DefectScene
{
    internal sealed class Work(string element, DefectVector reference)
    {
        public string Element = element;
        public DefectAtomClass Class = DefectAtomClass.Host;
        public DefectVector Reference = reference;
        public DefectVector Elastic;
        public DefectVector Plastic;
        public bool Removed;
        public DefectVector Position => Reference + Elastic + Plastic;
    }

    public DefectLattice Lattice { get; }
    public DefectVector[] Frame { get; }
    public DefectVector Origin { get; }
    public DefectVector Half { get; }
    public double Poisson { get; }
    public List<Work> Atoms { get; } = [];
    public List<DefectAnnotation> Notes { get; } = [];
    public List<(DefectKind Kind, DefectVector Center, List<Work> Atoms)> Members { get; } = [];
    public List<(Work, Work)> Wrong { get; } = [];
    public List<string> Layers { get; set; } = [];
    public DefectVector? Burgers { get; set; }
    public string? BurgersText { get; set; }
    public DefectVector Core { get; set; }
    public double RelaxationVolume { get; set; }
    public string? FaultText { get; set; }
    public bool? Displaced { get; set; }

    public double Nearest => Lattice.Nearest;

    public DefectScene(DefectLattice lattice, DefectVector[] frame, DefectCellCounts cells, double poisson)
    {
        Lattice = lattice;
        Frame = frame;
        Origin = lattice.Sites[0].Offset;
        Half = lattice.HalfExtent(frame, cells);
        Poisson = double.IsFinite(poisson) && poisson > -1 && poisson < 0.5 ? poisson : 0.3;
        foreach ((int site, DefectVector local) in lattice.Fill(frame, Origin, Half))
            Atoms.Add(new Work(lattice.Sites[site].Element, local));
    }

    public IEnumerable<Work> Present => Atoms.Where(a => !a.Removed);

    /// <summary>A Cartesian direction of the cell in the block's frame.</summary>
    public DefectVector ToLocal(DefectVector cartesian) =>
        new(cartesian.Dot(Frame[0]), cartesian.Dot(Frame[1]), cartesian.Dot(Frame[2]));

    public IReadOnlyList<DefectVector> ToLocalAll(IEnumerable<DefectVector> cartesian) => cartesian.Select(ToLocal).ToList();

    /// <summary>A block position as a Cartesian position of the cell.</summary>
    public DefectVector ToCartesian(DefectVector local) =>
        Origin + local.X * Frame[0] + local.Y * Frame[1] + local.Z * Frame[2];

    /// <summary>The voids of the crystal inside the block.</summary>
    public IReadOnlyList<DefectVoidSite> VoidSites() =>
        Lattice.Voids.Length == 0 ? []
            : Lattice.Fill(Frame, Origin, Half, voids: true).Select(v => new DefectVoidSite(Lattice.Voids[v.Site].Kind, v.Local)).ToList();

    /// <summary>The atom nearest a position, among those still present and not taken.</summary>
    public Work NearestAtom(DefectVector p, ICollection<Work>? taken = null) =>
        Present.Where(a => taken is null || !taken.Contains(a)).MinBy(a => a.Reference.DistanceTo(p))
        ?? throw new InvalidOperationException("The block holds no atom.");

    /// <summary>The spacing of the atom planes normal to y and the channel between atom columns along x in the plane y = 0.</summary>
    public (double Plane, double Column) Spacings()
    {
        double plane = Lattice.PlaneSpacing(Frame[1]);
        var xs = Present.Where(a => System.Math.Abs(a.Reference.Y) < 1e-3).Select(a => a.Reference.X).OrderBy(x => x).ToList();
        double column = xs.Zip(xs.Skip(1), (a, b) => b - a).Where(d => d > 1e-3).DefaultIfEmpty(Nearest).Min();
        return (plane, column);
    }

    /// <summary>
    /// The isotropic displacement field of a straight line along z through (xc, yc) with Burgers
    /// vector b (edge part along x, screw part along z); Hirth and Lothe, Theory of Dislocations,
    /// ch. 3. The cut is the half plane x &lt; xc, y = yc: the slip b it leaves behind is the plastic
    /// part, split evenly between the two sides.
    /// </summary>
    public void AddLine(DefectVector b, double xc, double yc, double coreRadius = 0)
    {
        double nu = Poisson, reach = System.Math.Max(Half.X, Half.Y) + Nearest;
        foreach (Work a in Present)
        {
            double x = a.Reference.X - xc, y = a.Reference.Y - yc, r2 = x * x + y * y;
            if (r2 < 1e-12)
                continue;
            double theta = System.Math.Atan2(y, x);
            var total = new DefectVector(
                b.X / (2 * System.Math.PI) * (theta + x * y / (2 * (1 - nu) * r2)),
                -b.X / (2 * System.Math.PI) * ((1 - 2 * nu) / (4 * (1 - nu)) * System.Math.Log(r2 / (reach * reach)) + (x * x - y * y) / (4 * (1 - nu) * r2)),
                b.Z / (2 * System.Math.PI) * theta);
            DefectVector plastic = x < 0 ? (y > 0 ? 0.5 : -0.5) * b : DefectVector.Zero;
            a.Plastic += plastic;
            a.Elastic += total - plastic;
            if (coreRadius > 0 && a.Class == DefectAtomClass.Host)
            {
                if (System.Math.Sqrt(r2) <= coreRadius)
                    a.Class = DefectAtomClass.DislocationCore;
                else if (System.Math.Abs(b.X) > 1e-9 && y * System.Math.Sign(b.X) > 0 && x > -System.Math.Abs(b.X) - 1e-6 && x <= 1e-6)
                    a.Class = DefectAtomClass.ExtraHalfPlane;
            }
        }
        Displaced = true;
    }

    /// <summary>
    /// The illustrative radial field of a point defect, u = δ (r₁/r)² r̂, that moves the atoms at
    /// r₁ by δ (outward for δ &gt; 0); the atoms within 1.1 r₁ are its neighbours.
    /// </summary>
    public List<Work> AddPoint(DefectVector center, double delta, double r1, ICollection<Work> skip)
    {
        var neighbours = new List<Work>();
        foreach (Work a in Present)
        {
            if (skip.Contains(a))
                continue;
            DefectVector r = a.Reference - center;
            double d = r.Length;
            if (d < 1e-6)
                continue;
            if (d <= 1.1 * r1)
            {
                neighbours.Add(a);
                if (a.Class == DefectAtomClass.Host)
                    a.Class = DefectAtomClass.Neighbor;
            }
            a.Elastic += delta * (r1 / d) * (r1 / d) / d * r;
        }
        RelaxationVolume += 4 * System.Math.PI * r1 * r1 * delta;
        if (delta != 0)
            Displaced = true;
        return neighbours;
    }

    /// <summary>The line, its symbol and its glide plane, drawn across the block.</summary>
    public void NoteLine(double xc, double yc, string role = "dislocation-line", string? symbol = "⊥")
    {
        Notes.Add(new DefectAnnotation(DefectAnnotationKind.Lines, [new(xc, yc, -Half.Z), new(xc, yc, Half.Z)], role));
        if (symbol is not null)
            Notes.Add(new DefectAnnotation(DefectAnnotationKind.Text, [new(xc, yc, Half.Z)], "dislocation-label", symbol));
    }

    /// <summary>A plane normal to y at height <paramref name="y"/>, across the block, between x0 and x1.</summary>
    public void NotePlane(double y, string role, string? text = null, double? x0 = null, double? x1 = null)
    {
        double a = x0 ?? -Half.X, b = x1 ?? Half.X;
        Notes.Add(new DefectAnnotation(DefectAnnotationKind.Polygon,
            [new(a, y, -Half.Z), new(b, y, -Half.Z), new(b, y, Half.Z), new(a, y, Half.Z)], role, text));
    }

    /// <summary>The finished block.</summary>
    public DefectBlock Finish(IReadOnlyList<DefectVoidSite>? voids = null,
        Func<List<DefectAtom>, List<(int, int)>, BurgersCircuit?>? circuitOf = null)
    {
        var present = Present.ToList();
        var index = new Dictionary<Work, int>();
        for (int i = 0; i < present.Count; i++)
            index[present[i]] = i;
        var atoms = present.Select(a => new DefectAtom(a.Element, a.Class, a.Reference, a.Elastic, a.Plastic)).ToList();
        double cutoff = 1.1 * Nearest;
        var bonds = DefectGrid.Pairs(atoms.Select(a => a.Position).ToList(), cutoff);
        var referenceBonds = DefectGrid.Pairs(atoms.Select(a => a.Reference).ToList(), cutoff);
        var block = new DefectBlock
        {
            Atoms = atoms,
            Bonds = bonds,
            Burgers = Burgers,
            Cell = Lattice.Cell,
            Frame = Frame,
        };
        AtomicStrainResult strain = new AtomicStrain().Measure(block);
        for (int i = 0; i < atoms.Count; i++)
            atoms[i] = atoms[i] with { Dilatation = strain.Atoms[i].Strain.Trace };
        return new DefectBlock
        {
            Atoms = atoms,
            Bonds = bonds,
            ReferenceBonds = referenceBonds,
            WrongBonds = Wrong.Where(w => index.ContainsKey(w.Item1) && index.ContainsKey(w.Item2))
                .Select(w => (index[w.Item1], index[w.Item2])).ToList(),
            Burgers = Burgers,
            BurgersText = BurgersText,
            Core = Core,
            Circuit = circuitOf?.Invoke(atoms, bonds),
            Domain = new DefectDomain(Half),
            Cell = Lattice.Cell,
            Frame = Frame,
            Origin = Origin,
            Members = Members.Select(m => new DefectMember(m.Kind, m.Center,
                m.Atoms.Where(index.ContainsKey).Select(a => index[a]).ToList())).ToList(),
            VoidSites = voids ?? VoidSites(),
            NearestNeighborDistance = Nearest,
            DisplacementField = Displaced ?? atoms.Any(a => a.Displacement.Length > 1e-9),
            Layers = Layers,
            FaultVectorText = FaultText,
            RelaxationVolume = RelaxationVolume,
            Annotations = Notes.ToList(),
        };
    }
}
