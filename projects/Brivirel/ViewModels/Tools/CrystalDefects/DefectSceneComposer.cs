using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Numerics;
using Brivirel.ViewModels.Results;
using Pelrenia.Objects.Crystallography;
using Pelrenia.Objects.Crystallography.Defects;
using Viewer3D;
using Viewer3D.Crystal;

namespace Brivirel.ViewModels.Tools.CrystalDefects;

/// <summary>
/// Puts a finished <see cref="DefectBlock"/> onto the screen: atoms, bonds and annotations for the
/// crystal viewer, and the colouring choice turned into atom colours and a legend.
/// </summary>
internal static partial class DefectSceneComposer
{
    /// <summary>The displaced structure of a block, with its annotations.</summary>
    /// <param name="block">The result of Business.</param>
    /// <param name="options">What is shown.</param>
    /// <param name="defectRadius">The choice's atom size, or <see langword="null"/> for an ordinary one.</param>
    /// <returns>The structure, and the readout text of each scene item.</returns>
    public static DefectStructure ComposeStructure(
        DefectBlock block, DefectSceneOptions options, double? defectRadius,
        IReadOnlyList<double?>? memberRadii = null, AtomicStrainResult? measure = null)
    {
        return Compose(block, options, defectRadius, perfect: false, memberRadii: memberRadii,
            measure: measure);
    }
    /// <summary>The same block before the crystal is stretched: the host at its perfect lattice sites.</summary>
    /// <param name="block">The structure.</param>
    /// <param name="options">What is shown.</param>
    /// <param name="defectRadius">The choice's atom size, or <see langword="null"/> for an ordinary one.</param>
    /// <returns>The coordinates before the displacement field is applied.</returns>
    public static DefectStructure ComposePerfect(
        DefectBlock block, DefectSceneOptions options, double? defectRadius,
        IReadOnlyList<double?>? memberRadii = null)
    {
        return Compose(block, options, defectRadius, perfect: true, memberRadii: memberRadii);
    }
    /// <summary>
    /// The same dislocation at consecutive load steps, placed in one box so that the picture moves
    /// and nothing of it is rescaled between steps.
    /// </summary>
    /// <param name="blocks">One block per frame, in order.</param>
    /// <param name="options">What is shown.</param>
    /// <param name="defectRadius">The choice's atom size, or <see langword="null"/> for an ordinary one.</param>
    /// <param name="sameBoxAs">
    /// Blocks that the frames are drawn in the same box as, but that are not themselves drawn.
    /// </param>
    /// <param name="shearStress">
    /// One value per atom for each frame, for the shear stress or the measured strain colouring, or
    /// nothing where there is none. Their largest magnitude becomes the scale that all frames share.
    /// </param>
    /// <param name="alongGlidePlane">
    /// Whether nearness is measured from the band of glide planes that the cores of the frames
    /// span, rather than from each defect.
    /// </param>
    /// <returns>One structure per frame, drawn in one box, and the legend that they share.</returns>
    public static DefectFrames ComposeFrames(
        IReadOnlyList<DefectBlock> blocks, DefectSceneOptions options, double? defectRadius,
        IReadOnlyList<DefectBlock>? sameBoxAs = null,
        IReadOnlyList<IReadOnlyList<double>>? shearStress = null,
        bool alongGlidePlane = false, IReadOnlyList<AtomicStrainResult>? measures = null)
    {
        ArgumentNullException.ThrowIfNull(blocks);
        ArgumentNullException.ThrowIfNull(options);
        if (blocks.Count == 0)
        {
            // No frames gives no structures, no appearances and no legend, rather than a box or a
            // scale taken over nothing.
            return new DefectFrames(Array.Empty<DefectStructure>(), Array.Empty<DefectAppearance>(),
                Array.Empty<ColorLegendEntry>());
        }
        // The measures are checked before any work so that measures[k] in the loop and in the bond
        // legend always has a frame to pair with.
        if (measures != null && measures.Count != blocks.Count)
            throw new ArgumentException("The measures must have one entry per block.", nameof(measures));
        // The glide layer runs from the lowest to the highest core of all frames.
        if (alongGlidePlane)
        {
            // Only the y of the cores counts: the near test of a glide layer measures reference y
            // alone, so the band spans the lowest to the highest core height across the frames.
            var lowest = blocks.Min(b => b.Core.Y);
            var highest = blocks.Max(b => b.Core.Y);
            // With every core at one height the top stays null, and nearness becomes the plain
            // distance from a single plane rather than from a band.
            options = options with
            {
                NearGlidePlaneY = lowest,
                NearGlidePlaneTopY = highest > lowest ? highest : null,
            };
        }
        if (shearStress != null && shearStress.Count != blocks.Count)
            throw new ArgumentException("The shear stress must have one entry per block.", nameof(shearStress));
        var classes = PresentClasses(blocks);
        // One box for every frame, so that nothing of the picture is rescaled between steps. The
        // blocks that only share the box are unioned in alongside.
        var box = Union(blocks.Concat(sameBoxAs ?? Array.Empty<DefectBlock>()).Select(b => BoxOf(b, options)));
        // One scale for every frame, so that a looser configuration is drawn as itself and not
        // rescaled: the largest displacement of every step, and nothing when the crystal is perfect.
        var largest = blocks.Max(b => LargestDisplacement(b, options.DisplacementPart));
        // One scale for every frame too: the largest shear stress or measured strain anywhere in
        // the load, and nothing where there is none.
        var top = shearStress == null ? 0.0
            : options.ColorMode == DefectColorMode.ShearStress
                ? ShearStressTop(shearStress) : MeasuredTop(shearStress);
        // One scale for the largest dilatation too.
        var scale = new ColorScale(largest, blocks.Max(LargestDilatation), top);
        // One length for the bond arrows: the largest bond length change of every frame, and
        // nothing where there is none.
        var bondTop = BondArrowTop(measures ?? Array.Empty<AtomicStrainResult>(), options.BondArrows);
        var structures = new DefectStructure[blocks.Count];
        var appearances = new DefectAppearance[blocks.Count];
        for (var k = 0; k < blocks.Count; k++)
        {
            // The shared box, classes, largest displacement and bond top stop each frame from
            // working out its own, so a frame's atoms, group indices and arrow lengths stay
            // comparable with the others.
            structures[k] = Compose(blocks[k], options, defectRadius, perfect: false, sharedBox: box,
                sharedClasses: classes, sharedLargest: largest, measure: measures?[k],
                sharedBondTop: bondTop);
            appearances[k] = ComposeAppearance(blocks[k], options, classes, scale,
                shearStress != null ? shearStress[k] : null);
        }
        var none = Array.Empty<ColorLegendEntry>();
        // The bond key is built over the bonds that every frame draws, measured against the shared
        // top, so a sign shown by only one frame still gets an entry.
        var bondLegend = measures == null ? none
            : BondArrowLegend(options, blocks.SelectMany((b, k) => BondArrowBonds(b, options, measures[k], bondTop)
                .Select(j => measures[k].Bonds[j])), bondTop);
        // The two keys, each once and not once per frame: the displacement arrows and the bond
        // arrows are drawn to scales that all frames share.
        var legend = ArrowLegend(blocks, options).Concat(bondLegend).ToArray();
        return new DefectFrames(structures, appearances, legend);
    }
    /// <summary>The atom classes that a block places any atom in, in their enum order.</summary>
    public static IReadOnlyList<DefectAtomClass> PresentClasses(DefectBlock block)
    {
        var present = new HashSet<DefectAtomClass>(block.Atoms.Select(a => a.Class));
        var order = new List<DefectAtomClass>();
        // Filtering the enum values, rather than the set, gives the classes in enum order, so
        // group indices follow a fixed order whatever order the atoms come in.
        order.AddRange(Enum.GetValues<DefectAtomClass>().Where(present.Contains));
        return order;
    }
    /// <summary>The atom classes that at least one candidate in <paramref name="blocks"/> places any atom in.</summary>
    public static IReadOnlyList<DefectAtomClass> PresentClasses(IReadOnlyList<DefectBlock> blocks)
    {
        // Taken over all frames, one class set means the same class keeps the same group index,
        // and so the same colour, in every frame.
        var present = new HashSet<DefectAtomClass>(blocks.SelectMany(b => b.Atoms).Select(a => a.Class));
        var order = new List<DefectAtomClass>();
        order.AddRange(Enum.GetValues<DefectAtomClass>().Where(present.Contains));
        return order;
    }
    private static Box Union(IEnumerable<Box> boxes)
    {
        // The seed is inverted, min at MaxValue and max at MinValue, with Any false; an empty
        // input returns that seed, and callers check Any before they read Min or Max.
        var box = new Box(new DefectVector(double.MaxValue, double.MaxValue, double.MaxValue),
            new DefectVector(double.MinValue, double.MinValue, double.MinValue), false);
        // Boxes with no points are skipped so that their dummy corners never reach the union.
        foreach (var other in boxes.Where(b => b.Any))
        {
            box = new Box(new DefectVector(
                    Math.Min(box.Min.X, other.Min.X), Math.Min(box.Min.Y, other.Min.Y), Math.Min(box.Min.Z, other.Min.Z)),
                new DefectVector(
                    Math.Max(box.Max.X, other.Max.X), Math.Max(box.Max.Y, other.Max.Y), Math.Max(box.Max.Z, other.Max.Z)), true);
        }
        return box;
    }
    /// <summary>An axis-aligned box of points: where a frame is drawn, used to put them all in one.</summary>
    /// <param name="Min">The smallest coordinate along each axis.</param>
    /// <param name="Max">The largest coordinate along each axis.</param>
    /// <param name="Any">Whether any point was taken at all.</param>
    private readonly record struct Box(DefectVector Min, DefectVector Max, bool Any);
    /// <summary>
    /// The smallest box holding every one of <paramref name="points"/>, so that the frames of a
    /// load movie can be drawn in one box rather than each in its own.
    /// </summary>
    private static Box BoxOf(IEnumerable<DefectVector> points)
        => Union(points.Select(p => new Box(p, p, true)));
    private static Box Padded(Box box, double pad)
        => !box.Any ? box : new Box(box.Min - new DefectVector(pad, pad, pad),
            box.Max + new DefectVector(pad, pad, pad), true);
    private static Box BoxOf(DefectBlock block, DefectSceneOptions options)
    {
        // A non-finite exaggeration falls back to 1, and the same rule is used wherever Drawn is
        // called, so the box and the drawing agree.
        var f = double.IsFinite(options.Exaggeration) ? options.Exaggeration : 1.0;
        var drawn = block.Atoms.Select(a => Drawn(a, f)).ToArray();
        // The box is taken from the same points that Compose measures, namely drawn atoms,
        // reference sites, perfect circuit steps and annotations, so a shared box holds everything
        // in every frame.
        var native = BoxOf(BoxPoints(block, options, drawn, SceneAnnotations(block, options, drawn)));
        return Stable(native, block, options, f);
    }
    /// <summary>
    /// For a stable box, the box of the block together with its reference positions, padded by
    /// part of the Burgers vector, so that the box does not change from one frame to the next.
    /// </summary>
    private static Box Stable(Box box, DefectBlock block, DefectSceneOptions options, double f)
    {
        // Without StableBox, or for a block with no Burgers vector, the box is the frame's own
        // tight box.
        if (!options.StableBox || block.Burgers is not { } burgers)
            return box;
        var reference = BoxOf(block.Atoms.Select(a => a.Reference));
        // The pad is a multiple of |b| plus half a nearest-neighbour distance. For example, with f
        // = 4, a plastic step present, |b| = 2.5 and a nearest distance of 2.5, the pad is max(2,
        // 2) × 2.5 + 1.25 = 6.25.
        var pad = StablePad(block, f) * burgers.Length + Nearest(block) / 2;
        return Union(new[] { box, Padded(reference, pad) });
    }
    private static double StablePad(DefectBlock block, double f)
        => block.Atoms.Any(a => a.PlasticDisplacement != DefectVector.Zero) ? Math.Max(f / 2, 3 * f / 4 - 1) : f / 2;
    /// <summary>The nearest-neighbour distance of a block, or a fallback where it is not known.</summary>
    public static double Nearest(DefectBlock block)
        => double.IsFinite(block.NearestNeighborDistance) && block.NearestNeighborDistance > 0
            ? block.NearestNeighborDistance : DefaultNearDistance;
    /// <summary>
    /// Where an atom is drawn: the plastic displacement as it is and the elastic one exaggerated,
    /// or the whole displacement exaggerated where there is no plastic part.
    /// </summary>
    public static DefectVector Drawn(DefectAtom atom, double exaggeration)
        => atom.PlasticDisplacement != DefectVector.Zero
            ? atom.Reference + atom.PlasticDisplacement + exaggeration * atom.ElasticDisplacement
            : atom.Reference + exaggeration * atom.Displacement;
    /// <summary>Where the annotations of a block point, whatever the picture is used for.</summary>
    private static List<Annotation> SceneAnnotations(DefectBlock block, DefectSceneOptions options, DefectVector[] drawn)
    {
        var annotations = new List<Annotation>();
        AddBlockAnnotations(block, annotations);
        AddMemberNumbers(block, options, annotations);
        // Wrong bonds are drawn at the displaced positions, so the drawn array has to be built
        // before this call.
        AddWrongBonds(block, drawn, annotations);
        if (block.Circuit is { } circuit && options.ShowCircuit)
            AddCircuit(block, circuit, drawn, options, annotations);
        return annotations;
    }
    /// <summary>Where the displaced positions, the annotations and a perfect circuit reach.</summary>
    private static IEnumerable<DefectVector> BoxPoints(DefectBlock block, DefectSceneOptions options,
        DefectVector[] drawn, List<Annotation> annotations)
    {
        // The reference sites are included too, so the box also holds the undisplaced crystal that
        // ComposePerfect draws with the same box.
        return drawn.Concat(block.Atoms.Select(a => a.Reference))
            .Concat(block.Circuit?.Steps.Select(s => s.Perfect) ?? [])
            .Concat(annotations.SelectMany(a => a.Points));
    }
    /// <summary>The picture of a block, without the colouring: the scene and what is said about it.</summary>
    private static DefectStructure Compose(DefectBlock block, DefectSceneOptions options, double? defectRadius,
        bool perfect, Box? sharedBox = null, IReadOnlyList<DefectAtomClass>? sharedClasses = null, double? sharedLargest = null,
        IReadOnlyList<double?>? memberRadii = null, AtomicStrainResult? measure = null,
        double? sharedBondTop = null)
    {
        ArgumentNullException.ThrowIfNull(block);
        ArgumentNullException.ThrowIfNull(options);
        var f = double.IsFinite(options.Exaggeration) ? options.Exaggeration : 1.0;
        var nearest = Nearest(block);
        var drawn = block.Atoms.Select(a => Drawn(a, f)).ToArray();
        var annotations = SceneAnnotations(block, options, drawn);
        // The box is measured before the perfect switch, so the perfect picture uses the displaced
        // block's box and the two line up when the view toggles between them.
        var box = sharedBox ?? Stable(BoxOf(BoxPoints(block, options, drawn, annotations)), block, options, f);
        if (perfect)
        {
            drawn = block.Atoms.Select(a => a.Reference).ToArray();
            // A perfect block keeps only the perfect circuit; the block annotations, member
            // numbers and wrong bonds are dropped.
            annotations = block.Circuit is { } circuit && options.ShowCircuit
                ? PerfectCircuit(block, circuit) : [];
        }
        // A block with a cell domain is drawn in its own crystal cell, placed by its frame and
        // origin. Any other block is drawn in an orthogonal box around its atoms.
        DefectSceneTransform transform;
        CrystalCell cell;
        Func<DefectVector, (double X, double Y, double Z)> fractional;
        // The cell branch needs both a domain and a cell; a block with a cell but no domain takes
        // the box branch.
        if (block.Domain != null && block.Cell is { } whole)
        {
            transform = DefectSceneTransform.Cell(block.Frame, block.Origin);
            cell = SuiteSceneCell.ForCode(whole.A, whole.B, whole.C, whole.Alpha, whole.Beta, whole.Gamma,
                block.LatticeCode);
            var real = cell;
            // The cell is copied into a local so the lambda captures that local rather than the
            // cell variable, which is reassigned in the other branch.
            fractional = w => real.ToFractional(w.X, w.Y, w.Z);
        }
        else
        {
            // The box holds every drawn point with half a nearest-neighbour distance to spare on
            // each side.
            var min = box.Any ? box.Min : DefectVector.Zero;
            var max = box.Any ? box.Max : DefectVector.Zero;
            // The pad of half a nearest-neighbour distance keeps the atoms on the faces off the
            // cell faces. For example, a box of 0 to 10 with a nearest distance of 2.5 gives an
            // origin shift of 1.25 and a size of 12.5.
            var pad = nearest / 2;
            var origin = new DefectVector(pad, pad, pad) - min;
            var size = max - min + new DefectVector(2 * pad, 2 * pad, 2 * pad);
            transform = DefectSceneTransform.Box(origin);
            // The lattice vectors of the drawn cell: nine numbers, kept on the stack.
            Span<double> basis = stackalloc double[9]
            {
                size.X, 0, 0,
                0, size.Y, 0,
                0, 0, size.Z,
            };
            cell = CrystalCell.FromBasis(basis);
            // The fractional coordinates are along the orthogonal box edges, so they are simply
            // divided by the box size.
            fractional = p => (p.X / size.X, p.Y / size.Y, p.Z / size.Z);
        }
        // The displacement arrows and the bond arrows belong to the displaced block only.
        if (!perfect)
        {
            // These arrows are added after the box has been measured, so the box does not grow to
            // hold them.
            AddDistortionArrows(block, options, f, sharedLargest, annotations);
            AddBondArrows(block, options, measure, drawn, sharedBondTop, annotations);
        }
        // Where an exaggeration above 1 pulls the two sides of a slip step apart, the gap that
        // opens is drawn as a translucent box with dashed edges and a label, so that it is not
        // read as part of the crystal.
        var drawingGap = !perfect && f > 1 && AddDrawingGap(block, f, drawn, annotations);
        var classes = sharedClasses ?? PresentClasses(block);
        // An atom's class must be in the classes list, or this indexer throws; the shared classes
        // cover every frame's atoms.
        var colorOf = classes.Select((c, k) => (Class: c, Index: k)).ToDictionary(t => t.Class, t => t.Index);
        // The radius of every atom of a split dislocation's own line, so that each line is drawn
        // at its own size.
        var radii = MemberRadiusOfAtom(block, memberRadii);
        var atoms = new CrystalAtom[block.Atoms.Count];
        for (var k = 0; k < atoms.Length; k++)
        {
            var atom = block.Atoms[k];
            var (X, Y, Z) = fractional(transform.ToWorld(drawn[k]));
            atoms[k] = new CrystalAtom(Label(atom, k), atom.Element, X, Y, Z)
            {
                Group = colorOf[atom.Class],
                Radius = atom.Class == DefectAtomClass.SubstitutionalDefect
                    ? radii.TryGetValue(k, out var r) ? r : defectRadius : null,
                SourceIndex = k,
            };
        }
        if (!perfect && options.ShowVoidSites)
        {
            var atomsWithSites = new List<CrystalAtom>();
            atomsWithSites.AddRange(atoms);
            // The void markers are appended after the real atoms, so SourceIndex on a void refers
            // to VoidSites and not to Atoms.
            atomsWithSites.AddRange(VoidMarkers(block, transform, fractional, NearReach(block, options)));
            atoms = atomsWithSites.ToArray();
        }
        // A perfect block keeps the bonds of the reference coordinates; a displaced block has its
        // own.
        var bonds = (perfect ? block.ReferenceBonds : block.Bonds)
            .Select(b => new CrystalBond(b.Item1, b.Item2, LatticeShift.Zero))
            .ToArray();
        var items = new List<SceneItem>();
        var labels = new List<string>();
        var draggable = new HashSet<int>();
        var linesAt = DraggableLineAnnotations(block, options, annotations);
        for (var k = 0; k < annotations.Count; k++)
        {
            // Annotation ids are negative and counted from -1, so they never clash with atom
            // indices, which start at 0.
            var id = -(k + 1);
            if (linesAt.Contains(k))
                draggable.Add(id);
            // One annotation can build several items, and each item gets the same id and readout
            // text, so labels stays parallel to items.
            foreach (var item in annotations[k].Build(transform, nearest, id))
            {
                items.Add(item);
                labels.Add(annotations[k].Text);
            }
        }
        var crystal = new CrystalStructure(cell, atoms, bonds)
        {
            Groups = new ReadOnlyCollection<CrystalAtomGroup>(
                new List<CrystalAtomGroup>(classes.Select(c => new CrystalAtomGroup(Classes[c].Name, Classes[c].Color)))),
            Annotations = items,
        };
        return new DefectStructure(crystal, labels)
        {
            Transform = transform,
            LineIds = draggable,
            HasDrawingGap = drawingGap,
        };
    }
    /// <summary>
    /// The bonds across which a slip step and an exaggerated elastic displacement open a gap in
    /// the drawing: the plastic offset of the two ends is at least a quarter of the slip step, and
    /// their elastic offset points against it by more than half of it.
    /// </summary>
    public static IReadOnlyList<int> DrawingGapBonds(DefectBlock block)
    {
        ArgumentNullException.ThrowIfNull(block);
        // The slip step is |b| where there is a Burgers vector, and the nearest-neighbour distance
        // otherwise.
        var nearest = block.Burgers is { } b && b.Length > 0 ? b.Length : Nearest(block);
        var gaps = new List<int>();
        for (var k = 0; k < block.Bonds.Count; k++)
        {
            var (i, j) = block.Bonds[k];
            // A bond whose ends are not atoms of the block is skipped.
            if (i < 0 || j < 0 || i >= block.Atoms.Count || j >= block.Atoms.Count)
                continue;
            // The plastic offset of the two ends.
            var over = block.Atoms[j].PlasticDisplacement - block.Atoms[i].PlasticDisplacement;
            var length = over.Length;
            // Plastic offsets below a quarter of the step are ignored. For example, with |b| = 2.5
            // the offset must be at least 0.625.
            if (length < 0.25 * nearest)
                continue;
            var elastic = block.Atoms[j].ElasticDisplacement - block.Atoms[i].ElasticDisplacement;
            // Here the elastic offset projected on the plastic offset has to point against it by
            // more than half the offset's length. For example, with a length of 2.5 the projection
            // must be below -1.25.
            if (elastic.Dot(over) / length >= -0.5 * length)
                continue;
            gaps.Add(k);
        }
        return gaps;
    }
    /// <summary>The label of the drawing gap.</summary>
    public static string DrawingGapLabel(double exaggeration)
        => $"Drawing gap ({(exaggeration - 1).ToString("0.0", CultureInfo.InvariantCulture)} b), not in the crystal";
    /// <summary>The readout that explains the drawing gap.</summary>
    public static string DrawingGapNotice(double exaggeration)
        => $"Exaggeration {exaggeration.ToString("0.0", CultureInfo.InvariantCulture)} scales only the elastic displacement. The slip step " +
           "stays b, so the drawing opens a gap of " +
           $"{(exaggeration - 1).ToString("0.0", CultureInfo.InvariantCulture)} b above the slip " +
           "plane that is not in the crystal. Set Exaggeration to 1 to close it.";
    /// <summary>The colour of the drawing gap's edges and label.</summary>
    public static readonly Rgba DrawingGapColor = new(0xE6, 0x78, 0x00, 0xFF);
    /// <summary>The translucent fill of the drawing gap's faces.</summary>
    public static readonly Rgba DrawingGapFillColor = new(0xE6, 0x78, 0x00, 0x28);
    private static bool AddDrawingGap(DefectBlock block, double f, DefectVector[] drawn, List<Annotation> annotations)
    {
        var gaps = DrawingGapBonds(block);
        if (gaps.Count == 0)
            return false;
        var nearest = Nearest(block);
        var halo = 0.15 * nearest;
        double along = 0, across = 0, normal = 0;
        foreach (var k in gaps)
        {
            var (i, j) = block.Bonds[k];
            var over = block.Atoms[j].PlasticDisplacement - block.Atoms[i].PlasticDisplacement;
            along = Math.Max(along, Math.Abs(over.X));
            across = Math.Max(across, Math.Abs(over.Y));
            normal = Math.Max(normal, Math.Abs(over.Z));
        }
        // Each side of the step moves out by a further (f - 1)/2 of the offset, so the half-widths
        // grow with the exaggeration per axis, plus a halo of 0.15 of the nearest-neighbour
        // distance.
        var excess = (f - 1) / 2;
        // The midpoints are taken from the drawn positions, so the box sits where the gap appears
        // on screen.
        DefectVector Midpoint(int k) => 0.5 * (drawn[block.Bonds[k].Item1] + drawn[block.Bonds[k].Item2]);
        var boxAll = BoxOf(gaps.Select(Midpoint));
        var hx = excess * along + halo;
        var hy = excess * across + halo;
        var hz = excess * normal + halo;
        var min = boxAll.Min - new DefectVector(hx, hy, hz);
        var max = boxAll.Max + new DefectVector(hx, hy, hz);
        var label = DrawingGapNotice(f);
        // Corner c reads bit 0 as x, bit 1 as y and bit 2 as z, picking max where the bit is set.
        // The six faces below are the pairs of opposite sides, each listed round its edge loop.
        DefectVector Corner(int c) => new(
            (c & 1) == 0 ? min.X : max.X,
            (c & 2) == 0 ? min.Y : max.Y,
            (c & 4) == 0 ? min.Z : max.Z);
        void Face(int a, int b, int c, int d)
        {
            annotations.Add(new Annotation(DefectAnnotationKind.Polygon,
                [Corner(a), Corner(b), Corner(c), Corner(d)], Label: null, label, DrawingGapFillColor)
            { Overlay = true });
        }
        Face(0, 1, 3, 2);
        Face(4, 5, 7, 6);
        Face(0, 1, 5, 4);
        Face(2, 3, 7, 6);
        Face(0, 2, 6, 4);
        Face(1, 3, 7, 5);
        var edges = new List<DefectVector>();
        // Each edge is emitted once, from the corner whose bit is clear to the corner with that
        // bit set, so the result is 12 edges as point pairs, which is the pair layout the dashed
        // Lines build expects.
        for (var c = 0; c < 8; c++)
        {
            foreach (var bit in new[] { 1, 2, 4 })
            {
                if ((c & bit) != 0)
                    continue;
                edges.AddRange([Corner(c), Corner(c | bit)]);
            }
        }
        annotations.Add(new Annotation(DefectAnnotationKind.Lines, edges, Label: null, label, DrawingGapColor, 1.5f)
        { Dash = 6f, Overlay = true });
        var at = new DefectVector((min.X + max.X) / 2, max.Y + 0.3 * Nearest(block), (min.Z + max.Z) / 2);
        annotations.Add(new Annotation(DefectAnnotationKind.Text, [at], DrawingGapLabel(f), label, DrawingGapColor));
        return true;
    }
    /// <summary>
    /// The sites a void search lists that are near enough to the defect and inside the drawn cell,
    /// as void atoms of the structure.
    /// </summary>
    /// <param name="block">The block whose sites are drawn.</param>
    /// <param name="transform">How the block is drawn.</param>
    /// <param name="fractional">Maps a drawn position to its fractional coordinates in the cell.</param>
    /// <param name="reach">How far from the defect a site is drawn.</param>
    private static IEnumerable<CrystalAtom> VoidMarkers(DefectBlock block, DefectSceneTransform transform,
        Func<DefectVector, (double X, double Y, double Z)> fractional, double reach)
    {
        for (var k = 0; k < block.VoidSites.Count; k++)
        {
            var position = block.VoidSites[k].Position;
            // For a composed defect the distance is to the nearest member centre, not to the
            // shared core.
            var nearest = block.Members.Count > 1
                ? block.Members.Min(m => position.DistanceTo(m.Center))
                : position.DistanceTo(block.Core);
            // A site on the defect itself, or beyond the reach, is not drawn.
            if (nearest < 1e-6 || nearest > reach)
                continue;
            // A block drawn in its own cell keeps the sites inside its domain; a box keeps the
            // sites strictly inside it, away from its faces.
            var (X, Y, Z) = fractional(transform.ToWorld(position));
            var inCell = transform.Frame is not null
                ? block.Domain is not null && block.Domain.Contains(position)
                : X is > 1e-6 and < 0.999999 && Y is > 1e-6 and < 0.999999 && Z is > 1e-6 and < 0.999999;
            if (!inCell)
                continue;
            yield return new CrystalAtom(VoidLabel(block.VoidSites[k], k), "Va", X, Y, Z)
            { IsVoid = true, SourceIndex = k };
        }
    }
    /// <summary>The label of the <paramref name="index"/>-th void site a search listed.</summary>
    public static string VoidLabel(DefectVoidSite site, int index)
        => $"{site.Kind} void {(index + 1).ToString(CultureInfo.InvariantCulture)}";
    /// <summary>
    /// The radius, in ångström, of the atom that a request puts in its defect.
    /// </summary>
    /// <param name="block">The block, so that the host is told apart from the defect.</param>
    /// <param name="request">What was asked for.</param>
    /// <returns>
    /// For a substitutional defect, the radius of the host element from the viewer's periodic table
    /// times the request's radius ratio; for an interstitial, the requested radius or
    /// <see cref="CrystalDefectGenerator.InterstitialRadii"/>; <see langword="null"/> otherwise.
    /// </returns>
    public static double? DefectRadius(DefectBlock block, DefectRequest request)
    {
        ArgumentNullException.ThrowIfNull(block);
        ArgumentNullException.ThrowIfNull(request);
        switch (request.Kind)
        {
            case DefectKind.SubstitutionalLarger or DefectKind.SubstitutionalSmaller:
                // The host element is the first atom that is not a defect; a block with only
                // defect atoms gives null, and then no radius unless the table holds null.
                var element = block.Atoms.FirstOrDefault(a => a.Class != DefectAtomClass.SubstitutionalDefect)?.Element;
                var ratio = request.RadiusRatio ?? CrystalDefectCatalog.DefaultRadiusRatio(request.Kind);
                return ElementTable.TryGet(element, out var info) ? info.Radius * ratio : null;
            case DefectKind.Interstitial:
                var interstitial = string.IsNullOrWhiteSpace(request.InterstitialElement)
                    ? "C" : request.InterstitialElement.Trim();
                return request.InterstitialRadius
                       ?? (CrystalDefectGenerator.InterstitialRadii.TryGetValue(interstitial, out var radius)
                           ? radius : null);
            default:
                return null;
        }
    }
    /// <summary>
    /// The radius of the atom that each defect of a composed request puts in, by member, so that
    /// the lines of a split dislocation can be drawn at their own sizes.
    /// </summary>
    public static IReadOnlyList<double?>? DefectRadii(DefectBlock block, DefectRequest request)
    {
        ArgumentNullException.ThrowIfNull(block);
        ArgumentNullException.ThrowIfNull(request);
        // Radii per member are only given when the request lists exactly one defect for each
        // member, so index k of the list is member k.
        if (block.Members.Count < 2 || request.Defects is not { Count: var count } || count != block.Members.Count)
            return null;
        var radii = new List<double?>();
        radii.AddRange(request.Defects.Select(item => DefectRadius(block, item)));
        return radii;
    }
    private static Dictionary<int, double?> MemberRadiusOfAtom(DefectBlock block,
        IReadOnlyList<double?>? memberRadii)
    {
        var radiusOf = new Dictionary<int, double?>();
        if (memberRadii == null || block.Members.Count < 2 || memberRadii.Count != block.Members.Count)
            return radiusOf;
        for (var member = 0; member < block.Members.Count; member++)
        {
            foreach (var atom in block.Members[member].Atoms)
                radiusOf[atom] = memberRadii[member];
        }
        return radiusOf;
    }
    /// <summary>The text of a member's number, with the selected one marked.</summary>
    public static string MemberNumberText(int member, int selected)
    {
        var number = (member + 1).ToString(CultureInfo.InvariantCulture);
        return member == selected ? $"{number}, selected" : number;
    }
    /// <summary>A number beside each member of a composed defect, with the selected one marked.</summary>
    private static void AddMemberNumbers(DefectBlock block, DefectSceneOptions options, List<Annotation> annotations)
    {
        if (block.Members.Count < 2)
            return;
        var r = 0.4 * Nearest(block);
        for (var k = 0; k < block.Members.Count; k++)
        {
            var text = MemberNumberText(k, options.SelectedMember);
            annotations.Add(new Annotation(DefectAnnotationKind.Text,
                [block.Members[k].Center + new DefectVector(r, r, 0)], Label: null, text, PlaneColor)
            { Role = NumberRole });
        }
    }
    /// <summary>Whether a member is one of the lines a split dislocation is composed from.</summary>
    private static bool IsLineMember(DefectMember member)
        => member.Kind is DefectKind.EdgeDislocation or DefectKind.ScrewDislocation;
    /// <summary>
    /// The annotations that are the draggable lines: the line member's own where a member is
    /// chosen, and the lines of all of the composed dislocation otherwise.
    /// </summary>
    private static IReadOnlySet<int> DraggableLineAnnotations(
        DefectBlock block, DefectSceneOptions options, List<Annotation> annotations)
    {
        var draggable = new HashSet<int>();
        var line = -1;
        if (block.Members.Count > 1)
        {
            var selected = options.SelectedMember;
            // With a member chosen that is not a line, or an index out of range, nothing can be
            // dragged.
            if (selected < 0 || selected >= block.Members.Count || !IsLineMember(block.Members[selected]))
                return draggable;
            // The selected member's line is found by counting the line members before it, which
            // assumes the line annotations come in member order.
            line = block.Members.Take(selected).Count(IsLineMember);
        }
        var lines = 0;
        var labels = 0;
        for (var k = 0; k < annotations.Count; k++)
        {
            var sibling = annotations[k].Role switch
            {
                "dislocation-line" => lines++,
                "dislocation-label" => labels++,
                _ => -2,
            };
            // -2 marks annotations that are neither lines nor labels; a line of -1 means every
            // line can be dragged.
            if (sibling == -2 || (line >= 0 && sibling != line))
                continue;
            draggable.Add(k);
        }
        return draggable;
    }
    /// <summary>The label drawn next to one atom: its element and its number in the cell.</summary>
    public static string Label(DefectAtom atom, int index) => $"{atom.Element}{index + 1}";
    /// <summary>
    /// The atom planes of a block along z, numbered up from the bottom of the crystal, and the one
    /// the core is on.
    /// </summary>
    public static AtomPlanes Planes(DefectBlock block)
    {
        ArgumentNullException.ThrowIfNull(block);
        var count = block.Atoms.Count;
        var planeOf = new int[count];
        if (count == 0)
            return new AtomPlanes(planeOf, 0, 0);
        var tolerance = 0.25 * Nearest(block);
        var planes = 0;
        var last = double.NaN;
        // The atoms are taken in order of reference z, and a jump of more than a quarter of the
        // nearest-neighbour distance starts a new plane. The last value starts as NaN, so the
        // first comparison is false and the first plane is 0.
        foreach (var k in Enumerable.Range(0, count).OrderBy(k => block.Atoms[k].Reference.Z))
        {
            var z = block.Atoms[k].Reference.Z;
            if (z - last > tolerance)
                planes++;
            planeOf[k] = planes;
            last = z;
        }
        // The core plane is the plane of the atom whose reference z is nearest to the core's.
        var core = Enumerable.Range(0, count).MinBy(k => Math.Abs(block.Atoms[k].Reference.Z - block.Core.Z));
        return new AtomPlanes(planeOf, planes + 1, planeOf[core]);
    }
    /// <summary>The colouring of one block: atom colours, legend and which atoms are hidden.</summary>
    /// <param name="shearStress">
    /// One value per atom for the shear stress or the measured strain colouring, or
    /// <see langword="null"/> where there is none: see <see cref="ShearStressOverShearModulus"/>.
    /// </param>
    public static DefectAppearance ComposeAppearance(DefectBlock block, DefectSceneOptions options,
        IReadOnlyList<double>? shearStress = null)
        => ComposeAppearance(block, options, PresentClasses(block), scale: null, shearStress);
    private static DefectAppearance ComposeAppearance(DefectBlock block, DefectSceneOptions options,
        IReadOnlyList<DefectAtomClass> classes, ColorScale? scale, IReadOnlyList<double>? shearStress)
    {
        ArgumentNullException.ThrowIfNull(block);
        ArgumentNullException.ThrowIfNull(options);
        var byGroup = ImmutableDictionary.CreateBuilder<int, AtomStyle>();
        if (options.Highlight)
        {
            for (var k = 0; k < classes.Count; k++)
            {
                // The host is made translucent so that the defect reads against it.
                if (classes[k] == DefectAtomClass.Host)
                    byGroup[k] = AtomStyle.Empty with { Opacity = HostOpacity };
                else if (Highlighted.Contains(classes[k]))
                    byGroup[k] = AtomStyle.Empty with { Halo = HaloColor };
            }
        }
        if (shearStress != null && shearStress.Count != block.Atoms.Count)
            throw new ArgumentException("The shear stress must have one value per atom.", nameof(shearStress));
        var color = ColorOf(block, options.ColorMode, options.DisplacementPart, options.StrainComponent,
            scale, shearStress, out var legend);
        var byAtom = ImmutableDictionary.CreateBuilder<int, AtomStyle>();
        var hidden = Hidden(block, options);
        for (var k = 0; k < block.Atoms.Count; k++)
        {
            var value = color(k);
            // Only atoms that are hidden or given a colour get an entry, so ByAtom stays small for
            // the class and element modes.
            if (!hidden[k] && value is null)
                continue;
            // A visible atom keeps Visible null, so it follows the viewer default rather than
            // being forced on.
            byAtom[k] = AtomStyle.Empty with { Visible = hidden[k] ? false : null, Color = value };
        }
        var appearance = CrystalAppearance.Default with
        {
            ShowCell = false,
            ColorScheme = options.ColorMode == DefectColorMode.Element ? AtomColorScheme.Element : AtomColorScheme.Group,
            ByGroup = byGroup.ToImmutable(),
            ByAtom = byAtom.ToImmutable(),
        };
        var entries = options.ColorMode switch
        {
            DefectColorMode.Class => new List<ColorLegendEntry>(
                [.. classes.Select(c => new ColorLegendEntry(Classes[c].Name, Classes[c].Color))]),
            DefectColorMode.Element => block.Atoms.Select(a => a.Element).Distinct(StringComparer.OrdinalIgnoreCase)
                .Select(e => new ColorLegendEntry(e, ElementTable.TryGet(e, out var info) ? info.Color : MissingColor)).ToList(),
            _ => legend,
        };
        return new DefectAppearance(appearance, entries);
    }
    /// <summary>Which atoms the options say must not be drawn.</summary>
    public static bool[] Hidden(DefectBlock block, DefectSceneOptions options)
    {
        ArgumentNullException.ThrowIfNull(block);
        ArgumentNullException.ThrowIfNull(options);
        var hidden = new bool[block.Atoms.Count];
        if (!options.ShowOnlyNear && !options.ShowOnePlane)
            return hidden;
        var reach = NearReach(block, options);
        var planes = Planes(block);
        // The plane offset is clamped into range, so an offset past the last plane shows the last
        // plane rather than none.
        var wanted = planes.Count == 0 ? 0 : Math.Clamp(planes.Core + options.PlaneOffset, 0, planes.Count - 1);
        for (var k = 0; k < hidden.Length; k++)
        {
            hidden[k] = (options.ShowOnlyNear && NearDistanceOf(block, block.Atoms[k], options) > reach)
                || (options.ShowOnePlane && planes.PlaneOf[k] != wanted);
        }
        return hidden;
    }
    /// <summary>
    /// How far an atom is from what is kept on screen: from the glide layer between the given
    /// heights where one is set, and from the defect otherwise.
    /// </summary>
    /// <param name="block">The block the atom is taken from.</param>
    /// <param name="atom">The atom.</param>
    /// <param name="options">Whether and where the glide layer is placed.</param>
    private static double NearDistanceOf(DefectBlock block, DefectAtom atom, DefectSceneOptions options)
    {
        if (options.NearGlidePlaneY is { } plane)
        {
            var top = options.NearGlidePlaneTopY;
            return top is { } t
                ? Math.Max(0.0, Math.Max(plane - atom.Reference.Y, atom.Reference.Y - t))
                : Math.Abs(atom.Reference.Y - plane);
        }
        return DistanceToDefect(block, atom);
    }
    /// <summary>
    /// How far from the defect an atom may be and still be drawn, in ångström: the requested
    /// number of nearest-neighbour distances, or an unlimited reach when the option is off.
    /// </summary>
    /// <param name="block">The block, so that the distance is in its own crystal.</param>
    /// <param name="options">Whether only the atoms near the defect are shown, and how near.</param>
    private static double NearReach(DefectBlock block, DefectSceneOptions options)
        => options.ShowOnlyNear ? (double.IsFinite(options.NearDistance) && options.NearDistance > 0
            ? options.NearDistance : DefaultNearDistance) * Nearest(block)
            : double.PositiveInfinity;
    /// <summary>Whether a block moves its atoms at all: a perfect lattice has no displacement field.</summary>
    public static bool HasDisplacementField(DefectBlock block)
        => block.DisplacementField ?? (block.Layers.Count == 0 && block.WrongBonds.Count == 0 && block.FaultVectorText == null);
    /// <summary>
    /// Which way one atom's arrow is coloured: by the atom's dilatation in a dislocation, and by
    /// the relaxation volume otherwise; shear where that is zero or unknown.
    /// </summary>
    public static ArrowSign SignOf(DefectBlock block, DefectAtom atom)
    {
        // A dislocation is signed by each atom's own dilatation, any other defect by the one
        // relaxation volume of the block, so every arrow of a point defect has the same colour.
        var stress = block.Burgers != null ? atom.Dilatation : block.RelaxationVolume;
        return !double.IsFinite(stress) || stress == 0 ? ArrowSign.Shear
            : stress < 0 ? ArrowSign.Compression : ArrowSign.Expansion;
    }
    /// <summary>The colour of an arrow of each sign.</summary>
    public static Rgba ArrowColor(ArrowSign sign) => sign switch
    {
        ArrowSign.Compression => LowColor,
        ArrowSign.Expansion => HighColor,
        _ => ShearColor,
    };
    /// <summary>
    /// The atoms whose displacement is drawn as an arrow: every visible one that moves by at least
    /// <see cref="ArrowThreshold"/> of the largest displacement.
    /// </summary>
    /// <param name="block">The block whose atoms are thresholded.</param>
    /// <param name="options">The exaggeration the arrows are drawn with.</param>
    /// <param name="largest">The largest displacement of the load, when those of the others are drawn too.</param>
    public static IReadOnlyList<int> ArrowAtoms(DefectBlock block, DefectSceneOptions options,
        double? largest = null)
    {
        ArgumentNullException.ThrowIfNull(block);
        ArgumentNullException.ThrowIfNull(options);
        var part = options.DisplacementPart;
        var top = largest ?? LargestDisplacement(block, part);
        // An exaggeration of zero or less draws no arrows.
        var f = double.IsFinite(options.Exaggeration) ? options.Exaggeration : 1.0;
        // The !(top > 0) test also rejects a NaN top, and so does the f test, since f is finite by
        // the line above.
        if (!options.ShowDistortionArrows || !HasDisplacementField(block) || !(top > 0) || f <= 0)
            return Array.Empty<int>();
        var hidden = Hidden(block, options);
        var atoms = new List<int>();
        atoms.AddRange(Enumerable.Range(0, block.Atoms.Count).Where(
            k => !hidden[k] && Part(block.Atoms[k], part).Length >= ArrowThreshold * top));
        return atoms;
    }
    /// <summary>Where an atom's arrow ends, for the exaggeration asked.</summary>
    /// <param name="block">The block whose atoms moved.</param>
    /// <param name="atom">The atom.</param>
    /// <param name="exaggeration">The drawing's exaggeration.</param>
    /// <param name="largest">The largest displacement of the load, when those of the others are drawn too.</param>
    public static DefectVector ArrowEnd(DefectBlock block, DefectAtom atom, double exaggeration, double? largest = null,
        DefectDisplacementPart part = DefectDisplacementPart.Total)
        => atom.Reference + (ArrowLengthFactor * Nearest(block) * exaggeration
            / (largest ?? LargestDisplacement(block, part))) * Part(atom, part);
    /// <summary>The largest total displacement of any atom in a block, or 0 for an empty block.</summary>
    public static double LargestDisplacement(DefectBlock block)
        => LargestDisplacement(block, DefectDisplacementPart.Total);
    /// <summary>
    /// The largest displacement of any atom in a block, of the chosen part, or 0 for an empty block.
    /// </summary>
    /// <param name="block">The block whose atoms moved.</param>
    /// <param name="part">Whether the total, the elastic or the plastic displacement is measured.</param>
    public static double LargestDisplacement(DefectBlock block, DefectDisplacementPart part)
        => block.Atoms.Count == 0 ? 0.0 : block.Atoms.Max(a => Part(a, part).Length);
    /// <summary>The arrow key of the drawing: what the colour of a displacement arrow means.</summary>
    public static IReadOnlyList<ColorLegendEntry> ArrowLegend(DefectBlock block, DefectSceneOptions options)
    {
        var atoms = ArrowAtoms(block, options);
        return atoms.Count == 0 ? Array.Empty<ColorLegendEntry>()
            : ArrowLegend(block, atoms.Select(k => SignOf(block, block.Atoms[k])),
                LargestDisplacement(block, options.DisplacementPart), options.DisplacementPart);
    }
    /// <summary>The key of the arrows: one entry per sign drawn, then the scale of the longest arrow.</summary>
    private static IReadOnlyList<ColorLegendEntry> ArrowLegend(DefectBlock block, IEnumerable<ArrowSign> signs, double largest,
        DefectDisplacementPart part)
    {
        // As SignOf reads it: each atom's dilatation in a dislocation, the block's relaxation volume otherwise.
        var measure = block.Burgers != null ? "local dilatation" : "relaxation volume";
        var drawn = signs.ToHashSet();
        var entries = new List<ColorLegendEntry>();
        if (drawn.Contains(ArrowSign.Compression))
            entries.Add(new ColorLegendEntry($"Displacement, {measure} < 0", LowColor));
        if (drawn.Contains(ArrowSign.Expansion))
            entries.Add(new ColorLegendEntry($"Displacement, {measure} > 0", HighColor));
        if (drawn.Contains(ArrowSign.Shear))
            entries.Add(new ColorLegendEntry($"Displacement, {measure} zero (shear)", ShearColor));
        entries.Add(new ColorLegendEntry($"Longest arrow: |u| = {G(largest)} Å ({part.ToString().ToLowerInvariant()})", ShearColor));
        return entries;
    }
    /// <summary>The key of the arrows of several blocks drawn to one scale, counting every block's arrows.</summary>
    public static IReadOnlyList<ColorLegendEntry> ArrowLegend(IReadOnlyList<DefectBlock> blocks,
        DefectSceneOptions options)
    {
        ArgumentNullException.ThrowIfNull(blocks);
        if (blocks.Count == 0)
            return Array.Empty<ColorLegendEntry>();
        var part = options.DisplacementPart;
        var largest = blocks.Max(b => LargestDisplacement(b, part));
        // The signs are counted over every frame against the shared largest, so the key lists the
        // signs that any frame actually draws.
        var signs = blocks.SelectMany(b => ArrowAtoms(b, options, largest).Select(k => SignOf(b, b.Atoms[k]))).ToList();
        return signs.Count == 0 ? Array.Empty<ColorLegendEntry>()
            : ArrowLegend(blocks.MaxBy(b => LargestDisplacement(b, part))!, signs, largest, part);
    }
    private static void AddDistortionArrows(DefectBlock block, DefectSceneOptions options, double f,
        double? largest, List<Annotation> annotations)
    {
        foreach (var k in ArrowAtoms(block, options, largest))
        {
            var atom = block.Atoms[k];
            var sign = SignOf(block, atom);
            var part = options.DisplacementPart;
            var shown = Part(atom, part);
            var kind = sign switch
            {
                ArrowSign.Compression => "compression",
                ArrowSign.Expansion => "expansion",
                _ => "shear, no volume change",
            };
            var which = part switch
            {
                DefectDisplacementPart.Elastic => " (elastic part)",
                DefectDisplacementPart.Plastic => " (plastic part)",
                _ => string.Empty,
            };
            var text = $"Displacement of {Label(atom, k)}: u = ({G(shown.X)}, {G(shown.Y)}, {G(shown.Z)}) Å, " +
                       $"|u| = {G(shown.Length)} Å, {kind}{which}";
            annotations.Add(new Annotation(DefectAnnotationKind.Arrow,
                [atom.Reference, ArrowEnd(block, atom, f, largest, part)],
                Label: null, text, ArrowColor(sign), Thin: true));
        }
    }
    /// <summary>
    /// A bond's change over its reference length as a plain number: the fractional one, or
    /// the signed projection on its Burgers vector in ångström.
    /// </summary>
    public static double BondArrowValue(BondStrainMeasure bond, DefectBondArrows mode)
    {
        ArgumentNullException.ThrowIfNull(bond);
        return mode switch
        {
            DefectBondArrows.BondLengthChange => bond.Ratio,
            DefectBondArrows.AlongBurgers => bond.AlongBurgers,
            _ => double.NaN,
        };
    }
    /// <summary>
    /// The longest bond arrow: the largest magnitude of the bond measure over the measured states
    /// that are passed, so that frames drawn together share one scale.
    /// </summary>
    public static double BondArrowTop(IEnumerable<AtomicStrainResult> measures, DefectBondArrows mode)
    {
        ArgumentNullException.ThrowIfNull(measures);
        // Non-finite values, such as the NaN of an unknown mode, are dropped; with none left the
        // top is 0.
        var top = measures.SelectMany(m => m.Bonds).Select(b => BondArrowValue(b, mode)).Where(double.IsFinite)
            .Select(Math.Abs).DefaultIfEmpty(0).Max();
        // Below the noise floor there is nothing to draw.
        return top < MeasuredNoiseFloor ? 0 : top;
    }
    /// <summary>
    /// The indexes into <paramref name="measure"/>.Bonds of the bonds whose arrow is drawn: the
    /// ones whose measure is at least <see cref="ArrowThreshold"/> of the longest, with both ends
    /// visible.
    /// </summary>
    public static IReadOnlyList<int> BondArrowBonds(DefectBlock block, DefectSceneOptions options,
        AtomicStrainResult? measure, double? top = null)
    {
        ArgumentNullException.ThrowIfNull(block);
        ArgumentNullException.ThrowIfNull(options);
        if (measure == null || options.BondArrows == DefectBondArrows.None)
            return Array.Empty<int>();
        var longest = top ?? BondArrowTop([measure], options.BondArrows);
        if (!(longest > 0))
            return Array.Empty<int>();
        var hidden = Hidden(block, options);
        var bondsShown = new List<int>();
        for (var k = 0; k < measure.Bonds.Count; k++)
        {
            var bond = measure.Bonds[k];
            var value = BondArrowValue(bond, options.BondArrows);
            // The negated >= also throws out a NaN ratio.
            if (!double.IsFinite(value) || !(Math.Abs(value) >= ArrowThreshold * longest))
                continue;
            // bond.I and bond.J must be valid atom indices of the block, because the hidden array
            // is indexed by atom.
            if (hidden[bond.I] || hidden[bond.J])
                continue;
            bondsShown.Add(k);
        }
        return bondsShown;
    }
    /// <summary>The key of the bond arrows that a measured state has, or nothing where there are none.</summary>
    public static IReadOnlyList<ColorLegendEntry> BondArrowLegend(DefectBlock block,
        DefectSceneOptions options, AtomicStrainResult? measure)
    {
        ArgumentNullException.ThrowIfNull(options);
        if (measure == null)
            return Array.Empty<ColorLegendEntry>();
        var top = BondArrowTop([measure], options.BondArrows);
        return BondArrowLegend(options, BondArrowBonds(block, options, measure, top).Select(k => measure.Bonds[k]), top);
    }
    /// <summary>
    /// The key of one bond-arrow frame: each arrow's own direction, and what the longest arrow
    /// means, over the bonds the frame draws.
    /// </summary>
    /// <param name="options">Which measure the arrows are of, and how many are drawn.</param>
    /// <param name="shown">The measured bonds that this frame draws.</param>
    /// <param name="top">The measure of the longest arrow.</param>
    public static IReadOnlyList<ColorLegendEntry> BondArrowLegend(DefectSceneOptions options,
        IEnumerable<BondStrainMeasure> shown, double top)
    {
        ArgumentNullException.ThrowIfNull(options);
        ArgumentNullException.ThrowIfNull(shown);
        var values = shown.Select(b => BondArrowValue(b, options.BondArrows)).ToList();
        if (values.Count == 0)
            return Array.Empty<ColorLegendEntry>();
        if (options.BondArrows == DefectBondArrows.AlongBurgers)
        {
            return new[]
            {
                new ColorLegendEntry("Relative displacement along b, arrow along the bond", BurgersColor),
                new ColorLegendEntry($"Longest bond arrow: {G(top)} Å along b", BurgersColor),
            };
        }
        var entries = new List<ColorLegendEntry>();
        if (values.Any(v => v < 0))
            entries.Add(new ColorLegendEntry("Bond shortened (Δd/d₀ < 0)", LowColor));
        if (values.Any(v => v > 0))
            entries.Add(new ColorLegendEntry("Bond lengthened (Δd/d₀ > 0)", HighColor));
        entries.Add(new ColorLegendEntry($"Longest bond arrow: |Δd/d₀| = {G(top)}", ShearColor));
        return entries;
    }
    /// <summary>
    /// Bond-length or Burgers-projection arrows at the midpoint of every drawn bond. In the first
    /// measure there are two arrows per bond, coloured by the sign, at one fixed length scale; in
    /// the second there is one arrow along the bond, with its length and direction taken from the
    /// projection on <c>b</c>.
    /// </summary>
    private static void AddBondArrows(DefectBlock block, DefectSceneOptions options,
        AtomicStrainResult? measure, DefectVector[] drawn, double? top, List<Annotation> annotations)
    {
        if (measure == null)
            return;
        var longest = top ?? BondArrowTop([measure], options.BondArrows);
        foreach (var k in BondArrowBonds(block, options, measure, longest))
        {
            var bond = measure.Bonds[k];
            var along = drawn[bond.J] - drawn[bond.I];
            var length = along.Length;
            // A bond with two ends at the same drawn point has no direction, so no arrow is drawn
            // for it.
            if (length <= 0)
                continue;
            var direction = along / length;
            var origin = drawn[bond.I] + 0.5 * along;
            var value = BondArrowValue(bond, options.BondArrows);
            var fraction = Math.Abs(value) / longest;
            var subject = $"Bond {Label(block.Atoms[bond.I], bond.I)}–{Label(block.Atoms[bond.J], bond.J)}";
            // The arrows are placed at the midpoint of the bond.
            if (options.BondArrows == DefectBondArrows.AlongBurgers)
            {
                // The single Burgers arrow is centred on the midpoint and reaches half the bond
                // times the fraction each way; its direction comes from the sign of the value.
                var offset = 0.5 * fraction * length * Math.Sign(value) * direction;
                annotations.Add(new Annotation(DefectAnnotationKind.Arrow, [origin - offset, origin + offset], Label: null,
                    $"{subject}: relative displacement along b = {G(value)} Å", BurgersColor, 2) { OnBond = true });
                continue;
            }
            var d = block.Atoms[bond.J].Position.DistanceTo(block.Atoms[bond.I].Position);
            // The reference length is recovered as d / (1 + Δd/d₀). For example, d = 2.6 with a
            // value of 0.04 gives d₀ = 2.5.
            var readout = $"{subject}: d = {G(d)} Å, d₀ = {G(d / (1 + value))} Å, Δd/d₀ = {G(value)}";
            var color = value < 0 ? LowColor : HighColor;
            // With a bond of 2.5, the gap is 0.125 on each side, and the longest arrow ends 0.125
            // + 0.8 × 1.25 = 1.125 from the midpoint.
            var gap = BondArrowGap * length / 2;
            var arrow = gap + BondArrowLengthFactor * fraction * length / 2;
            // The two halves start a small gap apart at the midpoint and point outwards for a
            // longer bond, inwards for a shorter one.
            foreach (var sign in new[] { -1.0, +1.0 })
            {
                var tail = origin + sign * gap * direction;
                var head = origin + sign * arrow * direction;
                annotations.Add(new Annotation(DefectAnnotationKind.Arrow,
                        value < 0 ? [head, tail] : [tail, head], Label: null, readout, color, 2)
                { OnBond = true });
            }
        }
    }
    /// <summary>A number for a readout: up to four decimals, or scientific notation for a very small one.</summary>
    private static string G(double value)
        => Math.Abs(value) is > 0 and < 5E-5 ? value.ToString("0.##E+0", CultureInfo.InvariantCulture)
            : value.ToString("0.####", CultureInfo.InvariantCulture);
    /// <summary>How far an atom is from the defect: a line is measured across in the xy plane, a planar fault along y, and a point defect in space.</summary>
    public static double DistanceToDefect(DefectBlock block, DefectAtom atom)
    {
        // A composite is measured to its own members: an atom near one line of it may be far
        // from the average of all of them.
        if (block.Members.Count > 1)
        {
            return block.Members.Min(m =>
            {
                var d = atom.Reference - m.Center;
                return IsLineMember(m) ? Math.Sqrt(d.X * d.X + d.Y * d.Y) : d.Length;
            });
        }
        var r = atom.Reference - block.Core;
        // Any dislocation is measured in the xy plane, that is across a line along z.
        if (block.Circuit != null || block.Burgers != null)
            return Math.Sqrt(r.X * r.X + r.Y * r.Y);
        if (block.Layers.Count > 0 || block.WrongBonds.Count > 0 || block.FaultVectorText != null)
            return Math.Abs(r.Y);
        return r.Length;
    }
    /// <summary>
    /// The largest absolute dilatation of a block, leaving out the values that could not be computed.
    /// </summary>
    public static double LargestDilatation(DefectBlock block)
        => block.Atoms.Select(a => a.Dilatation).Where(double.IsFinite)
            .Select(Math.Abs).DefaultIfEmpty(0).Max();
    /// <summary>Whether the mode colours every atom by a value of its own.</summary>
    public static bool UsesAtomValues(DefectColorMode mode)
        => mode is DefectColorMode.VolumetricStrain or DefectColorMode.VonMisesStrain
            or DefectColorMode.Displacement or DefectColorMode.Dilatation;
    /// <summary>
    /// The per-atom value drawn under a measured strain mode: the volumetric strain <c>tr ε</c>,
    /// the von Mises shear strain, a single Cartesian component, or the rotation about z.
    /// </summary>
    /// <param name="measure">A finished measurement.</param>
    /// <param name="mode">A measured strain mode.</param>
    /// <param name="component">The Cartesian component asked for; ignored by the other modes.</param>
    public static double[] MeasuredStrainValues(AtomicStrainResult measure, DefectColorMode mode,
        DefectStrainComponent component)
    {
        ArgumentNullException.ThrowIfNull(measure);
        Func<AtomStrainMeasure, double> value = mode switch
        {
            DefectColorMode.VolumetricStrain => m => m.Strain.Trace,
            DefectColorMode.VonMisesStrain => m => m.Lagrange.VonMises,
            DefectColorMode.StrainComponent => component switch
            {
                DefectStrainComponent.XX => m => m.Strain.XX,
                DefectStrainComponent.YY => m => m.Strain.YY,
                DefectStrainComponent.ZZ => m => m.Strain.ZZ,
                DefectStrainComponent.XY => m => m.Strain.XY,
                DefectStrainComponent.XZ => m => m.Strain.XZ,
                DefectStrainComponent.YZ => m => m.Strain.YZ,
                DefectStrainComponent.RotationZ => m => m.Rotation.Z,
                _ => throw new ArgumentOutOfRangeException(nameof(component)),
            },
            _ => throw new ArgumentOutOfRangeException(nameof(mode), "Not a measured strain color."),
        };
        return measure.Atoms.Select(value).ToArray();
    }
    /// <summary>
    /// The largest magnitude of measured strain among <paramref name="frames"/>: the shared scale
    /// for the measured strain modes, so that a state of higher stress is drawn as itself and not
    /// rescaled to full red.
    /// </summary>
    /// <param name="frames">One per-atom set of measured numbers per frame.</param>
    public static double MeasuredTop(IEnumerable<IReadOnlyList<double>> frames)
    {
        ArgumentNullException.ThrowIfNull(frames);
        // This is the plain maximum, not the percentile, so one outlying atom does set the
        // measured strain scale.
        var top = frames.SelectMany(f => f).Where(double.IsFinite).Select(Math.Abs).DefaultIfEmpty(0).Max();
        // Below the noise floor, a value is numerical rounding and draws no band.
        return top < MeasuredNoiseFloor ? 0.0 : top;
    }
    private static (string Name, string Units) MeasuredName(DefectColorMode mode, DefectStrainComponent component)
    {
        switch (mode)
        {
            case DefectColorMode.VolumetricStrain:
                return ("Volumetric strain tr ε", "");
            case DefectColorMode.VonMisesStrain:
                return ("von Mises shear strain η", "");
        }
        return component switch
        {
            DefectStrainComponent.XX => ("εxx", ""),
            DefectStrainComponent.YY => ("εyy", ""),
            DefectStrainComponent.ZZ => ("εzz", ""),
            DefectStrainComponent.XY => ("εxy", ""),
            DefectStrainComponent.XZ => ("εxz", ""),
            DefectStrainComponent.YZ => ("εyz", ""),
            _ => ("ωz", " rad"),
        };
    }
    /// <summary>
    /// What the box's edges are: its frame directions as <c>[uvw]</c> indices, or nothing where a
    /// direction is not a low index.
    /// </summary>
    private static string? AxesText(DefectBlock block)
    {
        if (block.Frame.Count != 3)
            return null;
        var x = DirectionIndices(block, block.Frame[0]);
        var y = DirectionIndices(block, block.Frame[1]);
        var z = DirectionIndices(block, block.Frame[2]);
        if (x is null || y is null || z is null)
            return null;
        if (block.Burgers.HasValue)
            return $"x = [{x}] glide direction, y = [{y}] slip plane normal, z = [{z}] line";
        return block.Layers.Count > 0
            ? $"x = [{x}] and z = [{z}] in the layer plane, y = [{y}] layer normal"
            : $"x = [{x}], y = [{y}], z = [{z}], the cell axes";
    }
    /// <summary>
    /// The shear stress over the shear modulus on the glide plane, in the shear direction of the
    /// Burgers vector: twice the resolved strain, and NaN where the strain is not defined.
    /// </summary>
    public static double[] ShearStressOverShearModulus(DefectBlock block,
        IReadOnlyList<SymmetricTensor> strain)
    {
        ArgumentNullException.ThrowIfNull(block);
        ArgumentNullException.ThrowIfNull(strain);
        if (strain.Count != block.Atoms.Count)
            throw new ArgumentException("The strain must have one tensor per atom.", nameof(strain));
        var normal = new DefectVector(0, 1, 0);
        var along = ShearDirection(block);
        var stress = new double[strain.Count];
        for (var k = 0; k < stress.Length; k++)
            stress[k] = strain[k].IsDefined ? 2 * strain[k].Resolved(normal, along) : double.NaN;
        return stress;
    }
    /// <summary>
    /// Which shear stress component a block is coloured by: σ<sub>yz</sub> where its shear
    /// direction is along z, σ<sub>xy</sub> otherwise.
    /// </summary>
    public static string ShearStressComponent(DefectBlock block)
    {
        ArgumentNullException.ThrowIfNull(block);
        return Math.Abs(ShearDirection(block).Z) > 0.99 ? "σ_yz" : "σ_xy";
    }
    private static DefectVector ShearDirection(DefectBlock block)
    {
        if (block.Burgers is not { } burgers)
            return new DefectVector(1, 0, 0);
        // Only the x and z parts of b are kept, because y is the glide normal. A b almost along y
        // falls back to x.
        var edge = new DefectVector(burgers.X, 0, burgers.Z);
        return edge.Length > MeasuredNoiseFloor * burgers.Length && edge.Length > 0
            ? edge.Normalized() : new DefectVector(1, 0, 0);
    }
    /// <summary>
    /// The shear stress scale of the load curve, taken at its top percentile so that one
    /// isolated atom cannot paint the whole picture a single colour, or 0 where no step carries one.
    /// </summary>
    public static double ShearStressTop(IEnumerable<IReadOnlyList<double>> frames)
    {
        ArgumentNullException.ThrowIfNull(frames);
        var values = frames.SelectMany(f => f).Where(double.IsFinite).Select(Math.Abs).ToArray();
        if (values.Length == 0)
            return 0;
        Array.Sort(values);
        // This takes the ceil(0.95 n)-th smallest magnitude. For example, n = 100 gives index 94,
        // so the top five values are clipped to full colour.
        return values[(int)Math.Ceiling(ShearStressPercentile * values.Length) - 1];
    }
    private static Func<int, Rgba?> ColorOf(DefectBlock block, DefectColorMode mode, DefectDisplacementPart part,
        DefectStrainComponent strainComponent, ColorScale? scale, IReadOnlyList<double>? shearStress,
        out IReadOnlyList<ColorLegendEntry> legend)
    {
        legend = Array.Empty<ColorLegendEntry>();
        switch (mode)
        {
            case DefectColorMode.VolumetricStrain:
            case DefectColorMode.VonMisesStrain:
            case DefectColorMode.StrainComponent:
                var values = shearStress;
                var (name, units) = MeasuredName(mode, strainComponent);
                if (values == null)
                {
                    legend = new[] { new ColorLegendEntry($"{name} not computed", MissingColor) };
                    return _ => MissingColor;
                }
                // A scale shared across frames overrides the block's own, so colours compare
                // between steps.
                var top = scale?.ValuesTop ?? MeasuredTop([values]);
                var extent = top.ToString("0.####", CultureInfo.InvariantCulture);
                var zero = mode == DefectColorMode.StrainComponent && AxesText(block) is { } axes
                    ? $"{name} = 0 ({axes})" : $"{name} = 0";
                var measured = new List<ColorLegendEntry>();
                if (mode == DefectColorMode.VonMisesStrain)
                {
                    measured.Add(new ColorLegendEntry(zero, NeutralColor));
                    measured.Add(new ColorLegendEntry($"{name} = {extent}{units} (max)", HighColor));
                }
                else
                {
                    measured.Add(new ColorLegendEntry($"{name} = -{extent}{units}", LowColor));
                    measured.Add(new ColorLegendEntry(zero, NeutralColor));
                    measured.Add(new ColorLegendEntry($"{name} = +{extent}{units} (max)", HighColor));
                }
                if (values.Any(v => !double.IsFinite(v)))
                    measured.Add(new ColorLegendEntry(ShearStressMissingText, MissingColor));
                legend = measured;
                Rgba? ScaleMeasured(int k)
                {
                    var v = values[k];
                    if (!double.IsFinite(v))
                        return MissingColor;
                    // Values inside the noise floor are drawn neutral, so rounding error gets no
                    // tint.
                    if (Math.Abs(v) < MeasuredNoiseFloor || top == 0)
                        return NeutralColor;
                    // Values above the shared top, which happen with the percentile scale, are
                    // clamped to the end colour.
                    var fraction = (float)Math.Min(1, Math.Abs(v) / top);
                    return Rgba.Lerp(NeutralColor, v < 0 ? LowColor : HighColor, fraction);
                }
                return ScaleMeasured;
            case DefectColorMode.ShearStress:
                var stress = shearStress;
                var component = ShearStressComponent(block);
                if (stress == null)
                {
                    legend = new[] { new ColorLegendEntry($"Shear stress {component}/μ not computed", MissingColor) };
                    return _ => MissingColor;
                }
                var max = scale?.ValuesTop ?? ShearStressTop([stress]);
                var text = max.ToString("0.####", CultureInfo.InvariantCulture);
                var band = new List<ColorLegendEntry>
                {
                    new($"Shear stress {component}/μ = -{text}", LowColor),
                    new($"Shear stress {component}/μ = 0", NeutralColor),
                    new($"Shear stress {component}/μ = +{text}", HighColor),
                };
                if (stress.Any(v => !double.IsFinite(v)))
                    band.Add(new ColorLegendEntry(ShearStressMissingText, MissingColor));
                legend = band;
                Rgba? Stressed(int k)
                {
                    var v = stress[k];
                    if (!double.IsFinite(v))
                        return MissingColor;
                    if (v == 0 || max == 0)
                        return NeutralColor;
                    var fraction = (float)Math.Min(1, Math.Abs(v) / max);
                    return Rgba.Lerp(NeutralColor, v < 0 ? LowColor : HighColor, fraction);
                }
                return Stressed;
            case DefectColorMode.Displacement:
                var top0 = scale?.DisplacementTop ?? LargestDisplacement(block, part);
                var shown = "|u|" + PartSuffix(part);
                legend = new[]
                {
                    new ColorLegendEntry($"{shown} = 0 Å", LowColor),
                    new ColorLegendEntry($"{shown} = {top0.ToString("0.###", CultureInfo.InvariantCulture)} Å", HighColor),
                };
                // The displacement mode runs from blue at 0 to red at the top. Lerp is given the
                // unclamped ratio, which reaches 1 at the top.
                return k => top0 > 0 ? Rgba.Lerp(LowColor, HighColor, (float)(Part(block.Atoms[k], part).Length / top0)) : LowColor;
            case DefectColorMode.Dilatation:
                var top1 = scale?.DilatationTop ?? LargestDilatation(block);
                var classes = new List<ColorLegendEntry>
                {
                    new("Compression (Δ < 0)", LowColor),
                    new("No dilatation (Δ = 0)", NeutralColor),
                    new("Tension (Δ > 0)", HighColor),
                };
                if (block.Atoms.Any(a => !double.IsFinite(a.Dilatation)))
                    classes.Add(new ColorLegendEntry("Δ not computed", MissingColor));
                legend = classes;
                return k =>
                {
                    var d = block.Atoms[k].Dilatation;
                    // 0 is exactly the unstrained lattice, so it is neutral and not missing,
                    // and a zero range is drawn flat.
                    if (!double.IsFinite(d))
                        return MissingColor;
                    if (d == 0 || top1 == 0)
                        return NeutralColor;
                    var fraction = (float)Math.Min(1, Math.Abs(d) / top1);
                    return Rgba.Lerp(NeutralColor, d < 0 ? LowColor : HighColor, fraction);
                };
            default:
                return _ => null;
        }
    }
    private static void AddBlockAnnotations(DefectBlock block, List<Annotation> annotations)
    {
        foreach (var item in block.Annotations)
        {
            var legend = item.Role switch
            {
                "vacant-site" => "Vacant site",
                "dislocation-line" => DirectionIndices(block, block.Frame[2]) is { } direction
                    ? $"Dislocation line, along [{direction}]" : "Dislocation line",
                "glide-plane" => PlaneIndices(block, block.Frame[1]) is { } plane
                    ? $"Glide plane ({plane})" : "Glide plane",
                "burgers" => BurgersText(block),
                "fault-plane" => item.Text ?? "Intrinsic stacking fault, on a {111} plane",
                "dumbbell-axis" => item.Points.Count == 2
                    && DirectionIndices(block, ToCell(block, item.Points[1] - item.Points[0])) is { } along
                        ? $"Dumbbell: two atoms share one lattice site, along [{along}]"
                        : "Dumbbell: two atoms share one lattice site",
                "twin-plane" => "Twin boundary: a {111} mirror plane",
                "antiphase-plane" => block.FaultVectorText is { } vector
                    ? $"Antiphase boundary, fault vector R = {vector}" : "Antiphase boundary",
                "applied-stress" => "Applied shear stress τ on the glide plane: it pushes the top half along b and moves the line",
                "slip-step" => block.BurgersText is { } step
                    ? $"Slip step: the top half has moved by b = {step}" : "Slip step of b",
                "attraction" => "Attraction: lines of opposite sign pull each other together",
                "partial-dislocation" => "Shockley partial dislocation",
                "partial-burgers" => item.Text is { } partial ? $"Burgers vector of a Shockley partial, {partial}"
                    : "Burgers vector of a Shockley partial, b_p = a/6<112>",
                "fault-ribbon" => "Intrinsic stacking fault between the partials",
                "migration-path" => "Migration path: the sites visited so far",
                "jumping-atom" => item.Text is { } jump ? $"Jumping atom, {jump}" : "Jumping atom",
                "slip-fraction" => item.Text is { } slip ? $"Slip: the top half has moved by {slip}" : "Slip",
                "boundary-plane" => "Low-angle tilt boundary: the wall of edge lines between two rotated grains",
                "boundary-angle" => item.Text ?? "Tilt angle θ = b/D between the two grains",
                _ => item.Text ?? string.Empty,
            };
            var annotation = new Annotation(item.Kind, item.Points, item.Text, legend, item.Role switch
            {
                "boundary-angle" => BurgersColor,
                "migration-path" => CircuitColor,
                "jumping-atom" => LineColor,
                "slip-fraction" => BurgersColor,
                "applied-stress" or "attraction" => StressColor,
                "slip-step" or "partial-burgers" => BurgersColor,
                "partial-dislocation" or "dislocation-line" or "dislocation-label" => LineColor,
                "burgers-label" or "burgers" => BurgersColor,
                "vacant-site" => VacantColor,
                _ => PlaneColor,
            }) { Role = item.Role };
            annotations.Add(annotation);
        }
    }
    /// <summary>
    /// The Burgers vector's diagnosis: its components and length, and whether it makes the
    /// dislocation screw or edge against the line direction.
    /// </summary>
    public static string BurgersText(DefectBlock block)
    {
        if (block.Burgers is not { } b)
            return "Burgers vector";
        var tangent = block.Circuit?.LineDirection ?? new DefectVector(0, 0, 1);
        // Screw is chosen when the angle between b and the line is under 60 degrees, that is when
        // |cos| > 0.5.
        var screw = Math.Abs(b.Normalized().Dot(tangent.Normalized())) > 0.5;
        // The components in the cell's own axes, taken through the block's frame.
        var c = b.X * block.Frame[0] + b.Y * block.Frame[1] + b.Z * block.Frame[2];
        return $"Burgers vector b = {block.BurgersText} = ({F(c.X)}, {F(c.Y)}, {F(c.Z)}) Å, " +
               $"|b| = {F(b.Length)} Å, {(screw ? "screw (b parallel to the line)" : "edge (b perpendicular to the line)")}";
    }
    private static string F(double value)
        => (Math.Abs(value) < 5E-4 ? 0.0 : value).ToString("0.###", CultureInfo.InvariantCulture);
    /// <summary>A cell-frame direction as low <c>[uvw]</c> indices, or nothing if it has none.</summary>
    public static string? DirectionIndices(DefectBlock block, DefectVector v)
    {
        // With a crystal cell, the direction's fractional coordinates are its indices.
        return Indices(block.Cell is { } c ? Fractional(c, block.LatticeCode, v) : v);
    }
    /// <summary>
    /// The Miller indices of the plane whose normal is <paramref name="n"/>, taken through the
    /// metric of the cell, or nothing where they are not low indices.
    /// </summary>
    public static string? PlaneIndices(DefectBlock block, DefectVector n)
    {
        if (block.Cell is not { } c)
            return Indices(n);
        var fractional = Fractional(c, block.LatticeCode, n);
        var g = global::Pelrenia.Math.CrystallographyMethods.Metric(c.A, c.B, c.C, c.Alpha, c.Beta, c.Gamma);
        return Indices(new DefectVector(
            g[0, 0] * fractional.X + g[0, 1] * fractional.Y + g[0, 2] * fractional.Z,
            g[1, 0] * fractional.X + g[1, 1] * fractional.Y + g[1, 2] * fractional.Z,
            g[2, 0] * fractional.X + g[2, 1] * fractional.Y + g[2, 2] * fractional.Z));
    }
    /// <summary>One Cartesian vector as its coordinates on a crystal cell's own axes.</summary>
    /// <param name="latticeCode">The lattice code that selects the cell's setting.</param>
    internal static DefectVector Fractional(DefectCrystalCell c, byte latticeCode, DefectVector v)
    {
        var (a, b, d) = SuiteSceneCell.ForCode(c.A, c.B, c.C, c.Alpha, c.Beta, c.Gamma, latticeCode).ToFractional(v.X, v.Y, v.Z);
        return new DefectVector(a, b, d);
    }
    /// <summary>A displacement in the shown frame as the same displacement in cell coordinates.</summary>
    private static DefectVector ToCell(DefectBlock block, DefectVector d)
        => d.X * block.Frame[0] + d.Y * block.Frame[1] + d.Z * block.Frame[2];
    /// <summary>
    /// A vector's components divided by the smallest nonzero one, as whole numbers no larger than
    /// 6, or nothing where they are not.
    /// </summary>
    public static string? Indices(DefectVector v)
    {
        var components = new[] { v.X, v.Y, v.Z };
        // A conversion never lands exactly, so anything below this is a zero.
        var smallest = Enumerable.Range(0, 3).Select(k => Math.Abs(components[k])).Where(x => x > MeasuredNoiseFloor).DefaultIfEmpty(0).Min();
        if (smallest == 0)
            return null;
        var text = string.Empty;
        for (var k = 0; k < 3; k++)
        {
            var ratio = components[k] / smallest;
            var rounded = (long)Math.Round(ratio);
            // A ratio more than 1e-6 from a whole number, or a component over 6, is not a low
            // index, so null is returned. For example, (0.5, 0.5, 1) gives "112".
            if (Math.Abs(ratio - rounded) > 1E-6 || Math.Abs(rounded) > 6)
                return null;
            text += rounded.ToString(CultureInfo.InvariantCulture);
        }
        return text;
    }
    private static void AddWrongBonds(DefectBlock block, DefectVector[] drawn, List<Annotation> annotations)
    {
        foreach (var (i, j) in block.WrongBonds)
        {
            var text = $"Wrong bond across the boundary: {block.Atoms[i].Element}-{block.Atoms[j].Element}";
            annotations.Add(new Annotation(DefectAnnotationKind.Lines, [drawn[i], drawn[j]], Label: null, text, WrongBondColor, 4));
        }
    }
    private static void AddCircuit(DefectBlock block, BurgersCircuit circuit, DefectVector[] drawn,
        DefectSceneOptions options, List<Annotation> annotations)
    {
        var maximum = circuit.Steps.Count - 1;
        if (maximum < 1)
            return;
        // The chosen step is clamped to the range 1 to the last step, and the path keeps step+1
        // points. The highlight index is front - 1, the point of the segment's start.
        var front = options.CircuitStep is { } ended ? Math.Clamp(ended, 1, maximum) : maximum;
        var path = circuit.Steps.Take(front + 1).Select(s => drawn[s.Atom]).ToArray();
        // Without a chosen step the whole circuit is drawn; with one, the circuit up to that step,
        // with the step highlighted.
        var text = options.CircuitStep is null
            ? $"Burgers circuit ({circuit.Convention}), {maximum} steps around the line: it closes in the deformed crystal"
            : $"Burgers circuit ({circuit.Convention}), step {front} of {maximum}";
        annotations.Add(new Annotation(DefectAnnotationKind.Lines, path, Label: null, text, CircuitColor, 3,
            options.CircuitStep is null ? null : front - 1));
        if (options.ShowClosureFailure)
            annotations.AddRange(ClosureFailure(block, circuit, PerfectCircuitColor));
    }
    private static List<Annotation> PerfectCircuit(DefectBlock block, BurgersCircuit circuit)
        => circuit.Steps.Count < 2 ? new List<Annotation>() : ClosureFailure(block, circuit, CircuitColor);
    /// <summary>
    /// The same steps of a Burgers circuit in the perfect crystal, and the vector that is left to
    /// close it: <c>F→S = b</c>.
    /// </summary>
    private static List<Annotation> ClosureFailure(DefectBlock block, BurgersCircuit circuit, Rgba color)
    {
        var path = circuit.Steps.Select(s => s.Perfect).ToArray();
        var end = circuit.Steps[^1].Perfect;
        var start = circuit.Steps[0].Perfect;
        var text = $"Closure failure F→S = b = {block.BurgersText}, |b| = {F(circuit.ClosureFailure.Length)} Å";
        // The label sits 0.3 of a nearest-neighbour distance below the midpoint, along -y.
        var middle = 0.5 * (end + start) + new DefectVector(0, -0.3 * Nearest(block), 0);
        // The label sits below the midpoint of the closure arrow, so that it does not cover it.
        return
        [
            new Annotation(DefectAnnotationKind.Lines, path, Label: null,
                "The same steps in the perfect crystal: the circuit does not close", color, 2),
            new Annotation(DefectAnnotationKind.Arrow, [end, start], Label: null, text, BurgersColor, 2),
            new Annotation(DefectAnnotationKind.Text, [middle], "b", text, BurgersColor, 2),
        ];
    }
    /// <summary>The halo drawn round highlighted defect atoms.</summary>
    public static readonly Rgba HaloColor = new(0xFF, 0xC8, 0x00, 0xFF);
    /// <summary>The blue of a shortened bond and of a negative distortion.</summary>
    public static readonly Rgba LowColor = new(0x28, 0x5A, 0xDC, 0xFF);
    /// <summary>The red of a lengthened bond and of a positive distortion.</summary>
    public static readonly Rgba HighColor = new(0xDC, 0x28, 0x28, 0xFF);
    /// <summary>The near-white of a zero value.</summary>
    public static readonly Rgba NeutralColor = new(0xFA, 0xFA, 0xFA, 0xFF);
    /// <summary>Atoms whose value could not be worked out at all.</summary>
    public static readonly Rgba MissingColor = new(0x96, 0x96, 0x96, 0xFF);
    /// <summary>The red of every dislocation line, so that it is drawn as itself in every colouring.</summary>
    public static readonly Rgba LineColor = new(0xC8, 0x1E, 0x1E, 0xFF);
    /// <summary>The orange of the Burgers vector and its closure.</summary>
    public static readonly Rgba BurgersColor = new(0xE6, 0x78, 0x00, 0xFF);
    /// <summary>The blue of a Burgers circuit by default.</summary>
    public static readonly Rgba CircuitColor = new(0x1E, 0x78, 0xC8, 0xFF);
    /// <summary>The amber of the step the slider stands on.</summary>
    public static readonly Rgba CircuitHighlightColor = new(0xFF, 0xA0, 0x00, 0xFF);
    /// <summary>The grey of the same circuit in the perfect crystal.</summary>
    public static readonly Rgba PerfectCircuitColor = new(0x78, 0x78, 0x78, 0xFF);
    /// <summary>The red of a wrong bond.</summary>
    public static readonly Rgba WrongBondColor = new(0xE6, 0x1E, 0x1E, 0xFF);
    /// <summary>The slip plane's fill, translucent so that the atoms still show through it.</summary>
    public static readonly Rgba PlaneColor = new(0x50, 0x8C, 0xDC, 0x3C);
    /// <summary>The grey of a vacant site.</summary>
    public static readonly Rgba VacantColor = new(0x78, 0x78, 0x78, 0xFF);
    /// <summary>The grey of a shear arrow and of the longest bond arrow's key.</summary>
    public static readonly Rgba ShearColor = new(0x78, 0x78, 0x78, 0xFF);
    /// <summary>The teal of an applied shear stress and of what it makes the dislocation do.</summary>
    public static readonly Rgba StressColor = new(0x00, 0x96, 0x88, 0xFF);
    /// <summary>The way each defect class is shown: its label and its swatch.</summary>
    public static IReadOnlyDictionary<DefectAtomClass, (string Name, Rgba Color)> Classes { get; } =
        new Dictionary<DefectAtomClass, (string, Rgba)>
        {
            [DefectAtomClass.Host] = ("Host", new Rgba(0xA0, 0xA0, 0xA0, 0xFF)),
            [DefectAtomClass.SubstitutionalDefect] = ("Defect atom", new Rgba(0xDC, 0x32, 0x2F, 0xFF)),
            [DefectAtomClass.Neighbor] = ("Nearest neighbours", new Rgba(0x26, 0x8B, 0xD2, 0xFF)),
            [DefectAtomClass.DislocationCore] = ("Dislocation core", new Rgba(0xD3, 0x36, 0x82, 0xFF)),
            [DefectAtomClass.ExtraHalfPlane] = ("Extra half-plane", new Rgba(0xE6, 0x8C, 0x14, 0xFF)),
            [DefectAtomClass.GrainBoundary] = ("Grain 1", new Rgba(0x58, 0x6E, 0xB4, 0xFF)),
            [DefectAtomClass.GrainBoundary2] = ("Grain 2 (twin)", new Rgba(0xC8, 0x96, 0x3C, 0xFF)),
            [DefectAtomClass.LayerA] = ("Layer A", new Rgba(0xDC, 0x50, 0x50, 0xFF)),
            [DefectAtomClass.LayerB] = ("Layer B", new Rgba(0x50, 0xAA, 0x50, 0xFF)),
            [DefectAtomClass.LayerC] = ("Layer C", new Rgba(0x46, 0x78, 0xDC, 0xFF)),
            [DefectAtomClass.FaultedLayer] = ("Faulted layers (hcp stacking)", new Rgba(0xF0, 0xB4, 0x00, 0xFF)),
            [DefectAtomClass.AntiphaseDomain] = ("Antiphase domain", new Rgba(0x96, 0x5A, 0xC8, 0xFF)),
            [DefectAtomClass.FcChannelSite] = ("Faulted layer (fcc stacking)", new Rgba(0xF0, 0xB4, 0x00, 0xFF)),
        };
    private static readonly HashSet<DefectAtomClass> Highlighted =
    [
        DefectAtomClass.SubstitutionalDefect, DefectAtomClass.Neighbor, DefectAtomClass.DislocationCore,
        DefectAtomClass.ExtraHalfPlane, DefectAtomClass.FaultedLayer, DefectAtomClass.AntiphaseDomain,
        DefectAtomClass.FcChannelSite,
    ];
    /// <summary>The scales that frames drawn together share, so that their colours compare.</summary>
    /// <param name="DisplacementTop">The largest displacement of every step: the scale of the displacement colours.</param>
    /// <param name="DilatationTop">The largest absolute dilatation: the scale of the dilatation colours.</param>
    /// <param name="ValuesTop">The largest shear stress or measured strain of the load curve: the scale of those colours.</param>
    private sealed record ColorScale(double DisplacementTop, double DilatationTop, double ValuesTop);
    /// <summary>Which way a displacement arrow points against the volume change.</summary>
    public enum ArrowSign
    {
        Compression = 0,
        Expansion = 1,
        Shear = 2,
    }
    /// <summary>
    /// A line, polygon, arrow, text or marker added to the scene, in block coordinates, with its
    /// readout text and colour.
    /// </summary>
    /// <param name="Kind">How its points are joined: lines, a polygon, an arrow, text, or a marker.</param>
    /// <param name="Points">The points, in block coordinates.</param>
    /// <param name="Label">What a text annotation shows, when <paramref name="Text"/> is not it.</param>
    /// <param name="Text">What the picking answers in.</param>
    /// <param name="Color">The colour.</param>
    /// <param name="Width">The stroke width, in screen pixels.</param>
    /// <param name="Highlight">
    /// The index of the point that is drawn apart from the others, or <see langword="null"/> for
    /// none: the step of a Burgers circuit that the slider has stopped on.
    /// </param>
    /// <param name="Thin">Whether an arrow is drawn thin: the displacement arrows.</param>
    private sealed record Annotation(
        DefectAnnotationKind Kind,
        IReadOnlyList<DefectVector> Points,
        string? Label,
        string Text,
        Rgba Color,
        float Width = 2,
        int? Highlight = null,
        bool Thin = false)
    {
        /// <summary>The role of the block annotation it was made from, or of a member number.</summary>
        public string? Role { get; init; }
        /// <summary>Whether it is an arrow along a bond.</summary>
        public bool OnBond { get; init; }
        /// <summary>The dash length, for a line drawn dashed.</summary>
        public float Dash { get; init; }
        /// <summary>Whether it is an overlay that the picking passes through.</summary>
        public bool Overlay { get; init; }
        /// <summary>The scene items of this annotation, in world coordinates.</summary>
        /// <param name="transform">Maps block coordinates to the world.</param>
        /// <param name="nearest">The nearest-neighbour distance, which sizes the arrows and the markers.</param>
        /// <param name="id">The item's own negative id.</param>
        public IEnumerable<SceneItem> Build(DefectSceneTransform transform, double nearest, int id)
        {
            var p = Points.Select(v => ToVector(transform.ToWorld(v))).ToArray();
            switch (Kind)
            {
                case DefectAnnotationKind.Lines:
                    if (Dash > 0)
                    {
                        var dashes = new List<SceneItem>();
                        dashes.AddRange(
                            Enumerable.Range(0, p.Length / 2).Select(k => new LineItem
                            {
                                Id = id, Start = p[2 * k], End = p[2 * k + 1], Color = Color,
                                Width = Width, Dash = Dash, Pickable = !Overlay,
                            }));
                        return dashes;
                    }
                    break;
                case DefectAnnotationKind.Polygon:
                    // Only an overlay polygon is triangulated here, as a fan from point 0 that is
                    // double sided and cannot be picked. Any other polygon goes through
                    // MeshShapes.
                    if (!Overlay || p.Length < 3)
                        return new[] { MeshShapes.Polygon(p, Color, id) };
                    return new[]
                    {
                        new MeshItem
                        {
                            Id = id,
                            Positions = p,
                            Indices = Enumerable.Range(1, p.Length - 2)
                                .SelectMany(k => new[] { 0, k, k + 1 }).ToArray(),
                            Color = Color,
                            DoubleSided = true,
                            Pickable = false,
                        },
                    };
                case DefectAnnotationKind.Arrow:
                    // A bond arrow is sized by the nearest-neighbour distance, but never thinner
                    // than a minimum.
                    if (p.Length >= 2 && OnBond)
                    {
                        float shaft = (float)nearest;
                        // The bond arrow's shaft and head have fixed minimums, so a short bond
                        // still gets a visible arrow.
                        return new[] { MeshShapes.Arrow(p[0], p[1], MathF.Max(0.04f * shaft, BondArrowMinShaft),
                            MathF.Max(0.1f * shaft, BondArrowMinHead), 0.15f * shaft, Color, 8, id) };
                    }
                    // A thin arrow: the displacement arrows.
                    if (p.Length >= 2 && Thin)
                    {
                        var shaft = (float)nearest;
                        return new[] { MeshShapes.Arrow(p[0], p[1], 0.015f * shaft, 0.045f * shaft, 0.12f * shaft, Color, 8, id) };
                    }
                    if (p.Length >= 2)
                    {
                        var shaft = (float)nearest;
                        return new[] { MeshShapes.Arrow(p[0], p[1], 0.03f * shaft, 0.08f * shaft, 0.25f * shaft, Color, 16, id) };
                    }
                    break;
                case DefectAnnotationKind.Text:
                    if (p.Length >= 1)
                    {
                        return new[]
                        {
                            new LabelItem
                            {
                                Id = id, Position = p[0], Text = Label ?? Text,
                                Color = Color == PlaneColor ? null : Color, Size = 14f,
                            },
                        };
                    }
                    break;
                case DefectAnnotationKind.Marker:
                    if (p.Length >= 1)
                    {
                        return new[]
                        {
                            new SphereItem
                            {
                                Id = id, Center = p[0], Radius = (float)(0.35 * nearest),
                                Color = Color, Dashed = true,
                            },
                        };
                    }
                    break;
                default:
                    return Array.Empty<SceneItem>();
            }
            // Plain lines and arrows with too few points fall through to a polyline; fewer than
            // two points draw nothing.
            if (p.Length >= 2)
                return LineShapes.Polyline(p, Color, Width, Highlight, CircuitHighlightColor, Width + 2, false, id);
            return Array.Empty<SceneItem>();
        }
        private static Vector3 ToVector(DefectVector v) => new((float)v.X, (float)v.Y, (float)v.Z);
    }
}
