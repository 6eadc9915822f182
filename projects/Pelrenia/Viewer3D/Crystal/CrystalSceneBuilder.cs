/*
 * Builds a drawable 3D scene from a crystal structure, a set of options and an optional
 * appearance. Build, Estimate and TryBuild each check the cell basis, normalize the cost ceiling,
 * the repeat and the clip sphere, and then work through a private Context. The Context precomputes
 * each atom's wrapped position, color, radius, style and thermal shapes. A scene's cost is its
 * atoms plus eight per polyhedron; the Context counts it ahead of time from per-atom image counts
 * or a density estimate, and a built scene is checked again because it can hold more than the
 * count predicted. In periodic modes a block or sphere over the ceiling falls back to one cell
 * with a warning, while Estimate reports the largest block or radius that fits. Context.Build
 * gathers atom images, drops hidden ones, adds faded neighbours that complete coordinations, then
 * emits bonds, polyhedron meshes, cell edges, annotations and labels, with a lookup from each item
 * id back to its atom, bond or polyhedron.
 */
using System.Collections.Immutable;
using System.Globalization;
using System.Numerics;
using System.Runtime.InteropServices;

namespace Viewer3D.Crystal;

/// <summary>
/// Turns a crystal structure and a set of choices into the 3D scene to draw.
/// </summary>
public sealed class CrystalSceneBuilder
{
    /// <summary>
    /// How close to a face of the box a point may lie and still be taken to be on it.
    /// </summary>
    public const double BoundaryTolerance = 0.0001;

    /// <summary>Alpha of a faded atom or bond end.</summary>
    const byte FadedAlpha = 110;

    /// <summary>
    /// How far a bond may run past its stated length limit and still pass.
    /// </summary>
    const double LengthTolerance = 0.0001;

    /// <summary>
    /// A distance this close beyond the clip radius still counts as inside it.
    /// </summary>
    const double SphereTolerance = 0.0001;

    /// <summary>
    /// Grey that ColorOf returns when no element rule, no option map entry and no ElementTable
    /// entry gives a color.
    /// </summary>
    static readonly Rgba UnknownColor = new(128, 128, 128, 255);
    /// <summary>
    /// Light grey that Fade blends colors halfway toward, for atoms drawn only to complete a
    /// coordination.
    /// </summary>
    static readonly Rgba FadeTarget = new(200, 200, 200, 255);
    /// <summary>
    /// Color of an empty site; OccupancyColor blends from here toward OccupancyHigh by the clamped
    /// occupancy, so occupancy 0.5 gives (130, 60, 130).
    /// </summary>
    static readonly Rgba OccupancyLow = new(40, 80, 220, 255);

    /// <summary>An atom half occupied is drawn in between: an even purple.</summary>
    static readonly Rgba OccupancyHigh = new(220, 40, 40, 255);

    /// <summary>
    /// The one-cell repeat (1, 1, 1): the fallback shell, and the repeat used for every sphere and
    /// finite build.
    /// </summary>
    static readonly LatticeShift One = new(1, 1, 1);

    /// <summary>
    /// Produces the 3D scene with its default appearance.
    /// </summary>
    public CrystalScene Build(CrystalStructure structure, CrystalSceneOptions options) =>
        Build(structure, options, null);

    /// <summary>
    /// Produces the 3D scene with the atoms and bonds that fit in the shell.
    /// </summary>
    /// <param name="structure">The crystal structure to draw.</param>
    /// <param name="options">Which parts of the structure should be drawn.</param>
    /// <param name="appearance">
    /// How individual atoms and bonds look; or <see langword="null"/> for the default
    /// look.
    /// </param>
    public CrystalScene Build(
        CrystalStructure structure, CrystalSceneOptions options, CrystalAppearance? appearance)
    {
        // Appearance alone may be null; it is then replaced by CrystalAppearance.Default when the
        // Context is made.
        ArgumentNullException.ThrowIfNull(structure);
        ArgumentNullException.ThrowIfNull(options);

        // The basis is checked before any Context is made, so an invalid cell never reaches the
        // per-atom work.
        CellBasis basis = structure.Cell.Basis();
        if (!basis.Valid)
        {
            return InvalidCell(structure);
        }

        // Constructing the Context does all per-atom precomputation and throws ArgumentException
        // when AtomOffsets and the atom list differ in length.
        var context = new Context(structure, options, basis, appearance ?? CrystalAppearance.Default);

        // The ceiling is MaxCost, or 3000 when MaxCost is below 1.
        int ceiling = CeilingOf(options);

        if (options.Clip == CrystalClip.Finite)
        {
            // A finite structure is drawn whole or not at all: there is nothing to shrink.
            CrystalSceneEstimate trial = EstimateWith(context, options, ceiling);
            // For a finite structure the estimate comes from CountFinite, which counts the real
            // images and polyhedra rather than per-atom multiples.
            if (trial.Fit)
            {
                // A finite structure is always built with the one-cell repeat, since RepeatOf
                // gives One for it anyway.
                CrystalScene scene = context.Build(One, null);
                // The built scene is measured again because the estimate's exclusions can differ
                // from what Build actually draws.
                if (CostOf(scene) <= ceiling)
                {
                    return scene;
                }

                // The reported cost is replaced by the built scene's cost, so the message states
                // what was actually produced.
                trial = trial with { Cost = CostOf(scene) };
            }

            // No one-cell fallback exists here: the result carries the cell and the message but no
            // items, axes or legend.
            return new CrystalScene(
                Scene.Empty,
                structure.Cell,
                Array.Empty<AxisDirection>(),
                0,
                Array.Empty<ElementLegendEntry>(),
                0,
                $"The finite structure exceeds the scene budget ({trial.Cost} of {ceiling}). " +
                $"Reduce the number of atoms or raise MaxCost.",
                new Dictionary<int, CrystalItemInfo>(),
                0);
        }

        if (options.Clip == CrystalClip.Sphere)
        {
            // Sphere clipping has its own path with a density precheck before any walk over cells.
            return BuildSphere(options, context, ceiling);
        }

        // Each repeat count is clamped to at least 1, so options (0, 3, -2) become (1, 3, 1).
        LatticeShift requested = RepeatOf(options);
        // A single cell is built without counting, so the ceiling never refuses it.
        if (requested == One)
        {
            return context.Build(requested, null);
        }

        (long atoms, long polyhedra) = context.CountBlock(requested);
        // Example: 2000 atoms and 150 polyhedra cost 2000 + 8 × 150 = 3200, which is over the
        // default ceiling of 3000.
        int cost = CostOf(atoms, polyhedra);
        if (cost > ceiling)
        {
            // The warning names the requested repeat and the predicted counts, while the scene
            // itself shows just one cell.
            return context.Build(One, BlockWarning(requested, atoms, polyhedra, ceiling));
        }

        // The prediction fit, so the full block is built.
        CrystalScene scene2 = context.Build(requested, null);
        // When the built scene exceeds the ceiling, its actual counts go into the warning rather
        // than the predicted ones.
        if (CostOf(scene2) > ceiling)
        {
            // The built scene can hold more than the count predicted; fall back to one cell.
            scene2 = context.Build(One, BlockWarning(requested, scene2.AtomCount, scene2.PolyhedronCount, ceiling));
        }

        return scene2;
    }

    /// <summary>
    /// How large a scene <see cref="Build(CrystalStructure, CrystalSceneOptions, CrystalAppearance?)"/>
    /// would produce, without producing it.
    /// </summary>
    public CrystalSceneEstimate Estimate(
        CrystalStructure structure, CrystalSceneOptions options, CrystalAppearance? appearance = null)
    {
        // Estimate follows the same preamble as Build but never constructs scene items.
        ArgumentNullException.ThrowIfNull(structure);
        ArgumentNullException.ThrowIfNull(options);

        // The basis is computed before the validity test so an invalid cell can still report the
        // normalized repeat or radius.
        CellBasis basis = structure.Cell.Basis();
        int ceiling = CeilingOf(options);
        bool sphere = options.Clip == CrystalClip.Sphere;
        if (!basis.Valid)
        {
            // An invalid cell reports zero atoms, polyhedra and cost; the fit is One for a sphere
            // or the normalized repeat, and the radius is NaN outside sphere mode.
            return new CrystalSceneEstimate(
                0, 0, 0, ceiling, sphere ? One : RepeatOf(options),
                sphere ? SphereOf(options).Radius : double.NaN);
        }

        // The Context is still fully built, so the per-atom work and the AtomOffsets check happen
        // here too.
        var context = new Context(structure, options, basis, appearance ?? CrystalAppearance.Default);
        return EstimateWith(context, options, ceiling);
    }

    /// <summary>
    /// Builds the scene only when it fits the ceiling; otherwise reports the estimate
    /// and leaves <paramref name="scene"/> empty.
    /// </summary>
    public bool TryBuild(
        CrystalStructure structure, CrystalSceneOptions options, CrystalAppearance? appearance,
        out CrystalScene? scene, out CrystalSceneEstimate estimate)
    {
        // TryBuild returns true only when it leaves a scene in the out parameter; false always
        // leaves the scene null.
        ArgumentNullException.ThrowIfNull(structure);
        ArgumentNullException.ThrowIfNull(options);

        // Cleared first so every false return reports no scene.
        scene = null;
        CellBasis basis = structure.Cell.Basis();
        int ceiling = CeilingOf(options);
        bool sphere = options.Clip == CrystalClip.Sphere;
        if (!basis.Valid)
        {
            estimate = new CrystalSceneEstimate(
                0, 0, 0, ceiling, sphere ? One : RepeatOf(options),
                sphere ? SphereOf(options).Radius : double.NaN);
            // An invalid cell still counts as success: the caller receives the empty scene with
            // the invalid-cell warning.
            scene = InvalidCell(structure);
            return true;
        }

        var context = new Context(structure, options, basis, appearance ?? CrystalAppearance.Default);
        // The estimate decides up front; when it does not fit, nothing is built and the caller
        // gets the estimate with its suggested smaller fit.
        estimate = EstimateWith(context, options, ceiling);
        if (!estimate.Fit)
        {
            return false;
        }

        // A sphere is built from the one-cell repeat plus the clip; a block uses the normalized
        // repeat, which is One for a finite structure.
        CrystalScene built = sphere
            ? context.Build(One, null, SphereOf(options))
            : context.Build(RepeatOf(options), null);
        // The built scene is measured because it can hold more than the estimate predicted.
        int cost = CostOf(built);
        if (cost > ceiling)
        {
            // The radius is read for either mode, but FitsRadius below uses it only in sphere
            // mode.
            double radius = SphereOf(options).Radius;
            // The estimate is rewritten with the built counts. A block's fit is the repeat shrunk
            // by one step, without recounting. A sphere's fit radius drops half an ångström below
            // the radius rounded up to a half step: radius 6.2 gives ceil(12.4) / 2 − 0.5 = 6.0,
            // radius 6.0 gives 5.5, and it never goes below 0.
            estimate = estimate with
            {
                Atoms = built.AtomCount,
                Polyhedra = built.PolyhedronCount,
                Cost = cost,
                Fits = sphere ? One : Shrink(RepeatOf(options)),
                FitsRadius = sphere ? Math.Max(0, Math.Ceiling(2 * radius) / 2 - 0.5) : double.NaN,
            };
            // The scene stays null from the start of the method.
            return false;
        }

        scene = built;
        return true;
    }

    /// <summary>
    /// Normalizes the ceiling: one below one falls back to the default of 3000.
    /// </summary>
    static int CeilingOf(CrystalSceneOptions options) =>
        options.MaxCost < 1 ? 3000 : options.MaxCost;

    /// <summary>Normalizes the repeat: it is at least one copy in each direction.</summary>
    static LatticeShift RepeatOf(CrystalSceneOptions options) =>
        options.Clip == CrystalClip.Finite
            ? One
            : new LatticeShift(
                Math.Max(1, options.RepeatA),
                Math.Max(1, options.RepeatB),
                Math.Max(1, options.RepeatC));

    /// <summary>
    /// Normalizes the sphere: a missing center component is half a cell, a missing radius 6 Å.
    /// </summary>
    static SphereClip SphereOf(CrystalSceneOptions options)
    {
        // Any NaN or infinite center component becomes 0.5, the middle of the cell along that
        // axis.
        static double Finite(double v) => double.IsFinite(v) ? v : 0.5;
        FractionalPoint center = options.SphereCenter;
        // A radius that is NaN, infinite, zero or negative becomes 6.0.
        double radius = double.IsFinite(options.SphereRadius) && options.SphereRadius > 0
            ? options.SphereRadius
            : 6.0;

        // The center and radius are packed together so later counting and building receive one
        // consistent clip.
        return new SphereClip(new FractionalPoint(Finite(center.X), Finite(center.Y), Finite(center.Z)), radius);
    }

    /// <summary>
    /// Cost is atoms plus eight per polyhedron, summed in long and capped at int.MaxValue so very
    /// large counts cannot wrap negative; 1000 atoms and 50 polyhedra cost 1400.
    /// </summary>
    static int CostOf(long atoms, long polyhedra) =>
        (int)Math.Min(int.MaxValue, atoms + 8L * polyhedra);

    /// <summary>
    /// Cost of a built scene from its own atom and polyhedron counts, comparable with the predicted
    /// cost.
    /// </summary>
    static int CostOf(CrystalScene scene) => CostOf(scene.AtomCount, scene.PolyhedronCount);

    /// <summary>
    /// Steps the largest side back by one cell: along the cell direction with the
    /// most copies of it, so the result stays the shell as close to a cube as it was.
    /// </summary>
    static LatticeShift Shrink(LatticeShift n)
    {
        // The largest of the three repeat counts decides which side is stepped back.
        int big = Math.Max(n.A, Math.Max(n.B, n.C));
        // When every side is already 1 (or less) there is nothing to remove, so the repeat comes
        // back unchanged.
        if (big <= 1)
        {
            return n;
        }

        // Ties go to A, then B, then C: (3, 3, 2) becomes (2, 3, 2), and the next step gives (2,
        // 2, 2).
        return n.A == big ? n with { A = n.A - 1 }
            : n.B == big ? n with { B = n.B - 1 }
            : n with { C = n.C - 1 };
    }

    /// <summary>
    /// The estimate for a made context at a ceiling: the amount in the requested
    /// shell, and the largest sub-shell or sphere that fits it.
    /// </summary>
    static CrystalSceneEstimate EstimateWith(Context context, CrystalSceneOptions options, int ceiling)
    {
        // In sphere mode the fit is a radius, not a repeat; the repeat is reported as One.
        if (options.Clip == CrystalClip.Sphere)
        {
            SphereClip sphere = SphereOf(options);
            (long inRadius, long polyhedra) = context.CountSphere(sphere.Center, sphere.Radius, ceiling);
            int cost = CostOf(inRadius, polyhedra);

            // The largest radius about the same center, in half-ångström steps, whose content fits.
            double fits = sphere.Radius;
            if (cost > ceiling)
            {
                // If no half-ångström step down to 0.5 fits, the fit radius stays 0.
                fits = 0;
                // The first candidate is the radius rounded up to a half ångström, minus one half
                // step: 7.3 starts at 7.0 and 7.0 starts at 6.5. Each step recounts a smaller
                // sphere, which may again be a density estimate.
                for (double r = Math.Ceiling(2 * sphere.Radius) / 2 - 0.5; r >= 0.5; r -= 0.5)
                {
                    (long inner, long q) = context.CountSphere(sphere.Center, r, ceiling);
                    // Radii are tried from largest to smallest, so the first one that fits is the
                    // largest that fits.
                    if (CostOf(inner, q) <= ceiling)
                    {
                        fits = r;
                        break;
                    }
                }
            }

            // Counts are capped to int for the estimate; the cost is already capped by CostOf.
            return new CrystalSceneEstimate(
                (int)Math.Min(int.MaxValue, inRadius),
                (int)Math.Min(int.MaxValue, polyhedra),
                cost, ceiling, One, fits);
        }

        // Block mode: the repeat is normalized exactly as Build normalizes it.
        LatticeShift repeat = RepeatOf(options);
        (long atoms, long polys) = context.CountBlock(repeat);

        // The fit starts as the request and is left unchanged when the request already fits.
        LatticeShift fitsN = repeat;

        // The largest shell that still fits: the largest side is stepped back one cell
        // at a time until the block fits or is down to one cell.
        (long a, long p) bc = (atoms, polys);
        // Each pass shrinks the largest side and recounts, stopping at One even if a single cell
        // is still over the ceiling: (4, 4, 4) goes to (3, 4, 4), then (3, 3, 4), then (3, 3, 3).
        while (CostOf(bc.a, bc.p) > ceiling && fitsN != One)
        {
            fitsN = Shrink(fitsN);
            bc = context.CountBlock(fitsN);
        }

        // The counts and cost reported are those of the requested block; only the fit reflects the
        // shrinking.
        return new CrystalSceneEstimate(
            (int)Math.Min(int.MaxValue, atoms),
            (int)Math.Min(int.MaxValue, polys),
            CostOf(atoms, polys), ceiling, fitsN, double.NaN);
    }

    /// <summary>
    /// The polyhedron weight of eight is repeated in the message only when polyhedra contributed to
    /// the count.
    /// </summary>
    static string BlockWarning(LatticeShift n, long atoms, long polyhedra, int ceiling)
    {
        return polyhedra == 0
            ? $"{n.A} x {n.B} x {n.C} cells would draw {atoms} atoms, more than {ceiling}; showing one cell."
            : $"{n.A} x {n.B} x {n.C} cells would draw {atoms} atoms and {polyhedra} polyhedra, more than the {ceiling} " +
              $"atoms allowed (a polyhedron counts as {8}); showing one cell.";
    }

    /// <summary>
    /// Same wording as the block warning, with the radius shown to at most two decimals.
    /// </summary>
    static string SphereWarning(double radius, long atoms, long polyhedra, int ceiling)
    {
        return polyhedra == 0
            ? $"A sphere of radius {radius:0.##} Å would draw {atoms} atoms, more than {ceiling}; showing one cell."
            : $"A sphere of radius {radius:0.##} Å would draw {atoms} atoms and {polyhedra} polyhedra, more than the {ceiling} " +
              $"atoms allowed (a polyhedron counts as {8}); showing one cell.";
    }

    static CrystalScene BuildSphere(CrystalSceneOptions options, Context context, int ceiling)
    {
        // The normalized sphere is used for the precheck, the count and the build, so all three
        // agree on center and radius.
        SphereClip sphere = SphereOf(options);

        // The number in the sphere is estimated from density and volume first: a sphere
        // whose expected content is far over the ceiling is refused without walking it.
        double expected = context.ExpectedInSphere(sphere.Radius);
        // With the default ceiling of 3000, a sphere expected to hold more than 12000 atoms is
        // refused without a walk, and the warning gives the rounded estimate.
        if (expected > 4 * ceiling)
        {
            return context.Build(One,
                $"A sphere of radius {sphere.Radius:0.##} Å would draw about {expected:0} atoms, more than {ceiling}; " +
                $"showing one cell.");
        }

        (long atoms, long polyhedra) = context.CountSphere(sphere.Center, sphere.Radius, ceiling);
        if (CostOf(atoms, polyhedra) > ceiling)
        {
            // An over-budget count falls back to one cell, with the warning built from the counted
            // atoms and polyhedra.
            return context.Build(One, SphereWarning(sphere.Radius, atoms, polyhedra, ceiling));
        }

        // The one-cell repeat is passed only as a placeholder: images come from the sphere, and
        // cell edges are skipped for spheres.
        var scene = context.Build(One, null, sphere);

        // The built scene can hold more than the count predicted; fall back to one cell.
        if (CostOf(scene) > ceiling)
        {
            scene = context.Build(One,
                SphereWarning(sphere.Radius, scene.AtomCount, scene.PolyhedronCount, ceiling));
        }

        return scene;
    }

    /// <summary>
    /// Empty scene carrying the warning, for a cell that is not valid.
    /// </summary>
    static CrystalScene InvalidCell(CrystalStructure structure) =>
        new(
            Scene.Empty, structure.Cell, Array.Empty<AxisDirection>(), 0,
            Array.Empty<ElementLegendEntry>(), 0, "The cell is not valid.",
            new Dictionary<int, CrystalItemInfo>(), 0);

    /// <summary>
    /// The cell indices a sphere's centre and radius can reach along one axis: the
    /// radius times the reciprocal length along that axis, widened down by a cell.
    /// </summary>
    internal static (int First, int Last) SphereSpan(double center, double radius, double reciprocalLength)
    {
        // n is how many cells the radius covers along this axis. The lower end is reduced by one
        // because an image in cell a lies anywhere in [a, a + 1). Example: center 0.5, radius 6,
        // reciprocal length 0.2 give n = 1.2, so cells −1 to 1 are searched.
        double n = radius * reciprocalLength;
        return ((int)Math.Ceiling(center - n) - 1, (int)Math.Floor(center + n));
    }

    /// <summary>
    /// The element a constituent leads with: its largest share, or the element itself
    /// when there is no share list.
    /// </summary>
    internal static string MainElement(CrystalAtom atom)
    {
        // A missing or empty share list means the atom's own Element is used.
        IReadOnlyList<ElementShare>? shares = atom.Shares;
        if (shares is null || shares.Count <= 0)
        {
            return atom.Element;
        }

        // The search starts from the first share and replaces only on a strictly larger fraction,
        // so among equal shares the first listed wins: Fe 0.5 and Ni 0.5 give Fe.
        ElementShare largest = shares[0];
        foreach (ElementShare share in shares)
        {
            if (share.Fraction > largest.Fraction)
            {
                largest = share;
            }
        }

        return largest.Element;
    }

    /// <summary>Wraps a position into the unit cell, keeping how far it moved.</summary>
    internal static Reduced Reduce(double x, double y, double z)
    {
        (double rx, int fx) = Wrap(x);
        (double ry, int fy) = Wrap(y);
        (double rz, int fz) = Wrap(z);
        // Each axis is wrapped on its own: x = 1.25 gives 0.25 with shift 1, and x = −0.25 gives
        // 0.75 with shift −1.
        return new Reduced(rx, ry, rz, new LatticeShift(fx, fy, fz));
    }

    /// <summary>Splits a coordinate into its part in [0, 1) and the whole cells below it.</summary>
    static (double Fraction, int Floor) Wrap(double v)
    {
        // A NaN or infinite coordinate maps to 0 with no shift rather than producing an undefined
        // floor.
        if (!double.IsFinite(v))
        {
            return (0, 0);
        }

        double floor = Math.Floor(v);
        double fraction = v - floor;
        // A fraction within 1e-6 of 1 becomes 0 in the next cell, so 0.9999999 becomes 0 with
        // floor 1 rather than sitting just below the far face.
        if (fraction > 0.999999)
        {
            fraction = 0;
            floor++;
        }

        // The floor is cast to int, so it is the whole-cell count that Reduced.Floor keeps.
        return (fraction, (int)floor);
    }

    /// <summary>
    /// A clip sphere: its center in fractional coordinates and its radius in ångströms.
    /// </summary>
    internal readonly record struct SphereClip(FractionalPoint Center, double Radius);

    /// <summary>
    /// The wrapped fractional position, whose components are in [0, 1), and the shift
    /// that takes it back to where the site was.
    /// </summary>
    internal readonly record struct Reduced(double X, double Y, double Z, LatticeShift Floor);

    /// <summary>
    /// Everything the scene needs that is the same for every image of an atom.
    /// </summary>
    sealed class Context
    {
        readonly CrystalStructure structure;
        readonly CrystalSceneOptions options;
        readonly CellBasis basis;
        /// <summary>
        /// Per-atom wrapped position and floor shift. For a finite structure this is the raw
        /// position with a zero shift, so nothing is wrapped.
        /// </summary>
        readonly Reduced[] reduced;
        /// <summary>
        /// Per-atom base radius from CrystalPacking; a drawn ball multiplies it by scale and by the
        /// style's radius scale.
        /// </summary>
        readonly double[] radius;
        /// <summary>
        /// Per-atom default color picked by the coloring scheme, or the void color; styles can
        /// override it per image.
        /// </summary>
        readonly Rgba[] color;
        /// <summary>
        /// Pie sectors for mixed or partly occupied sites, filled only for non-void atoms that
        /// reach the element-coloring fall-through.
        /// </summary>
        readonly IReadOnlyList<SphereSector>?[] sectors;
        /// <summary>
        /// Displacement shapes per atom, filled only in thermal styles and left null for voids.
        /// </summary>
        readonly DisplacementShape[]?[] shapes;
        readonly bool thermal;
        readonly bool polyhedra;
        /// <summary>
        /// Thermal styles use the probability scale times magnification, space filling uses the
        /// touching scale, and other styles use BallScale.
        /// </summary>
        readonly double scale;
        readonly CrystalAppearance app;
        /// <summary>
        /// Each atom's style resolved without an image, used whenever the appearance has no
        /// per-image rules.
        /// </summary>
        readonly AtomStyle[] atomStyle;
        /// <summary>
        /// Color of the element rule for each non-void atom, if one exists; OverrideColor compares
        /// style colors against it.
        /// </summary>
        readonly Rgba?[] elementRuleColor;
        /// <summary>
        /// Style resolved once per polyhedron index, used for visibility, face, edge and opacity
        /// choices.
        /// </summary>
        readonly PolyhedronStyle[] polyhedronStyle;
        /// <summary>
        /// Set when any bond length limit or hand-listed bond exists. It turns on bond and vertex
        /// filtering, and then CountPolyhedra predicts zero polyhedra.
        /// </summary>
        readonly bool limits;
        /// <summary>
        /// Computed on the first BondPasses call and reused for the rest of this Context's life.
        /// </summary>
        double[]? bondLength;

        /// <param name="structure">The crystal structure to draw.</param>
        /// <param name="options">The user's choices for the drawing.</param>
        /// <param name="basis">The lattice vectors and the reciprocal lengths.</param>
        /// <param name="app">How individual atoms and bonds look.</param>
        public Context(CrystalStructure structure, CrystalSceneOptions options, CellBasis basis, CrystalAppearance app)
        {
            this.structure = structure;
            this.options = options;
            this.basis = basis;
            this.app = app;

            IReadOnlyList<CrystalAtom> atoms = structure.Atoms;
            IReadOnlyList<Vector3>? offsets = options.AtomOffsets;
            // Position indexes offsets by atom, so a length mismatch is rejected before any array
            // is filled.
            if (offsets is not null && offsets.Count != atoms.Count)
            {
                throw new ArgumentException(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "AtomOffsets has {0} entries; the structure has {1} atoms.",
                        offsets.Count, atoms.Count),
                    nameof(options));
            }

            reduced = new Reduced[atoms.Count];
            radius = new double[atoms.Count];
            color = new Rgba[atoms.Count];
            sectors = new IReadOnlyList<SphereSector>?[atoms.Count];
            atomStyle = new AtomStyle[atoms.Count];
            elementRuleColor = new Rgba?[atoms.Count];

            Dictionary<int, int> siteOrder = SiteOrder(atoms);
            for (int i = 0; i < atoms.Count; i++)
            {
                CrystalAtom atom = atoms[i];
                // A finite structure keeps its positions exactly as given; a periodic one is
                // wrapped into [0, 1) on each axis.
                reduced[i] = options.Clip == CrystalClip.Finite
                    ? new Reduced(atom.X, atom.Y, atom.Z, LatticeShift.Zero)
                    : Reduce(atom.X, atom.Y, atom.Z);
                string element = MainElement(atom);
                radius[i] = CrystalPacking.RadiusOf(atom);
                // The style is resolved with a null image, meaning a style for the atom as a
                // whole.
                atomStyle[i] = app.ResolveAtom(structure, i, null);

                // A void gets the void color and skips the rest, so it has no element rule color
                // and no sectors.
                if (atom.IsVoid)
                {
                    color[i] = options.VoidColor;
                    continue;
                }

                // The element rule color is recorded under every scheme, but OverrideColor
                // consults it only under element coloring.
                elementRuleColor[i] = app.ByElement.TryGetValue(ElementTable.Normalize(element), out var rule)
                    ? rule.Color
                    : null;

                // Site, Occupancy and Group (with a valid group index) set the color and skip
                // sectors; an out-of-range group, Element, or any other scheme falls through to
                // element color with sectors.
                switch (app.ColorScheme)
                {
                    case AtomColorScheme.Site:
                        // SiteOrder numbered every non-void atom, so this lookup finds an entry
                        // for every atom that reaches it.
                        color[i] = SitePalette.Color(siteOrder[i]);
                        continue;
                    case AtomColorScheme.Occupancy:
                        color[i] = OccupancyColor(atom.Occupancy);
                        continue;
                    case AtomColorScheme.Group when atom.Group >= 0 && atom.Group < structure.Groups.Count:
                        color[i] = structure.Groups[atom.Group].Color;
                        continue;
                }

                // ColorOf picks the element rule color, then the options' map, then ElementTable,
                // then grey.
                color[i] = ColorOf(element);
                sectors[i] = SectorsOf(atom);
            }

            polyhedronStyle = new PolyhedronStyle[structure.Polyhedra.Count];
            for (int i = 0; i < polyhedronStyle.Length; i++)
            {
                // Each polyhedron's style is resolved once here rather than for every drawn
                // instance.
                polyhedronStyle[i] = app.ResolvePolyhedron(structure, i);
            }

            limits = HasLengthLimits(structure, options, app);
            // PolyhedraWithEllipsoids sets both thermal and polyhedra, so the two flags are
            // independent tests.
            thermal = options.Style is CrystalStyle.ThermalEllipsoids or CrystalStyle.PolyhedraWithEllipsoids;
            polyhedra = options.Style is CrystalStyle.Polyhedra or CrystalStyle.PolyhedraWithEllipsoids;

            // The shapes array is allocated in every style so it can be indexed, but only thermal
            // styles fill it.
            shapes = new DisplacementShape[]?[atoms.Count];
            if (thermal)
            {
                // A probability level outside ProbabilityScale.Levels falls back to 50.
                int level = ProbabilityScale.Levels.Contains(options.ProbabilityLevel) ? options.ProbabilityLevel : 50;
                // A NaN, infinite, zero or negative magnification becomes 1.
                double magnification = double.IsFinite(options.DisplacementMagnification) && options.DisplacementMagnification > 0
                    ? options.DisplacementMagnification
                    : 1;
                scale = ProbabilityScale.For(level) * magnification;
                for (int i = 0; i < atoms.Count; i++)
                {
                    // ShapesOf reads color[i] and scale, so it has to run after the color loop and
                    // after scale is set.
                    shapes[i] = atoms[i].IsVoid ? null : ShapesOf(atoms[i], i);
                }

                // Thermal styles end here; scale has already been set from the probability level.
                return;
            }

            // The touching scale is given the wrapped positions and radii, and is told whether the
            // structure repeats periodically.
            scale = options.Style == CrystalStyle.SpaceFilling
                ? CrystalPacking.TouchingScale(structure, basis, reduced, radius, options.Clip != CrystalClip.Finite)
                : options.BallScale;
        }

        /// <summary>The displacement shapes an atom is drawn with: one per listed displacement, or a marker.</summary>
        DisplacementShape[] ShapesOf(CrystalAtom atom, int index)
        {
            IReadOnlyList<AtomDisplacement>? displacements = atom.Displacements;
            if (displacements is null || displacements.Count <= 0)
            {
                // With no displacement data, one shape is made from null data at the marker size,
                // in the atom's color.
                return new[] { DisplacementShape.From(null, scale, options.MarkerSize, color[index], null) };
            }

            var result = new DisplacementShape[displacements.Count];
            for (int i = 0; i < displacements.Count; i++)
            {
                AtomDisplacement displacement = displacements[i];
                // With several displacements under element coloring, each shape takes its own
                // element's color; otherwise every shape takes the atom's color.
                Rgba shapeColor =
                    displacements.Count > 1 && displacement.Element is string element
                    && app.ColorScheme == AtomColorScheme.Element
                        ? ColorOf(element)
                        : color[index];
                // Each shape is sized by the shared scale, so every atom's shapes use the same
                // probability and magnification.
                result[i] = DisplacementShape.From(
                    displacement.Cartesian6, scale, options.MarkerSize, shapeColor, displacement.Element);
            }

            return result;
        }

        /// <summary>
        /// The style of an atom image: per image when the appearance has image rules,
        /// else the atom's own.
        /// </summary>
        AtomStyle Style(int atom, LatticeShift t) =>
            app.ByImage.Count != 0
                ? app.ResolveAtom(structure, atom, t - reduced[atom].Floor)
                : atomStyle[atom];

        /// <summary>
        /// The color the rules give an atom image, or <see langword="null"/> for the
        /// default coloring. A rule naming the element rule's own color is no override
        /// when the coloring is by element.
        /// </summary>
        Rgba? OverrideColor(int atom, AtomStyle style)
        {
            // A style without a color never overrides the default.
            if (style.Color is not Rgba rule)
            {
                return null;
            }

            // Under element coloring, a style color equal to the element rule's color is ignored,
            // so the atom keeps its sectors. A red Fe rule and a red style for an Fe atom give
            // null.
            if (app.ColorScheme == AtomColorScheme.Element && elementRuleColor[atom] == rule)
            {
                return null;
            }

            return rule;
        }

        /// <summary>Scales a color's alpha by a finite opacity; without one the color stays.</summary>
        static Rgba WithOpacity(Rgba c, double? opacity) =>
            opacity is double o && double.IsFinite(o)
                ? c with { A = (byte)Math.Round(c.A * Math.Clamp(o, 0, 1)) }
                : c;

        Rgba AtomColor(int atom, AtomStyle style) =>
            WithOpacity(OverrideColor(atom, style) ?? color[atom], style.Opacity);

        /// <summary>
        /// The rule's radius scale when it is finite and positive; not applied to
        /// thermal shapes.
        /// </summary>
        double RadiusScale(AtomStyle style) =>
            !thermal && style.RadiusScale is double s && double.IsFinite(s) && s > 0 ? s : 1;

        /// <summary>How far the atom extends along a direction: its radius, or its largest shape's reach.</summary>
        float Reach(int atom, LatticeShift t, Vector3 direction)
        {
            // A void's reach is its void radius whatever the style or drawing style.
            if (structure.Atoms[atom].IsVoid)
            {
                return (float)VoidRadius(atom);
            }

            // Ball reach matches the drawn sphere radius: scale 0.5, radius 1.4 and style scale 2
            // give 1.4.
            if (!thermal)
            {
                return (float)(scale * radius[atom] * RadiusScale(Style(atom, t)));
            }

            // In thermal styles, bonds are trimmed to the farthest shape surface along the bond
            // direction, taking the maximum over the atom's shapes.
            float reach = 0;
            foreach (DisplacementShape shape in shapes[atom]!)
            {
                reach = MathF.Max(reach, shape.Reach(direction));
            }

            return reach;
        }

        /// <summary>The stated radius when void spheres are shown, else the marker radius.</summary>
        double VoidRadius(int atom)
        {
            // The stated radius is used only when void spheres are shown and the radius is finite
            // and positive.
            if (options.ShowVoidSpheres
                && structure.Atoms[atom].Radius is double stated && double.IsFinite(stated) && stated > 0)
            {
                return stated;
            }

            // Otherwise the marker radius is used, or 0.1 when that is not finite and positive.
            double marker = options.VoidMarkerRadius;
            return double.IsFinite(marker) && marker > 0 ? marker : 0.1;
        }

        /// <summary>A void's look: the rule's or its own color at the void opacity.</summary>
        Rgba VoidLook(int atom, AtomStyle style, bool faded)
        {
            // Void opacity falls back to 0.5. It is applied to the style or void color first, and
            // then Look fades it and applies the style's own opacity on top.
            double opacity = double.IsFinite(options.VoidOpacity) ? Math.Clamp(options.VoidOpacity, 0, 1) : 0.5;
            return Look(WithOpacity(style.Color ?? color[atom], opacity), faded, style.Opacity);
        }

        /// <summary>
        /// Draws the images of a block of <paramref name="n"/> cells, or of the sphere
        /// when one is given.
        /// </summary>
        public CrystalScene Build(LatticeShift n, string? warning, SphereClip? sphere = null)
        {
            // Items are added in a fixed order: atoms, bonds, polyhedra, cell edges, annotations,
            // labels.
            var items = new List<SceneItem>();
            // Maps each item id back to what it draws; bonds, atoms and polyhedra record their
            // image relative to the atom's original site.
            var lookup = new Dictionary<int, CrystalItemInfo>();
            // Position of every atom image added so far. Bonds read both ends from here, and it
            // doubles as the set of drawn images.
            var drawn = new Dictionary<(int, LatticeShift), Vector3>();
            // Own images lie inside the block or sphere; boundary images lie on the block's far
            // faces.
            var own = new List<(int Atom, LatticeShift Shift)>();
            var boundary = new List<(int Atom, LatticeShift Shift)>();
            // Ids start at 1 and grow in the order items are added.
            int nextId = 1;

            if (sphere is SphereClip clip)
            {
                SphereImages(clip, own);
            }
            else
            {
                BlockImages(n, own, boundary);
            }

            // Polyhedra are found before any hiding so that centers and vertices are known when
            // deciding what to hide.
            List<PolyhedronInstance> instances = polyhedra ? Instances(own, boundary) : new List<PolyhedronInstance>();
            var hiddenVertices = new HashSet<(int, LatticeShift)>();
            // Center-to-vertex pairs, in Order form, whose bonds are suppressed when bonds inside
            // polyhedra are not shown.
            var coveredBonds = new HashSet<((int, LatticeShift), (int, LatticeShift))>();
            // Every polyhedron center image, including centers that end up hidden.
            var centers = new HashSet<(int, LatticeShift)>(instances.Select(p => (p.Center, p.Image)));
            // Atoms that appear in the scene, seeded with every center atom; the legends use it
            // only when something was hidden.
            var shown = new HashSet<int>(centers.Select(c => c.Item1));

            // Each hidden own or boundary image is counted, and the total becomes HiddenAtomCount.
            int hidden = 0;
            foreach (var (atom, t) in own.Concat(boundary))
            {
                if (Hidden(atom, t))
                {
                    hidden++;
                }
                else
                {
                    shown.Add(atom);
                }
            }

            // The lists are filtered only when something is hidden, sparing two passes in the
            // common case.
            if (hidden > 0)
            {
                own.RemoveAll(x => Hidden(x.Atom, x.Shift));
                boundary.RemoveAll(x => Hidden(x.Atom, x.Shift));
            }

            if (instances.Count > 0)
            {
                foreach (PolyhedronInstance instance in instances)
                {
                    foreach (var vertex in instance.Vertices)
                    {
                        // A vertex that is itself a polyhedron center image stays visible even
                        // when vertices are hidden.
                        if (!options.ShowPolyhedronVertices && !centers.Contains(vertex))
                        {
                            hiddenVertices.Add(vertex);
                        }

                        if (!options.ShowBondsInsidePolyhedra)
                        {
                            // Every vertex bond of an instance is recorded; the set is consulted
                            // only when bonds are drawn.
                            coveredBonds.Add(Order((instance.Center, instance.Image), vertex));
                        }
                    }
                }

                // Hidden vertices are removed from both lists before drawing, so they are never
                // drawn and their bonds are skipped.
                own.RemoveAll(hiddenVertices.Contains);
                boundary.RemoveAll(hiddenVertices.Contains);
            }

            // Own and boundary images are both drawn unfaded.
            foreach (var (atom, t) in own)
            {
                AddAtom(atom, t, false);
            }

            foreach (var (atom, t) in boundary)
            {
                AddAtom(atom, t, false);
            }

            // Neighbours outside the drawn block that complete a coordination are drawn faded.
            var completing = new HashSet<(int, LatticeShift)>();
            // Completion happens only for periodic blocks or spheres, with completion requested
            // and vertices shown.
            if (options.Clip != CrystalClip.Finite && options.CompleteCoordination && options.ShowPolyhedronVertices)
            {
                foreach (PolyhedronInstance instance in instances)
                {
                    foreach (var (atom, t) in instance.Vertices)
                    {
                        // Add on the set returns false for a repeat, so a vertex shared by several
                        // polyhedra is drawn once, and already drawn or hidden images are skipped.
                        if (!drawn.ContainsKey((atom, t)) && !Hidden(atom, t) && completing.Add((atom, t)))
                        {
                            AddAtom(atom, t, true);
                        }
                    }
                }
            }

            // Only own images may pull in a missing bond partner; boundary and completing images
            // may not.
            var ownSet = new HashSet<(int, LatticeShift)>(own);
            // Each unordered pair of images is kept at most once, whichever end it is seen from
            // first.
            var seen = new HashSet<((int, LatticeShift), (int, LatticeShift))>();
            var bonds = new List<(int Bond, int Atom, LatticeShift T, int Other, LatticeShift U)>();
            var images = new List<(int Atom, LatticeShift Shift)>(own.Count + boundary.Count);
            images.AddRange(own);
            images.AddRange(boundary);
            var bondsByAtom = BondsByAtom();
            // RemovedBonds is checked only when it has entries.
            bool anyRemoved = app.RemovedBonds.Count > 0;

            foreach (var (atom, t) in images)
            {
                // Atoms with no bonds listed are skipped.
                if (!bondsByAtom.TryGetValue(atom, out var list))
                {
                    continue;
                }

                foreach (var (bond, other, shift) in list)
                {
                    // The partner image is this image moved by the bond's reduced shift.
                    LatticeShift u = t + shift;
                    // A bond to a hidden atom or a hidden polyhedron vertex is dropped.
                    if (hiddenVertices.Contains((other, u)) || Hidden(other, u))
                    {
                        continue;
                    }

                    if (anyRemoved)
                    {
                        // Removal is keyed on the bond's source index; a negative source index is
                        // never removed.
                        int source = structure.Bonds[bond].SourceIndex;
                        if (source >= 0 && app.RemovedBonds.Contains(source))
                        {
                            continue;
                        }
                    }

                    // With limits on, the bond length must pass the limits of both end images.
                    if (limits && !BondPasses(bond, atom, t, other, u))
                    {
                        continue;
                    }

                    // A partner outside the drawn set is kept only for an own image of a periodic
                    // block with completion on; it is queued to be drawn faded.
                    if (!drawn.ContainsKey((other, u)))
                    {
                        if (sphere.HasValue || options.Clip == CrystalClip.Finite
                            || !options.CompleteCoordination || !ownSet.Contains((atom, t)))
                        {
                            continue;
                        }

                        completing.Add((other, u));
                    }

                    // Order makes the key the same from either end, so a bond seen from both of
                    // its atoms is listed once.
                    if (seen.Add(Order((atom, t), (other, u))))
                    {
                        bonds.Add((bond, atom, t, other, u));
                    }
                }
            }

            // Queued partners are drawn faded now; some may already have been drawn in the
            // coordination pass above.
            foreach (var (atom, t) in completing)
            {
                if (!drawn.ContainsKey((atom, t)))
                {
                    AddAtom(atom, t, true);
                }
            }

            if (options.Style != CrystalStyle.SpaceFilling && app.ShowBonds)
            {
                // Thermal styles draw bonds at 0.4 of the bond radius, so 0.15 becomes 0.06.
                float bondRadius = (float)(thermal ? 0.4 * options.BondRadius : options.BondRadius);
                foreach (var (bond, atom, t, other, u) in bonds)
                {
                    // Center-to-vertex bonds covered by a polyhedron are skipped.
                    if (coveredBonds.Count > 0 && coveredBonds.Contains(Order((atom, t), (other, u))))
                    {
                        continue;
                    }

                    // With no bond default and no pair or per-bond rules, the empty style is used
                    // without resolving each bond.
                    BondStyle style =
                        app.BondDefault == BondStyle.Empty && app.ByElementPair.Count == 0 && app.ByBond.Count == 0
                            ? BondStyle.Empty
                            : app.ResolveBond(structure, bond);
                    // Only an explicit false hides a bond; an unset visibility draws it.
                    if (style.Visible == false)
                    {
                        continue;
                    }

                    bool startFaded = completing.Contains((atom, t));
                    bool endFaded = completing.Contains((other, u));
                    int id = nextId++;
                    // Both ends are in drawn: the atom end is an own or boundary image, and any
                    // missing partner was drawn from completing.
                    Vector3 start = drawn[(atom, t)];
                    Vector3 end = drawn[(other, u)];
                    // Each end takes the bond style's color, else the atom image's override color,
                    // else the atom's default color.
                    Rgba startColor = style.Color ?? OverrideColor(atom, Style(atom, t)) ?? color[atom];
                    Rgba endColor = style.Color ?? OverrideColor(other, Style(other, u)) ?? color[other];

                    // Each half of the rod fades separately, so a bond to a completing neighbour
                    // is full color at one end and faded at the other.
                    items.Add(new RodItem
                    {
                        Id = id,
                        Start = start,
                        End = end,
                        Radius = style.Radius is double r && double.IsFinite(r) && r > 0 ? (float)r : bondRadius,
                        StartColor = Look(startColor, startFaded, style.Opacity),
                        EndColor = Look(endColor, endFaded, style.Opacity),
                        StartTrim = Reach(atom, t, end - start),
                        EndTrim = Reach(other, u, start - end),
                    });
                    // The image is recorded relative to the atom's original site: an atom at x =
                    // 1.25 has floor 1, so image t = 1 is recorded as shift 0. The item counts as
                    // faded if either end is.
                    lookup[id] = new CrystalItemInfo(
                        CrystalItemKind.Bond, atom, bond, t - reduced[atom].Floor, startFaded | endFaded);
                }
            }

            // Each polyhedron instance becomes one mesh, with its image recorded relative to the
            // center's original site.
            foreach (PolyhedronInstance instance in instances)
            {
                int id = nextId++;
                items.Add(Mesh(instance, id));
                lookup[id] = new CrystalItemInfo(
                    CrystalItemKind.Polyhedron, instance.Center, -1, instance.Image - reduced[instance.Center].Floor, false)
                {
                    PolyhedronIndex = instance.Index,
                };
            }

            // Cell edges are drawn for blocks, including a finite structure's single cell, but
            // never for spheres.
            if (app.ShowCell && !sphere.HasValue)
            {
                AddCellEdges(items, n);
            }

            // Annotations keep their own ids, and TryAdd keeps any entry an id already has.
            if (app.ShowAnnotations)
            {
                IReadOnlyList<SceneItem> annotations = structure.Annotations;
                for (int i = 0; i < annotations.Count; i++)
                {
                    SceneItem annotation = annotations[i];
                    items.Add(annotation);
                    lookup.TryAdd(
                        annotation.Id,
                        new CrystalItemInfo(CrystalItemKind.Annotation, -1, -1, LatticeShift.Zero, false)
                        {
                            AnnotationIndex = i,
                        });
                }
            }

            // Only own images get labels; boundary and faded images do not.
            if (options.IncludeLabels)
            {
                foreach (var (atom, t) in own)
                {
                    // Labels follow the per-image style, so a style with ShowLabel false
                    // suppresses them.
                    AtomStyle style = Style(atom, t);
                    if (style.ShowLabel == false)
                    {
                        continue;
                    }

                    // A label sits at the drawn position shifted by a fixed screen offset.
                    items.Add(new LabelItem
                    {
                        Position = drawn[(atom, t)],
                        Text = LabelOf(atom, style.LabelText.GetValueOrDefault()),
                        Offset = new Vector2(4f, -6f),
                        Size = app.LabelSize is double size && double.IsFinite(size) && size > 0 ? (float)size : 12f,
                    });
                }
            }

            // The axes are the cell's a, b and c vectors, listed without colors.
            var axes = new List<AxisDirection>
            {
                new(structure.Cell.AVector, "a", null),
                new(structure.Cell.BVector, "b", null),
                new(structure.Cell.CVector, "c", null),
            };
            // With nothing hidden the legends cover every atom; otherwise only atoms in shown.
            HashSet<int>? legendShown = hidden == 0 ? null : shown;
            List<ElementLegendEntry> legend = Legend(legendShown);

            // drawn.Count is the number of atom images drawn, faded ones included; this is the
            // atom count the cost check reads.
            return new CrystalScene(
                new Scene(items), structure.Cell, axes, scale, legend, drawn.Count, warning, lookup, instances.Count)
            {
                HiddenAtomCount = hidden,
                ColorLegend = ColorLegend(legend, legendShown),
            };

            // An image is hidden when atoms are off, when its style is explicitly invisible, or
            // when it is a polyhedron center and centers are not shown.
            bool Hidden(int atom, LatticeShift t) =>
                !app.ShowAtoms
                || Style(atom, t).Visible == false
                || (!app.ShowPolyhedronCenters && centers.Contains((atom, t)));

            // Every path records the position in drawn first, because bonds look positions up
            // there.
            void AddAtom(int atom, LatticeShift t, bool faded)
            {
                Vector3 position = Position(atom, t);
                drawn[(atom, t)] = position;
                AtomStyle style = Style(atom, t);
                int id;

                // A void is drawn as a plain sphere at its void radius with its own look, ignoring
                // thermal shapes and sectors.
                if (structure.Atoms[atom].IsVoid)
                {
                    id = nextId++;
                    items.Add(new SphereItem
                    {
                        Id = id,
                        Center = position,
                        Radius = (float)VoidRadius(atom),
                        Color = VoidLook(atom, style, faded),
                    });
                    lookup[id] = new CrystalItemInfo(CrystalItemKind.Atom, atom, -1, t - reduced[atom].Floor, faded);
                    return;
                }

                // An override color drops the atom's sectors, so it is drawn in one color.
                Rgba? rule = OverrideColor(atom, style);
                IReadOnlyList<SphereSector>? atomSectors = rule.HasValue ? null : sectors[atom];
                // Sectors are recolored only when fading or a style opacity changes them;
                // otherwise the shared list is reused.
                if (atomSectors is not null && (faded || style.Opacity.HasValue))
                {
                    atomSectors = [.. atomSectors.Select(x => x with { Color = Look(x.Color, faded, style.Opacity) })];
                }

                // Thermal styles draw the displacement shapes instead of a ball.
                if (thermal)
                {
                    AddThermal(atom, t, position, faded, atomSectors, rule, style.Opacity);
                    return;
                }

                // The ball radius matches what Reach reports, so bond trims meet the sphere
                // surface.
                id = nextId++;
                Rgba look = Look(rule ?? color[atom], faded, style.Opacity);
                items.Add(new SphereItem
                {
                    Id = id,
                    Center = position,
                    Radius = (float)(scale * radius[atom] * RadiusScale(style)),
                    Color = look,
                    Sectors = atomSectors,
                    Halo = style.Halo,
                });
                lookup[id] = new CrystalItemInfo(CrystalItemKind.Atom, atom, -1, t - reduced[atom].Floor, faded);
            }

            void AddThermal(
                int atom, LatticeShift t, Vector3 position, bool faded,
                IReadOnlyList<SphereSector>? atomSectors, Rgba? rule, double? opacity)
            {
                // Thermal shapes exist for every non-void atom, and voids have already returned.
                DisplacementShape[] atomShapes = shapes[atom]!;
                // Sectors are passed on only when the atom has a single shape; several shapes
                // carry their own colors.
                IReadOnlyList<SphereSector>? shared = atomShapes.Length == 1 ? atomSectors : null;
                foreach (DisplacementShape shape in atomShapes)
                {
                    int id = nextId++;
                    // An override color replaces each shape's color.
                    Rgba look = Look(rule ?? shape.Color, faded, opacity);
                    SceneItem item;
                    // An ellipsoid, a cube mesh, or a dashed sphere for missing data; any other
                    // kind is a plain sphere.
                    switch (shape.Kind)
                    {
                        case DisplacementShapeKind.Ellipsoid:
                            item = new EllipsoidItem
                            {
                                Id = id,
                                Center = position,
                                Axes = shape.Axes,
                                Color = look,
                                Sectors = shared,
                                PrincipalEllipses = options.PrincipalEllipses,
                            };
                            break;
                        case DisplacementShapeKind.Cube:
                            item = MeshShapes.Cube(position, shape.Radius, look, id);
                            break;
                        case DisplacementShapeKind.Missing:
                            item = new SphereItem
                            {
                                Id = id,
                                Center = position,
                                Radius = shape.Radius,
                                Color = look,
                                Dashed = true,
                            };
                            break;
                        default:
                            item = new SphereItem
                            {
                                Id = id,
                                Center = position,
                                Radius = shape.Radius,
                                Color = look,
                                Sectors = shared,
                            };
                            break;
                    }

                    items.Add(item);
                    lookup[id] = new CrystalItemInfo(CrystalItemKind.Atom, atom, -1, t - reduced[atom].Floor, faded);
                }
            }
        }

        /// <summary>
        /// The images in a block of cells: those inside it, and those on its far faces
        /// when boundary atoms are shown.
        /// </summary>
        void BlockImages(
            LatticeShift n, List<(int Atom, LatticeShift Shift)> own, List<(int Atom, LatticeShift Shift)> boundary)
        {
            // A finite structure has exactly one image of each atom at zero shift, whatever the
            // repeat.
            if (options.Clip == CrystalClip.Finite)
            {
                for (int i = 0; i < reduced.Length; i++)
                {
                    own.Add((i, LatticeShift.Zero));
                }

                return;
            }

            // The loops run to n inclusive on each axis; the extra layer holds candidates for the
            // far faces.
            for (int i = 0; i < reduced.Length; i++)
            {
                Reduced r = reduced[i];
                for (int a = 0; a <= n.A; a++)
                {
                    for (int b = 0; b <= n.B; b++)
                    {
                        for (int c = 0; c <= n.C; c++)
                        {
                            var t = new LatticeShift(a, b, c);
                            // An image in a cell with every index below n is inside the block.
                            if (a < n.A && b < n.B && c < n.C)
                            {
                                own.Add((i, t));
                            }
                            else if (options.ShowBoundaryAtoms
                                && OnBlock(r.X, a, n.A) && OnBlock(r.Y, b, n.B) && OnBlock(r.Z, c, n.C))
                            {
                                boundary.Add((i, t));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>How many atoms and polyhedra a block of cells would draw, without building it.</summary>
        public (long Atoms, long Polyhedra) CountBlock(LatticeShift n)
        {
            if (options.Clip == CrystalClip.Finite)
            {
                // A finite structure is counted from its real images and polyhedra.
                return CountFinite();
            }

            var images = new long[reduced.Length];
            bool[] counted = CountedAtoms();
            long atoms = 0;
            for (int i = 0; i < reduced.Length; i++)
            {
                Reduced r = reduced[i];
                // Along gives size images, plus one when the atom sits on the far face. With n =
                // (2, 2, 2) and boundaries shown, an atom at the origin has 27 images and one at
                // (0.5, 0.5, 0.5) has 8.
                images[i] = Along(r.X, n.A) * Along(r.Y, n.B) * Along(r.Z, n.C);
                // Image counts are kept for every atom, since uncounted atoms can still be
                // polyhedron centers.
                if (counted[i])
                {
                    atoms += images[i];
                }
            }

            // Polyhedra are counted from the same per-atom image counts.
            return (atoms, CountPolyhedra(images));

            long Along(double coordinate, int size) =>
                size + (options.ShowBoundaryAtoms && OnBlock(coordinate, size, size) ? 1 : 0);
        }

        /// <summary>The counts for a finite structure, taken from its images and polyhedra themselves.</summary>
        (long Atoms, long Polyhedra) CountFinite()
        {
            // The boundary list is thrown away, since a finite structure has none.
            var own = new List<(int Atom, LatticeShift Shift)>();
            BlockImages(One, own, new List<(int Atom, LatticeShift Shift)>());
            List<PolyhedronInstance> instances = polyhedra
                ? Instances(own, new List<(int Atom, LatticeShift Shift)>())
                : new List<PolyhedronInstance>();
            // Centers are held as atom indices, which fits because a finite atom has only one
            // image.
            HashSet<int> centers = instances.Select(p => p.Center).ToHashSet();
            var hiddenVertices = new HashSet<int>();
            // Vertices are hidden only when vertices are not shown, and never when they are also
            // centers.
            if (!options.ShowPolyhedronVertices)
            {
                foreach (PolyhedronInstance instance in instances)
                {
                    foreach (var (atom, _) in instance.Vertices)
                    {
                        if (!centers.Contains(atom))
                        {
                            hiddenVertices.Add(atom);
                        }
                    }
                }
            }

            // Counts atoms that are on, not explicitly invisible at the zero shift, not hidden
            // vertices, and not hidden centers.
            long atoms = !app.ShowAtoms
                ? 0
                : own.LongCount(x =>
                    Style(x.Atom, LatticeShift.Zero).Visible != false
                    && !hiddenVertices.Contains(x.Atom)
                    && (app.ShowPolyhedronCenters || !centers.Contains(x.Atom)));

            // Every instance counts, as in Build, where all instances become meshes.
            return (atoms, instances.Count);
        }

        /// <summary>
        /// How many atom images a sphere is expected to hold: the atoms of a cell times
        /// the sphere's volume over the cell's.
        /// </summary>
        public double ExpectedInSphere(double radius) =>
            structure.Atoms.Count * 4 * Math.PI * radius * radius * radius / (3 * basis.Volume);

        /// <summary>
        /// How many atoms and polyhedra a sphere would draw; a sphere expected to hold far
        /// more than the ceiling is not walked.
        /// </summary>
        public (long Atoms, long Polyhedra) CountSphere(FractionalPoint center, double radius, int ceiling)
        {
            // The estimate is atom count times sphere volume over cell volume: 8 atoms, a 125 Å³
            // cell and radius 6 give about 57.9.
            double expected = ExpectedInSphere(radius);
            if (expected > 4.0 * ceiling)
            {
                // Far over the ceiling, the rounded-up estimate is returned with zero polyhedra,
                // capped at long.MaxValue / 2.
                return ((long)Math.Min(long.MaxValue / 2, Math.Ceiling(expected)), 0);
            }

            // Images inside the sphere are tallied per atom so polyhedra can be counted from them.
            var images = new long[reduced.Length];
            ForEachInSphere(center, radius, (i, _) => images[i]++);
            // Only atoms the scene would draw count toward the atom total.
            bool[] counted = CountedAtoms();
            long atoms = 0;
            for (int i = 0; i < images.Length; i++)
            {
                if (counted[i])
                {
                    atoms += images[i];
                }
            }

            return (atoms, CountPolyhedra(images));
        }

        /// <summary>Which atoms' images count toward the cost: those the scene would draw.</summary>
        bool[] CountedAtoms()
        {
            // All entries start false, so with atoms off nothing is counted.
            var counted = new bool[reduced.Length];
            if (!app.ShowAtoms)
            {
                return counted;
            }

            // Every atom counts unless an exclusion below removes it.
            Array.Fill(counted, true);
            for (int i = 0; i < counted.Length; i++)
            {
                // An atom whose own style is explicitly invisible is left out.
                if (atomStyle[i].Visible == false)
                {
                    counted[i] = false;
                }
            }

            // Any atom with a per-image rule is left out of the count, whatever that rule says for
            // its images.
            foreach (AtomImage image in app.ByImage.Keys)
            {
                if (image.Atom >= 0 && image.Atom < counted.Length)
                {
                    counted[image.Atom] = false;
                }
            }

            // Without polyhedra, or with both centers and vertices shown, no further atoms are
            // excluded.
            if (!polyhedra || (app.ShowPolyhedronCenters && options.ShowPolyhedronVertices))
            {
                return counted;
            }

            IReadOnlyList<CrystalPolyhedron> all = structure.Polyhedra;
            for (int i = 0; i < all.Count; i++)
            {
                // When centers are hidden, every image of a center atom is left out.
                if (!app.ShowPolyhedronCenters && all[i].Center >= 0 && all[i].Center < counted.Length)
                {
                    counted[all[i].Center] = false;
                }

                // When vertices are hidden, every image of each vertex atom is left out, including
                // atoms that are also centers.
                if (!options.ShowPolyhedronVertices)
                {
                    foreach (PolyhedronVertex vertex in all[i].Vertices)
                    {
                        if (vertex.Atom >= 0 && vertex.Atom < counted.Length)
                        {
                            counted[vertex.Atom] = false;
                        }
                    }
                }
            }

            return counted;
        }

        /// <summary>The polyhedra a scene over these images would draw; <paramref name="images"/> is by atom.</summary>
        long CountPolyhedra(long[] images)
        {
            // With polyhedra off, or with limits that may drop instances, the prediction is zero
            // polyhedra.
            if (!polyhedra || limits)
            {
                return 0;
            }

            long count = 0;
            IReadOnlyList<CrystalPolyhedron> all = structure.Polyhedra;
            for (int i = 0; i < all.Count; i++)
            {
                // A null enabled set means every polyhedron is enabled.
                IReadOnlySet<int>? enabled = options.EnabledPolyhedra;
                if (enabled is not null && !enabled.Contains(i))
                {
                    continue;
                }

                // One instance per image of the center atom, as Instances makes: a valid
                // polyhedron whose center has 8 images counts 8.
                if (polyhedronStyle[i].Visible != false && IsValid(all[i]))
                {
                    count += images[all[i].Center];
                }
            }

            return count;
        }

        /// <summary>The atom images that lie inside a sphere.</summary>
        void SphereImages(SphereClip sphere, List<(int Atom, LatticeShift Shift)> own) =>
            ForEachInSphere(sphere.Center, sphere.Radius, (i, t) => own.Add((i, t)));

        /// <summary>
        /// Calls <paramref name="add"/> for each atom image within the radius of the center,
        /// searching the cells the sphere can reach along each axis.
        /// </summary>
        void ForEachInSphere(FractionalPoint center, double radius, Action<int, LatticeShift> add)
        {
            (double ra, double rb, double rc) = basis.ReciprocalLengths();
            // The tolerance widens both the span of cells searched and the distance test.
            double reach = radius + SphereTolerance;
            (int firstA, int lastA) = SphereSpan(center.X, reach, ra);
            (int firstB, int lastB) = SphereSpan(center.Y, reach, rb);
            (int firstC, int lastC) = SphereSpan(center.Z, reach, rc);

            // Every atom is tried in every cell of the span, so the work grows with atoms times
            // cells.
            for (int i = 0; i < reduced.Length; i++)
            {
                Reduced r = reduced[i];
                for (int a = firstA; a <= lastA; a++)
                {
                    for (int b = firstB; b <= lastB; b++)
                    {
                        for (int c = firstC; c <= lastC; c++)
                        {
                            // The image-to-center difference is taken in fractional coordinates,
                            // and the basis turns it into a distance in ångströms.
                            if (basis.Distance(r.X + a - center.X, r.Y + b - center.Y, r.Z + c - center.Z) <= reach)
                            {
                                add(i, new LatticeShift(a, b, c));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>Whether any bond length limit is stated anywhere, or any bond was listed by hand.</summary>
        static bool HasLengthLimits(CrystalStructure structure, CrystalSceneOptions options, CrystalAppearance app) =>
            options.MaxBondLength.HasValue
            || app.AtomDefault.MaxBondLength.HasValue
            || AnyRule(app.ByElement)
            || AnyRule(app.BySite)
            || AnyRule(app.ByGroup)
            || AnyRule(app.ByAtom)
            || AnyRule(app.ByImage)
            || structure.Bonds.Any(b => !b.IsAutomatic);

        /// <summary>The stated limit of an atom image's bonds: its style's, else the call's.</summary>
        double? LimitOf(int atom, LatticeShift t)
        {
            // A per-image style limit wins when present and not NaN.
            if (Style(atom, t).MaxBondLength is double own && !double.IsNaN(own))
            {
                return own;
            }

            // Otherwise the call's MaxBondLength applies, again only when not NaN.
            if (options.MaxBondLength is double call && !double.IsNaN(call))
            {
                return call;
            }

            // Null means no stated limit for this image.
            return null;
        }

        /// <summary>A bond passes a stated limit by its length; without one, only an automatic bond passes.</summary>
        static bool Lets(double? limit, bool automatic, double length) =>
            limit is double max ? length <= max + LengthTolerance : automatic;

        /// <summary>Whether a bond's length is within the stated limits of both its ends.</summary>
        bool BondPasses(int bond, int atom, LatticeShift t, int other, LatticeShift u)
        {
            // Automatic status matters only at ends without a stated limit.
            bool automatic = structure.Bonds[bond].IsAutomatic;
            // Lengths depend only on the bond, not the image, so they are computed once for all
            // images.
            bondLength ??= BondLengths();
            double length = bondLength[bond];
            // Both ends must pass: with limits of 2.5, a length of 2.50005 passes through the
            // tolerance while 2.6 fails. A hand-listed bond with no limit at either end fails.
            return Lets(LimitOf(atom, t), automatic, length) && Lets(LimitOf(other, u), automatic, length);
        }

        /// <summary>Whether every vertex of a polyhedron is within the limits of the center and itself.</summary>
        bool VerticesPass(int center, LatticeShift t, (int Atom, LatticeShift Shift)[] vertices)
        {
            // Vertices are judged as automatic, so an end without a stated limit passes.
            double? limit = LimitOf(center, t);
            Reduced c = reduced[center];
            foreach (var (atom, shift) in vertices)
            {
                Reduced v = reduced[atom];
                // The vertex image's distance from the center image, using the same reduced frame
                // as Position.
                double length = basis.Distance(
                    v.X + shift.A - c.X - t.A,
                    v.Y + shift.B - c.Y - t.B,
                    v.Z + shift.C - c.Z - t.C);
                // One vertex over either the center's limit or its own limit drops the whole
                // instance.
                if (!Lets(limit, true, length) || !Lets(LimitOf(atom, shift), true, length))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>Every bond's length, from its ends and its shift.</summary>
        double[] BondLengths()
        {
            // Bonds whose atom indices are out of range keep a length of 0.
            IReadOnlyList<CrystalBond> bonds = structure.Bonds;
            var lengths = new double[bonds.Count];
            int count = structure.Atoms.Count;
            for (int i = 0; i < bonds.Count; i++)
            {
                CrystalBond bond = bonds[i];
                if (bond.First >= 0 && bond.First < count && bond.Second >= 0 && bond.Second < count)
                {
                    // The length is measured between reduced positions with the shift converted to
                    // the reduced frame.
                    lengths[i] = Distance(bond.First, bond.Second, ReducedShift(bond));
                }
            }

            return lengths;
        }

        /// <summary>
        /// How one atom reads in the scene: its element symbol, the label of its site's
        /// first atom, or its own label.
        /// </summary>
        string LabelOf(int atom, AtomLabelText text)
        {
            IReadOnlyList<CrystalAtom> atoms = structure.Atoms;
            CrystalAtom current = atoms[atom];
            // Element shows the main element's symbol; Site shows a site label; any other text, or
            // Site without a site index, shows the atom's own label.
            switch (text)
            {
                case AtomLabelText.Element:
                    return Symbol(MainElement(current));
                // The first atom in the list with the same site index gives the label, so all
                // atoms of a site read alike.
                case AtomLabelText.Site when current.SiteIndex >= 0:
                    foreach (CrystalAtom other in atoms)
                    {
                        if (other.SiteIndex == current.SiteIndex)
                        {
                            return other.Label;
                        }
                    }

                    return current.Label;
            }

            return current.Label;
        }

        /// <summary>
        /// A number for each non-void atom's site, in order of first appearance.
        /// </summary>
        static Dictionary<int, int> SiteOrder(IReadOnlyList<CrystalAtom> atoms)
        {
            // Numbers follow first appearance: keys "#0", "@O1", "#0" give 0, 1, 0.
            var numbers = new Dictionary<string, int>(StringComparer.Ordinal);
            var order = new Dictionary<int, int>();
            for (int i = 0; i < atoms.Count; i++)
            {
                if (atoms[i].IsVoid)
                {
                    continue;
                }

                string key = SiteKey(atoms[i]);
                if (!numbers.TryGetValue(key, out int number))
                {
                    // The count before insertion is the next free number, so numbers run from 0
                    // without gaps.
                    numbers[key] = number = numbers.Count;
                }

                order[i] = number;
            }

            return order;
        }

        /// <summary>
        /// The '#' and '@' prefixes keep a site index and a label with the same text as different
        /// keys.
        /// </summary>
        static string SiteKey(CrystalAtom atom) =>
            atom.SiteIndex < 0
                ? "@" + atom.Label
                : "#" + atom.SiteIndex.ToString(CultureInfo.InvariantCulture);

        /// <summary>Blue for an empty site, red for a full one, blended in between.</summary>
        static Rgba OccupancyColor(double occupancy) =>
            Rgba.Lerp(
                OccupancyLow,
                OccupancyHigh,
                (float)(double.IsFinite(occupancy) ? Math.Clamp(occupancy, 0, 1) : 1));

        /// <summary>
        /// What the scene's own coloring called the colors it used: elements, sites,
        /// three values of occupancy, or the groups plus the elements no group claimed.
        /// </summary>
        /// <param name="legend">The elements the scene drew, by symbol.</param>
        /// <param name="shown">The atoms that will be drawn, or <see langword="null"/> for every atom.</param>
        List<ColorLegendEntry> ColorLegend(List<ElementLegendEntry> legend, HashSet<int>? shown)
        {
            // Each scheme's legend matches the colors the constructor assigned.
            switch (app.ColorScheme)
            {
                case AtomColorScheme.Site:
                {
                    // One entry per distinct site key among shown non-void atoms, named and
                    // colored after the first such atom.
                    var entries = new List<ColorLegendEntry>();
                    var keys = new HashSet<string>(StringComparer.Ordinal);
                    IReadOnlyList<CrystalAtom> atoms = structure.Atoms;
                    for (int i = 0; i < atoms.Count; i++)
                    {
                        if (shown is not null && !shown.Contains(i))
                        {
                            continue;
                        }

                        if (!atoms[i].IsVoid && keys.Add(SiteKey(atoms[i])))
                        {
                            entries.Add(new ColorLegendEntry(atoms[i].Label, color[i]));
                        }
                    }

                    return entries;
                }

                // Occupancy always shows the same three stops, whichever atoms are drawn.
                case AtomColorScheme.Occupancy:
                    return
                    [
                        new ColorLegendEntry("0", OccupancyColor(0)),
                        new ColorLegendEntry("0.5", OccupancyColor(0.5)),
                        new ColorLegendEntry("1", OccupancyColor(1)),
                    ];

                // Groups come first, in group order, then element entries for shown non-void atoms
                // with no valid group.
                case AtomColorScheme.Group:
                {
                    IReadOnlyList<CrystalAtom> atoms = structure.Atoms;
                    IReadOnlyList<CrystalAtomGroup> groups = structure.Groups;
                    var used = new bool[groups.Count];
                    var loose = new HashSet<string>(StringComparer.Ordinal);
                    for (int i = 0; i < atoms.Count; i++)
                    {
                        if (shown is not null && !shown.Contains(i))
                        {
                            continue;
                        }

                        if (atoms[i].IsVoid)
                        {
                            continue;
                        }

                        if (atoms[i].Group >= 0 && atoms[i].Group < groups.Count)
                        {
                            used[atoms[i].Group] = true;
                        }
                        else
                        {
                            // Atoms without a valid group were colored by element, so they are
                            // listed by symbol.
                            loose.Add(Symbol(MainElement(atoms[i])));
                        }
                    }

                    var entries = new List<ColorLegendEntry>();
                    for (int g = 0; g < groups.Count; g++)
                    {
                        if (used[g])
                        {
                            entries.Add(new ColorLegendEntry(groups[g].Label, groups[g].Color));
                        }
                    }

                    // Loose elements keep the element legend's order and colors.
                    entries.AddRange(legend
                        .Where(e => loose.Contains(e.Element))
                        .Select(e => new ColorLegendEntry(e.Element, e.Color)));
                    return entries;
                }

                default:
                    // Every other scheme uses the element legend itself.
                    return legend.Select(e => new ColorLegendEntry(e.Element, e.Color)).ToList();
            }
        }

        /// <summary>
        /// The polyhedra to draw around the drawn images of their centers, with each
        /// vertex's image in the center image's copy of the cell.
        /// </summary>
        List<PolyhedronInstance> Instances(
            List<(int Atom, LatticeShift Shift)> own,
            List<(int Atom, LatticeShift Shift)> boundary)
        {
            var result = new List<PolyhedronInstance>();
            IReadOnlyList<CrystalPolyhedron> all = structure.Polyhedra;
            // Without polyhedra, no image lists are built.
            if (all.Count == 0)
            {
                return result;
            }

            // Own and boundary images are grouped by atom, so a center drawn on a far face also
            // gets polyhedra.
            var imagesByAtom = new Dictionary<int, List<LatticeShift>>();
            foreach (var (atom, shift) in own.Concat(boundary))
            {
                if (!imagesByAtom.TryGetValue(atom, out List<LatticeShift>? list))
                {
                    imagesByAtom[atom] = list = new List<LatticeShift>();
                }

                list.Add(shift);
            }

            for (int i = 0; i < all.Count; i++)
            {
                CrystalPolyhedron p = all[i];
                IReadOnlySet<int>? enabled = options.EnabledPolyhedra;
                if (enabled is not null && !enabled.Contains(i))
                {
                    continue;
                }

                // A polyhedron is skipped when hidden by its style, invalid, or when its center
                // has no drawn image.
                if (polyhedronStyle[i].Visible == false || !IsValid(p)
                    || !imagesByAtom.TryGetValue(p.Center, out List<LatticeShift>? centerImages))
                {
                    continue;
                }

                // One instance per drawn image of the center.
                foreach (LatticeShift t in centerImages)
                {
                    var vertices = new (int Atom, LatticeShift Shift)[p.Vertices.Count];
                    for (int v = 0; v < vertices.Length; v++)
                    {
                        PolyhedronVertex vertex = p.Vertices[v];
                        // The stored vertex shift is between original sites, so both floors
                        // convert it to the reduced frame. With center floor 0, vertex floor 1
                        // (original x = 1.1), stored shift 0 and t = 0, the vertex image is 1,
                        // placing it at 0.1 + 1 = 1.1.
                        vertices[v] = (
                            vertex.Atom,
                            t + reduced[vertex.Atom].Floor + vertex.Shift - reduced[p.Center].Floor);
                    }

                    // With limits, an instance is kept only when all its vertices pass.
                    if (!limits || VerticesPass(p.Center, t, vertices))
                    {
                        result.Add(new PolyhedronInstance(i, p.Center, t, vertices));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Whether a polyhedron can be made from what it references: a center, at least
        /// three vertex atoms, and faces of at least three valid vertex indices.
        /// </summary>
        bool IsValid(CrystalPolyhedron p)
        {
            // The center must index an existing atom.
            int count = structure.Atoms.Count;
            if (p.Center < 0 || p.Center >= count)
            {
                return false;
            }

            IReadOnlyList<PolyhedronVertex>? vertices = p.Vertices;
            // At least three vertices are needed to form a face.
            if (vertices is null || vertices.Count < 3)
            {
                return false;
            }

            IReadOnlyList<int[]>? faces = p.Faces;
            // At least one face must be listed.
            if (faces is null || faces.Count < 1)
            {
                return false;
            }

            foreach (PolyhedronVertex vertex in vertices)
            {
                if (vertex.Atom < 0 || vertex.Atom >= count)
                {
                    return false;
                }

                // A finite structure has only zero-shift images, so a vertex in another cell
                // cannot be drawn.
                if (options.Clip == CrystalClip.Finite && vertex.Shift != LatticeShift.Zero)
                {
                    return false;
                }
            }

            foreach (int[]? face in faces)
            {
                // Each face needs at least three indices, each pointing into the vertex list.
                if (face is null || face.Length < 3)
                {
                    return false;
                }

                foreach (int index in face)
                {
                    if (index < 0 || index >= vertices.Count)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// The filled faces and the shared edges drawn once each. A polygon face is fanned
        /// from its first vertex.
        /// </summary>
        MeshItem Mesh(PolyhedronInstance instance, int id)
        {
            // Faces index the polyhedron's vertex list, and positions are laid out in the same
            // order.
            CrystalPolyhedron polyhedron = structure.Polyhedra[instance.Index];
            var positions = new Vector3[instance.Vertices.Length];
            for (int i = 0; i < positions.Length; i++)
            {
                positions[i] = Position(instance.Vertices[i].Atom, instance.Vertices[i].Shift);
            }

            var indices = new List<int>();
            var edges = new List<int>();
            var seenEdges = new HashSet<(int, int)>();
            foreach (int[] face in polyhedron.Faces)
            {
                // Faces are fanned from their first vertex: [0, 1, 2, 3] becomes triangles (0, 1,
                // 2) and (0, 2, 3).
                for (int k = 1; k + 1 < face.Length; k++)
                {
                    indices.Add(face[0]);
                    indices.Add(face[k]);
                    indices.Add(face[k + 1]);
                }

                // Each face's edges, including the closing edge, are kept once per unordered pair,
                // so an edge shared by two faces is drawn once.
                for (int k = 0; k < face.Length; k++)
                {
                    int from = face[k];
                    int to = face[(k + 1) % face.Length];
                    if (seenEdges.Add((Math.Min(from, to), Math.Max(from, to))))
                    {
                        edges.Add(from);
                        edges.Add(to);
                    }
                }
            }

            PolyhedronStyle style = polyhedronStyle[instance.Index];
            // Face opacity comes from the style, else the options; a NaN or infinite value gives
            // 0.35, and the result is clamped to [0, 1].
            double requested = style.FaceOpacity ?? options.PolyhedronOpacity;
            double opacity = double.IsFinite(requested) ? Math.Clamp(requested, 0, 1) : 0.35;
            // The tint is the style's face color, else the polyhedron's, else the center atom's,
            // with alpha replaced: opacity 0.35 gives alpha 89.
            Rgba tint = (style.FaceColor ?? polyhedron.Color ?? color[instance.Center])
                with { A = (byte)Math.Round(255 * opacity) };

            return new MeshItem
            {
                Id = id,
                Positions = positions,
                Indices = style.ShowFaces == false ? Array.Empty<int>() : indices.ToArray(),
                Edges = style.ShowEdges == false ? null : edges.ToArray(),
                Color = tint,
                EdgeColor = style.EdgeColor,
                EdgeWidth = style.EdgeWidth is float w && float.IsFinite(w) && w > 0 ? w : 1.5f,
                Lighting = MeshLighting.KeyLight,
                DoubleSided = options.PolyhedronBackFaces,
            };
        }

        /// <summary>Where an image of an atom is: its reduced position moved whole cells, with the per-atom offset.</summary>
        Vector3 Position(int atom, LatticeShift t)
        {
            // The reduced position is moved by whole cells before conversion to Cartesian
            // coordinates.
            Reduced r = reduced[atom];
            Vector3 position = basis.ToCartesian(r.X + t.A, r.Y + t.B, r.Z + t.C);
            IReadOnlyList<Vector3>? offsets = options.AtomOffsets;
            // The offset is in Cartesian units and is the same for every image of the atom.
            return offsets is null ? position : position + offsets[atom];
        }

        /// <summary>Whether an image is inside the block along one axis, or on its far face.</summary>
        static bool OnBlock(double coordinate, int image, int size) =>
            image < size || coordinate + image <= size + BoundaryTolerance;

        /// <summary>Orders a bond's two ends so the same bond seen from either end agrees.</summary>
        static ((int, LatticeShift), (int, LatticeShift)) Order((int, LatticeShift) x, (int, LatticeShift) y) =>
            Compare(x, y) > 0 ? (y, x) : (x, y);

        static int Compare((int, LatticeShift) x, (int, LatticeShift) y)
        {
            // Comparison is lexicographic by atom index, then A, B and C.
            int result = x.Item1.CompareTo(y.Item1);
            if (result == 0)
            {
                result = x.Item2.A.CompareTo(y.Item2.A);
            }

            if (result == 0)
            {
                result = x.Item2.B.CompareTo(y.Item2.B);
            }

            if (result == 0)
            {
                result = x.Item2.C.CompareTo(y.Item2.C);
            }

            return result;
        }

        /// <summary>Each atom's bonds, listed at both ends with the shift to the other end.</summary>
        Dictionary<int, List<(int Bond, int Other, LatticeShift Shift)>> BondsByAtom()
        {
            var map = new Dictionary<int, List<(int Bond, int Other, LatticeShift Shift)>>();
            IReadOnlyList<CrystalBond> bonds = structure.Bonds;
            int count = structure.Atoms.Count;
            for (int i = 0; i < bonds.Count; i++)
            {
                CrystalBond bond = bonds[i];
                // Bonds with out-of-range atom indices are ignored.
                if (bond.First < 0 || bond.First >= count || bond.Second < 0 || bond.Second >= count)
                {
                    continue;
                }

                // Example: first floor (0, 0, 0), second floor (1, 0, 0) and stored shift 0 give a
                // reduced shift of (1, 0, 0).
                LatticeShift shift = ReducedShift(bond);
                // A bond from an atom to itself with no shift would join an image to itself, so it
                // is skipped.
                if (bond.First == bond.Second && shift == LatticeShift.Zero)
                {
                    continue;
                }

                // Each bond is listed at both ends, the second with the negated shift, so either
                // atom's images find it.
                AddTo(map, bond.First, (i, bond.Second, shift));
                AddTo(map, bond.Second, (i, bond.First, LatticeShift.Zero - shift));
            }

            return map;
        }

        /// <summary>A bond's shift between the reduced positions of its ends.</summary>
        LatticeShift ReducedShift(CrystalBond bond) =>
            reduced[bond.Second].Floor + bond.Shift - reduced[bond.First].Floor;

        double Distance(int first, int second, LatticeShift shift)
        {
            // Both ends are taken in the reduced frame, matching ReducedShift.
            Reduced a = reduced[first];
            Reduced b = reduced[second];
            return basis.Distance(b.X + shift.A - a.X, b.Y + shift.B - a.Y, b.Z + shift.C - a.Z);
        }

        /// <summary>The edges of every cell in the block.</summary>
        void AddCellEdges(List<SceneItem> items, LatticeShift n)
        {
            // Each lattice point of the block starts an edge along a, b and c when that edge stays
            // inside the block, so one cell gives 12 edges.
            for (int a = 0; a <= n.A; a++)
            {
                for (int b = 0; b <= n.B; b++)
                {
                    for (int c = 0; c <= n.C; c++)
                    {
                        if (a < n.A)
                        {
                            Edge(a, b, c, 1, 0, 0);
                        }

                        if (b < n.B)
                        {
                            Edge(a, b, c, 0, 1, 0);
                        }

                        if (c < n.C)
                        {
                            Edge(a, b, c, 0, 0, 1);
                        }
                    }
                }
            }

            // Edges are drawn in the cell color at a fixed width of 1.
            void Edge(int x, int y, int z, int dx, int dy, int dz) =>
                items.Add(new LineItem
                {
                    Start = basis.ToCartesian(x, y, z),
                    End = basis.ToCartesian(x + dx, y + dy, z + dz),
                    Color = options.CellColor,
                    Width = 1f,
                });
        }

        /// <summary>The drawn elements by symbol, ordered by atomic number and then by name.</summary>
        List<ElementLegendEntry> Legend(HashSet<int>? shown)
        {
            // Symbols are gathered from shown non-void atoms; a site with shares adds every shared
            // element.
            var symbols = new HashSet<string>(StringComparer.Ordinal);
            IReadOnlyList<CrystalAtom> atoms = structure.Atoms;
            for (int i = 0; i < atoms.Count; i++)
            {
                if (shown is not null && !shown.Contains(i))
                {
                    continue;
                }

                CrystalAtom atom = atoms[i];
                if (atom.IsVoid)
                {
                    continue;
                }

                IReadOnlyList<ElementShare>? shares = atom.Shares;
                if (shares is not null && shares.Count > 0)
                {
                    foreach (ElementShare share in shares)
                    {
                        symbols.Add(Symbol(share.Element));
                    }
                }
                else
                {
                    symbols.Add(Symbol(atom.Element));
                }
            }

            // Known elements sort by atomic number, unknown symbols go last, and ties are broken
            // by ordinal text.
            return symbols
                .OrderBy(s => ElementTable.TryGet(s, out var info) ? info.Z : int.MaxValue)
                .ThenBy(s => s, StringComparer.Ordinal)
                .Select(s => new ElementLegendEntry(s, ColorOf(s)))
                .ToList();
        }

        /// <summary>The normalized symbol of a known element, else the text as given.</summary>
        static string Symbol(string element)
        {
            // An unknown element keeps its original text instead of the normalized form.
            string normalized = ElementTable.Normalize(element);
            return ElementTable.TryGet(normalized, out _) ? normalized : element;
        }

        /// <summary>An element's color: the element rule's, the call's, the table's, or grey.</summary>
        Rgba ColorOf(string element)
        {
            // An element rule with a color comes first.
            if (app.ByElement.Count > 0
                && app.ByElement.TryGetValue(ElementTable.Normalize(element), out var rule)
                && rule.Color is Rgba ruled)
            {
                return ruled;
            }

            // The options' map is tried with the text as given, then normalized.
            IReadOnlyDictionary<string, Rgba>? colors = options.ElementColors;
            if (colors is not null)
            {
                if (colors.TryGetValue(element, out Rgba stated))
                {
                    return stated;
                }

                if (colors.TryGetValue(ElementTable.Normalize(element), out stated))
                {
                    return stated;
                }
            }

            // ElementTable is tried with the raw text; grey is the last resort.
            return ElementTable.TryGet(element, out var info) ? info.Color : UnknownColor;
        }

        /// <summary>
        /// The sectors a partly occupied or shared site is drawn with, or <see langword="null"/>
        /// for a fully occupied single element.
        /// </summary>
        IReadOnlyList<SphereSector>? SectorsOf(CrystalAtom atom)
        {
            IReadOnlyList<ElementShare>? shares = atom.Shares;
            // Several shares give one sector per share, sized by its fraction.
            if (shares is not null && shares.Count > 1)
            {
                return [.. shares.Select(s => new SphereSector((float)s.Fraction, ColorOf(s.Element)))];
            }

            // A single share gives a sector only when its fraction is below 0.999999.
            if (shares is not null && shares.Count == 1)
            {
                if (!(shares[0].Fraction < 0.999999))
                {
                    return null;
                }

                return [new SphereSector((float)shares[0].Fraction, ColorOf(shares[0].Element))];
            }

            // The negated test is also true for a NaN occupancy, so NaN or near-full occupancy
            // gives no sectors.
            if (!(atom.Occupancy < 0.999999))
            {
                return null;
            }

            // A negative occupancy is drawn as an empty sector of size 0.
            return [new SphereSector((float)Math.Max(atom.Occupancy, 0), ColorOf(atom.Element))];
        }

        /// <summary>Fades a color halfway toward a light grey, at a fixed low alpha.</summary>
        static Rgba Fade(Rgba c) => Rgba.Lerp(c, FadeTarget, 0.5f) with { A = FadedAlpha };

        /// <summary>A color faded when asked, then given the style's opacity.</summary>
        static Rgba Look(Rgba c, bool faded, double? opacity) =>
            WithOpacity(faded ? Fade(c) : c, opacity);

        /// <summary>Whether any rule in the dictionary states a bond length limit.</summary>
        internal static bool AnyRule<TKey>(ImmutableDictionary<TKey, AtomStyle> rules)
            where TKey : notnull =>
            rules.Values.Any(style => style.MaxBondLength.HasValue);

        /// <summary>
        /// Creates the list for a key on first use, then appends.
        /// </summary>
        internal static void AddTo(
            Dictionary<int, List<(int Bond, int Other, LatticeShift Shift)>> map,
            int key,
            (int Bond, int Other, LatticeShift Shift) value)
        {
            if (!map.TryGetValue(key, out var list))
            {
                map[key] = list = new List<(int Bond, int Other, LatticeShift Shift)>();
            }

            list.Add(value);
        }

        /// <summary>
        /// A polyhedron drawn around an atom image: which polyhedron, its center atom and
        /// image, and each vertex's atom and image.
        /// </summary>
        readonly record struct PolyhedronInstance(
            int Index, int Center, LatticeShift Image, (int Atom, LatticeShift Shift)[] Vertices);
    }
}
