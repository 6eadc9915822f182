/*
 * Builds animation frames for crystal-defect mechanisms. Generate checks the request, may rescale
 * the cell, and dispatches to one mechanism on a Run that collects frames, captions and
 * diagnostics. Each mechanism prescribes where lines or point defects stand at time t from 0 to 1,
 * then places them in a fresh DefectScene with annotations. Play drives that loop, caps the frame
 * count by the atom-frame budget and checks cancellation on every frame. Migration runs its own
 * loop over one reused scene, which it resets each frame. Frames and Texts grow together, one
 * caption per frame.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace Pelrenia.Objects.Crystallography.Defects;

public sealed partial class CrystalDefectGenerator
{
    /// <summary>
    /// Builds the frames of an animated mechanism. The paths of the lines and atoms are given (a
    /// glide across the block, a seeded random walk), not computed from the forces on them; each
    /// frame carries the elastic field of where they stand.
    /// </summary>
    public static DefectAnimation Generate(DefectCrystalCell cell, DefectAnimationRequest request, CancellationToken token = default)
    {
        ArgumentNullException.ThrowIfNull(cell);
        ArgumentNullException.ThrowIfNull(request);
        // For dissociation with a positive, finite material lattice parameter, the cell is scaled
        // uniformly so that A matches it and the B/A and C/A ratios are kept. For example, A = 4,
        // B = 4, C = 6 with lattice 3.6 becomes 3.6, 3.6, 5.4.
        if (request.Model == DefectAnimationKind.Dissociation && request.MaterialLattice is { } lattice && double.IsFinite(lattice) && lattice > 0)
            cell = cell with { A = lattice, B = cell.B * lattice / cell.A, C = cell.C * lattice / cell.A };
        // The Run works on the lattice of the possibly rescaled cell. Every mechanism reads its
        // parameters from request.
        var run = new Run(new DefectLattice(cell), request, token);
        switch (request.Model)
        {
            case DefectAnimationKind.EdgeGlide or DefectAnimationKind.ScrewGlide:
                run.Glide(request.Model == DefectAnimationKind.ScrewGlide);
                break;
            case DefectAnimationKind.RigidSlip:
                run.RigidSlip();
                break;
            case DefectAnimationKind.Annihilation:
                run.Annihilation();
                break;
            case DefectAnimationKind.Dissociation:
                run.Dissociation();
                break;
            case DefectAnimationKind.VacancyMigration or DefectAnimationKind.InterstitialMigration:
                run.Migration(request.Model == DefectAnimationKind.InterstitialMigration);
                break;
            case DefectAnimationKind.TwinShear:
                run.TwinShear();
                break;
            case DefectAnimationKind.LowAngleWall:
                run.LowAngleWall();
                break;
            default:
                // Any kind without a mechanism here, including an unknown enum value, throws
                // before any frame is built.
                throw new ArgumentOutOfRangeException(nameof(request), request.Model, "Not an animated mechanism.");
        }
        // The three lists are handed over as they stand. Diagnostics holds notices such as a
        // reduced frame count or a clamped width.
        return new DefectAnimation(run.Frames, run.Texts, run.Diagnostics);
    }

    /// <summary>
    /// Holds the results of one Generate call. The captured lattice, request and token are shared
    /// by every mechanism.
    /// </summary>
    private sealed class Run(DefectLattice lattice, DefectAnimationRequest request, CancellationToken token)
    {
        public List<DefectBlock> Frames { get; } = [];
        public List<string> Texts { get; } = [];
        public List<string> Diagnostics { get; } = [];
        /// <summary>
        /// The inner block request supplies the cell counts, void kind, interstitial settings and
        /// Poisson ratio used by every scene.
        /// </summary>
        private DefectRequest Block => request.Request;
        private double Nearest => lattice.Nearest;

        /// <summary>
        /// Captions use one decimal place in the invariant culture, so their text does not depend
        /// on the machine.
        /// </summary>
        private static string F(double v) => v.ToString("0.0", CultureInfo.InvariantCulture);

        /// <summary>
        /// Every call builds a new scene. Cell counts fall back to those from Block unless a
        /// mechanism passes its own.
        /// </summary>
        private DefectScene Scene(DefectVector[] frame, DefectCellCounts? cells = null) =>
            new(lattice, frame, cells ?? CellsOf(Block), Block.Poisson);

        /// <summary>How many frames fit under the atom-frame ceiling for a block of <paramref name="atoms"/> atoms.</summary>
        private int Count(int atoms)
        {
            // The requested count is clamped to 2..240, then lowered when atoms × frames exceeds
            // MaxAtomFrames. The product is taken in long to avoid int overflow. For example, 5000
            // atoms at 100 frames with a budget of 200000 gives 40 frames. The floor of 2 keeps
            // count − 1 nonzero in the time step.
            int frames = System.Math.Clamp(request.Frames, 2, 240);
            if (atoms > 0 && (long)atoms * frames > request.MaxAtomFrames)
            {
                int fit = (int)System.Math.Max(2, request.MaxAtomFrames / atoms);
                Diagnostics.Add($"The block holds {atoms} atoms: {fit} frames are built instead of {frames}, to stay within {request.MaxAtomFrames} atom frames. Choose a smaller block for more frames.");
                frames = fit;
            }
            return frames;
        }

        /// <summary>Builds every frame: <paramref name="build"/> fills a fresh scene for the time t from 0 to 1 and returns its caption.</summary>
        private void Play(Func<DefectScene> fresh, Func<DefectScene, double, int, string> build, Func<DefectScene, DefectBlock>? finish = null)
        {
            // The probe scene is built first to count its atoms, then reused as frame 0 so that
            // frame is not built twice.
            DefectScene probe = fresh();
            int count = Count(probe.Atoms.Count);
            for (int k = 0; k < count; k++)
            {
                token.ThrowIfCancellationRequested();
                DefectScene scene = k == 0 ? probe : fresh();
                // t = k / (count − 1), so the first frame has t = 0 and the last has t = 1. Five
                // frames give t = 0, 0.25, 0.5, 0.75, 1.
                string text = build(scene, k / (double)(count - 1), k);
                // Without a finish callback, the scene's own Finish produces the frame.
                Frames.Add(finish?.Invoke(scene) ?? scene.Finish());
                Texts.Add($"Step {k + 1} of {count}: {text}");
            }
        }

        /// <summary>
        /// Rounds x to the nearest column centre, which sits at odd multiples of column/2. With
        /// column 2, x = 1.8 gives 1 and x = 2.2 gives 3. Math.Round rounds halves to even, so x =
        /// 2 gives 1.
        /// </summary>
        private static double Snap(double x, double column) => column / 2 + System.Math.Round((x - column / 2) / column) * column;

        /// <summary>
        /// With PeierlsValleys set, lines jump from column to column instead of sliding smoothly.
        /// </summary>
        private double Valley(double x, double column) => request.PeierlsValleys ? Snap(x, column) : x;

        private void Stress(DefectScene s)
        {
            // Two arrows, each two nearest-neighbour distances long, sit on opposite faces. One
            // runs +x at the top left, the other −x at the bottom right, forming the shear couple.
            double h = s.Half.Y, w = s.Half.X, l = 2 * Nearest;
            s.Notes.Add(new DefectAnnotation(DefectAnnotationKind.Arrow, [new(-w, h, 0), new(-w + l, h, 0)], "applied-stress"));
            s.Notes.Add(new DefectAnnotation(DefectAnnotationKind.Arrow, [new(w, -h, 0), new(w - l, -h, 0)], "applied-stress"));
        }

        /// <summary>A line glides along x through the block, from one face to the other.</summary>
        public void Glide(bool screw)
        {
            var (frame, b, cartesian) = LineFrame(lattice, screw);
            var (plane, column) = Scene(frame).Spacings();
            // The glide plane lies half a plane spacing above the origin, and every line in this
            // mechanism runs along it.
            double yc = plane / 2;
            Play(() => Scene(frame), (s, t, _) =>
            {
                // With free faces the line leaves the block and leaves a step; otherwise it stops inside.
                double reach = request.FreeSurfaces ? s.Half.X + 2 * column : s.Half.X - column;
                // x runs linearly from −reach at t = 0 to +reach at t = 1, then snaps to a valley
                // when that option is on.
                double x = Valley(-reach + 2 * reach * t, column);
                s.AddLine(b, x, yc, Nearest);
                (s.Burgers, s.BurgersText, s.Core) = (b, lattice.LatticeText(cartesian), new DefectVector(x, yc, 0));
                s.NotePlane(yc, "glide-plane");
                Stress(s);
                if (System.Math.Abs(x) <= s.Half.X)
                {
                    s.NoteLine(x, yc, symbol: screw ? "↻" : "⊥");
                    return $"the line is at x = {F(x)} Å; behind it the top half has slipped by b";
                }
                // A line outside the block on the negative side has not entered yet. On the
                // positive side it has passed through and left the step.
                if (x < 0)
                    return "the line has not yet entered the block";
                s.Notes.Add(new DefectAnnotation(DefectAnnotationKind.Text, [new(-s.Half.X, s.Half.Y, s.Half.Z)], "slip-step"));
                return "the line has left the block: the top half has slipped by b and left a step";
            });
        }

        /// <summary>The top half slides over the bottom half all at once.</summary>
        public void RigidSlip()
        {
            var (frame, b, cartesian) = LineFrame(lattice, false);
            // The slip plane sits half a plane spacing above the origin, measured along the
            // frame's second axis.
            double yc = lattice.PlaneSpacing(frame[1]) / 2;
            Play(() => Scene(frame), (s, t, _) =>
            {
                // Every bond across the plane breaks at once, halfway: from there the top half sits on the next sites.
                DefectVector plastic = t >= 0.5 ? b : DefectVector.Zero;
                // Only atoms whose reference lies above the plane move. The bottom half stays
                // fixed.
                foreach (var a in s.Atoms.Where(a => a.Reference.Y > yc))
                    (a.Plastic, a.Elastic) = (plastic, t * b - plastic);
                (s.BurgersText, s.Core, s.Displaced) = (lattice.LatticeText(cartesian), new DefectVector(0, yc, 0), t > 0);
                s.NotePlane(yc, "glide-plane");
                Stress(s);
                string slip = (t.ToString("0.00", CultureInfo.InvariantCulture)) + " b";
                s.Notes.Add(new DefectAnnotation(DefectAnnotationKind.Text, [new(0, s.Half.Y, s.Half.Z)], "slip-fraction", slip));
                return $"the top half has slid by {slip}" + (t >= 0.5 ? ", every bond has jumped to the next site" : ", every bond across the plane is stretched");
            });
        }

        /// <summary>Two lines of opposite sign on one glide plane approach and cancel.</summary>
        public void Annihilation()
        {
            bool screw = request.Case == AnnihilationCase.Screw;
            var (frame, b, cartesian) = LineFrame(lattice, screw);
            var (plane, column) = Scene(frame).Spacings();
            double yc = plane / 2;
            Play(() => Scene(frame), (s, t, _) =>
            {
                // The lines start at ±0.7 of the half-width, and the gap closes linearly to 0 at t
                // = 1.
                double start = 0.7 * s.Half.X, gap = start * (1 - t);
                double left = Valley(-gap, column), right = Valley(gap, column);
                (s.Burgers, s.BurgersText, s.Core) = (b, lattice.LatticeText(cartesian), new DefectVector((left + right) / 2, yc, 0));
                s.NotePlane(yc, "glide-plane");
                // Once both snapped positions coincide, no line is added and the block is drawn
                // perfect. This holds at t = 1, and with valleys it can happen sooner.
                if (right - left < 1e-6)
                {
                    s.Displaced = false;
                    return "the lines have met and cancelled: the crystal is perfect again";
                }
                // Opposite Burgers vectors on the same plane cancel each other's field once the
                // lines meet.
                s.AddLine(b, left, yc, Nearest);
                s.AddLine(-b, right, yc, Nearest);
                s.NoteLine(left, yc, symbol: screw ? "↻" : "⊥");
                s.NoteLine(right, yc, symbol: screw ? "↺" : "⊤");
                // Each arrow is capped at half the gap, so the two attraction arrows, drawn one
                // plane above the lines, never cross.
                double l = System.Math.Min(2 * Nearest, (right - left) / 2);
                s.Notes.Add(new DefectAnnotation(DefectAnnotationKind.Arrow, [new(left, yc + plane, 0), new(left + l, yc + plane, 0)], "attraction"));
                s.Notes.Add(new DefectAnnotation(DefectAnnotationKind.Arrow, [new(right, yc + plane, 0), new(right - l, yc + plane, 0)], "attraction"));
                return $"the lines are {F(right - left)} Å apart";
            });
        }

        /// <summary>
        /// A perfect a/2&lt;110&gt; line splits into two Shockley partials that part to the
        /// equilibrium width d = G b_p² (2 + ν) / (8π γ (1 − ν)) of an edge line (Hull and Bacon,
        /// ch. 5); or partials sweep successive planes, leaving an extrinsic fault or a twin.
        /// </summary>
        public void Dissociation()
        {
            var (frame, b, cartesian) = LineFrame(lattice, false);
            DefectScene probe = Scene(frame);
            var (plane, column) = probe.Spacings();
            var stacking = new Stacking(probe);
            double yc = plane / 2, nu = probe.Poisson;
            // The leading partial is the Shockley vector that carries the layer above onto the next stacking site.
            DefectVector[] shockley = [new(b.X / 2, 0, b.X / (2 * System.Math.Sqrt(3))), new(b.X / 2, 0, -b.X / (2 * System.Math.Sqrt(3)))];
            // The lead is the candidate that lies closer to the stacking shift S after Reduce,
            // compared by length.
            DefectVector lead = shockley.MinBy(p => stacking.Reduce(p - stacking.S).Length);
            // Taking the trail as b − lead keeps the two partials summing to the perfect vector.
            DefectVector trail = b - lead;
            // The frame components are turned back into Cartesian form before being written in
            // lattice notation.
            string leadText = lattice.LatticeText(lead.X * frame[0] + lead.Y * frame[1] + lead.Z * frame[2]);
            string trailText = lattice.LatticeText(trail.X * frame[0] + trail.Y * frame[1] + trail.Z * frame[2]);
            double gamma = request.StackingFaultEnergy, shear = request.ShearModulus;
            if (request.Stage == DissociationStage.FaultRibbon)
            {
                // GPa Å² / (mJ/m²) = 100 Å.
                double width = 100 * shear * lead.Dot(lead) * (2 + nu) / (8 * System.Math.PI * gamma * (1 - nu));
                double room = 2 * (probe.Half.X - column);
                // The negated comparison also catches a NaN width, and an infinite one from γ = 0,
                // clamping either to the room between the faces.
                if (!(width <= room))
                {
                    Diagnostics.Add($"The equilibrium width d = {F(width)} Å is wider than the block; the partials stop {F(room)} Å apart, at its faces.");
                    width = room;
                }
                Play(() => Scene(frame), (s, t, _) =>
                {
                    // The partials start together at column/2 and move apart symmetrically, each
                    // by width·t/2, so at t = 1 they stand exactly width apart.
                    double xl = Valley(column / 2 + width * t / 2, column), xt = Valley(column / 2 - width * t / 2, column);
                    (s.Burgers, s.BurgersText, s.Core) = (b, lattice.LatticeText(cartesian), new DefectVector((xl + xt) / 2, yc, 0));
                    s.NotePlane(yc, "glide-plane");
                    // While the snapped partials coincide, a single perfect line with Burgers
                    // vector b is drawn.
                    if (xl - xt < 1e-6)
                    {
                        s.AddLine(b, xl, yc, Nearest);
                        s.NoteLine(xl, yc);
                        return $"the perfect line b = {s.BurgersText}";
                    }
                    s.AddLine(lead, xl, yc, Nearest);
                    s.AddLine(trail, xt, yc, Nearest);
                    s.NoteLine(xl, yc, "partial-dislocation", null);
                    s.NoteLine(xt, yc, "partial-dislocation", null);
                    // The fault ribbon spans from the trailing partial to the leading one on the
                    // glide plane.
                    s.NotePlane(yc, "fault-ribbon", null, xt, xl);
                    // The Burgers arrows sit one plane below the glide plane, on the front face,
                    // and show each partial's x and z components.
                    s.Notes.Add(new DefectAnnotation(DefectAnnotationKind.Arrow, [new(xl, yc - plane, s.Half.Z), new(xl + lead.X, yc - plane, s.Half.Z + lead.Z)], "partial-burgers", leadText));
                    s.Notes.Add(new DefectAnnotation(DefectAnnotationKind.Arrow, [new(xt, yc - plane, s.Half.Z), new(xt + trail.X, yc - plane, s.Half.Z + trail.Z)], "partial-burgers", trailText));
                    return $"the partials {leadText} and {trailText} are {F(xl - xt)} Å apart (equilibrium {F(width)} Å)";
                });
                return;
            }

            // One leading partial sweeps each plane in turn: two planes leave an extrinsic fault, several a twin.
            int planes = request.Stage == DissociationStage.ExtrinsicFault ? 2 : System.Math.Clamp(request.TwinLayers, 3, 8);
            Play(() => Scene(frame), (s, t, _) =>
            {
                // The integer part of progress picks the plane being swept, capped so that at t =
                // 1 the last plane's partial is at its end. For example, two planes at t = 0.75
                // give progress 1.5: plane 1's partial is at reach and plane 2's is at x = 0.
                double reach = s.Half.X + 2 * column, progress = t * planes;
                int current = System.Math.Min((int)progress, planes - 1);
                (s.Burgers, s.BurgersText) = (lead, leadText);
                for (int j = 0; j <= current; j++)
                {
                    double y = yc + j * plane;
                    double x = j < current ? reach : Valley(-reach + 2 * reach * (progress - current), column);
                    // Finished planes keep their partial at reach, beyond the far face. Only the
                    // moving partial is given Nearest as its last argument, and the others get 0.
                    s.AddLine(lead, x, y, j == current ? Nearest : 0);
                    s.NotePlane(y, j < current ? "fault-plane" : "glide-plane",
                        j < current ? "Stacking fault left by a Shockley partial" : null);
                    if (j == current)
                    {
                        s.Core = new DefectVector(x, y, 0);
                        if (System.Math.Abs(x) <= s.Half.X)
                            s.NoteLine(x, y, "partial-dislocation", null);
                    }
                }
                return $"a Shockley partial {leadText} sweeps plane {current + 1} of {planes}";
            });
        }

        /// <summary>
        /// A vacancy or an interstitial walks by random jumps to neighbouring sites (voids of the same
        /// kind), the walk fixed by the seed; the neighbours relax around it.
        /// </summary>
        public void Migration(bool interstitial)
        {
            // One scene serves every frame. The loop below resets its displacements and notes each
            // time.
            DefectScene scene = Scene(CellFrame);
            // The walk depends only on the seed, so a repeated request gives the same path.
            var rng = new Random(request.Seed);
            int jumps = System.Math.Clamp(request.Jumps, 1, 20);
            double margin = Nearest;
            // A site counts as inside only when it lies at least one nearest-neighbour distance
            // inside every face.
            bool Inside(DefectVector p) => System.Math.Abs(p.X) < scene.Half.X - margin && System.Math.Abs(p.Y) < scene.Half.Y - margin && System.Math.Abs(p.Z) < scene.Half.Z - margin;

            IReadOnlyList<DefectVoidSite> voids = scene.VoidSites();
            DefectScene.Work mover;
            List<DefectVector> sites;
            double delta, r1 = Nearest;
            if (interstitial)
            {
                if (voids.Count == 0)
                    throw new InvalidOperationException("The cell has no voids (Va): choose a preset with voids.");
                // The requested void kind is used when any void matches it without regard to case.
                // Otherwise the first void's kind is used.
                string kind = voids.Any(v => string.Equals(v.Kind, Block.VoidKind, StringComparison.OrdinalIgnoreCase)) ? Block.VoidKind! : voids[0].Kind;
                sites = voids.Where(v => v.Kind == kind).Select(v => v.Position).ToList();
                // The interstitial starts on the void of that kind nearest the origin. A blank
                // element falls back to C.
                DefectVector start = sites.MinBy(p => p.Length);
                string element = string.IsNullOrWhiteSpace(Block.InterstitialElement) ? "C" : Block.InterstitialElement.Trim();
                mover = new DefectScene.Work(element, start) { Class = DefectAtomClass.SubstitutionalDefect };
                // The relaxation radius is the distance from the starting void to its nearest host
                // atom.
                r1 = scene.Atoms.Min(a => a.Reference.DistanceTo(start));
                // The radius is taken from the request, else from the interstitial table for the
                // element, else from the table's C entry.
                double radius = Block.InterstitialRadius ?? (InterstitialRadii.TryGetValue(element, out double known) ? known : InterstitialRadii["C"]);
                // delta is how far the interstitial oversizes the void, never negative. For
                // example, radius 0.77 in a void of 0.53 gives 0.24.
                delta = System.Math.Max(0, radius - lattice.Voids.First(v => v.Kind == kind).Radius);
                scene.Atoms.Add(mover);
            }
            else
            {
                // For a vacancy, the sites are every atom's reference position. The atom nearest
                // the origin is removed to make the vacancy, and its relaxation takes the opposite
                // sign to the interstitial's.
                sites = scene.Atoms.Select(a => a.Reference).ToList();
                DefectScene.Work empty = scene.NearestAtom(DefectVector.Zero);
                empty.Removed = true;
                mover = empty;
                delta = -0.03 * Nearest;
            }

            // The walk: the defect's sites, one jump at a time to a random neighbouring site inside the block.
            DefectVector here = mover.Reference;
            // The jump length is the shortest distance from the start to another site. A candidate
            // site must lie within 5% of it.
            double step = sites.Where(p => p != here).Min(p => p.DistanceTo(here));
            var path = new List<DefectVector> { here };
            for (int j = 0; j < jumps; j++)
            {
                // Candidates include the site just left, so the walk can step back.
                var next = sites.Where(p => System.Math.Abs(p.DistanceTo(here) - step) < 0.05 * step && Inside(p)).ToList();
                // The walk stops early when no neighbouring site lies inside the block. If it
                // never moves, the method throws below.
                if (next.Count == 0)
                    break;
                here = next[rng.Next(next.Count)];
                path.Add(here);
            }
            jumps = path.Count - 1;
            if (jumps == 0)
                throw new InvalidOperationException("The block is too small for the defect to jump: choose more cells.");

            // A vacancy moves when the atom on the next site jumps into it.
            var occupant = scene.Atoms.Where(a => !a.Removed && a != mover).ToDictionary(a => a.Reference);
            var jumpers = new List<DefectScene.Work>();
            for (int j = 0; j < jumps; j++)
            {
                // For a vacancy, the jumper is the atom on the next site. It then takes the
                // vacated site in the map, so later jumps find the right atom. For the path A→B→C,
                // the atom at B moves to A, then the atom at C moves to B.
                DefectScene.Work jumper = interstitial ? mover : occupant[path[j + 1]];
                jumpers.Add(jumper);
                if (!interstitial)
                {
                    occupant.Remove(path[j + 1]);
                    occupant[path[j]] = jumper;
                }
            }
            // The frame budget counts every atom in the scene, including an added interstitial.
            int count = Count(scene.Atoms.Count);
            for (int k = 0; k < count; k++)
            {
                token.ThrowIfCancellationRequested();
                // progress spans 0..jumps, and j is capped so the last frame shows the end of the
                // last jump. For example, jumps = 3 and count = 7 at k = 3 give progress 1.5, j =
                // 1, t = 0.5.
                double progress = k / (double)(count - 1) * jumps;
                int j = System.Math.Min((int)progress, jumps - 1);
                double t = progress - j;
                // Because the scene is reused, every atom is reset before each frame. Only the
                // interstitial keeps its defect class.
                foreach (var a in scene.Atoms)
                    (a.Elastic, a.Plastic, a.Class) = (DefectVector.Zero, DefectVector.Zero, a == mover && interstitial ? a.Class : DefectAtomClass.Host);
                scene.Notes.Clear();
                scene.RelaxationVolume = 0;
                // Completed jumps are replayed from zero as plastic shifts, so earlier jumpers
                // stand on their new sites.
                for (int i = 0; i < j; i++)
                    jumpers[i].Plastic += interstitial ? path[i + 1] - path[i] : path[i] - path[i + 1];
                DefectScene.Work jumper = jumpers[j];
                DefectVector jump = interstitial ? path[j + 1] - path[j] : path[j] - path[j + 1];
                // The current jumper is carried part of the way, fraction t, as elastic
                // displacement.
                jumper.Elastic = t * jump;
                jumper.Class = DefectAtomClass.SubstitutionalDefect;
                // The defect sits between the two sites while the atom jumps; the neighbours relax round both.
                var skip = new HashSet<DefectScene.Work> { jumper };
                scene.AddPoint(path[j], delta * (1 - t), r1, skip);
                scene.AddPoint(path[j + 1], delta * t, r1, skip);
                // The core switches to the next site at halfway.
                scene.Core = t < 0.5 ? path[j] : path[j + 1];
                // The drawn path reaches the current site, and once the jump has begun it also
                // reaches the next one.
                scene.Notes.Add(new DefectAnnotation(DefectAnnotationKind.Lines, path.Take(j + 1 + (t > 0 ? 1 : 0)).ToList(), "migration-path"));
                scene.Notes.Add(new DefectAnnotation(DefectAnnotationKind.Marker, [jumper.Position], "jumping-atom", $"jump {j + 1} of {jumps}"));
                if (!interstitial)
                    scene.Notes.Add(new DefectAnnotation(DefectAnnotationKind.Marker, [t < 1 ? path[j] : path[j + 1]], "vacant-site"));
                // The voids are passed to Finish so the frame can include them.
                Frames.Add(scene.Finish(voids));
                Texts.Add($"Step {k + 1} of {count}: jump {j + 1} of {jumps}, {(t * 100).ToString("0", CultureInfo.InvariantCulture)}% of the way");
            }
        }

        /// <summary>Each close-packed layer above the twin plane slides by a Shockley vector over the one below, one layer after another.</summary>
        public void TwinShear()
        {
            DefectVector n = lattice.DensestPlaneNormal();
            // The frame uses an in-plane translation as x and the densest-plane normal as y, so
            // layers stack along y.
            DefectVector x = lattice.InPlaneTranslation(n).Normalized();
            DefectVector[] frame = [x, n, x.Cross(n)];
            DefectScene probe = Scene(frame);
            var stacking = new Stacking(probe);
            double d = stacking.Spacing;
            // top is the highest layer index in the block. Fewer than two layers above the twin
            // plane leave nothing to animate.
            int top = probe.Atoms.Max(a => stacking.LayerOf(a.Reference));
            if (top < 2)
                throw new InvalidOperationException("The block is too thin for a twin to grow: choose more cells.");
            Play(() => Scene(frame), (s, t, _) =>
            {
                // sheared runs from 0 to top, and its fractional part moves the front layer
                // partway.
                double sheared = t * top;
                foreach (var a in s.Atoms)
                {
                    int m = stacking.LayerOf(a.Reference);
                    if (m >= 1)
                        a.Plastic = System.Math.Min(m, sheared) * stacking.S;
                    // Layers below the front are classed GrainBoundary2 and the front layer
                    // FaultedLayer. Layers at or under the twin plane, and those above the front,
                    // are classed GrainBoundary.
                    a.Class = m <= 0 ? DefectAtomClass.GrainBoundary
                        : m < (int)sheared ? DefectAtomClass.GrainBoundary2
                        : m == (int)sheared ? DefectAtomClass.FaultedLayer : DefectAtomClass.GrainBoundary;
                }
                (s.Displaced, s.Core) = (t > 0, new DefectVector(0, System.Math.Floor(sheared) * d, 0));
                s.Layers = stacking.Sequence(s.Present);
                s.NotePlane(0, "twin-plane");
                // A second twin-plane note marks the front once at least one layer has twinned.
                if ((int)sheared > 0)
                    s.NotePlane(System.Math.Floor(sheared) * d, "twin-plane");
                Stress(s);
                return $"{(int)sheared} of {top} layers twinned";
            });
        }

        /// <summary>
        /// Edge lines of one sign on parallel glide planes D apart move from seeded random places into
        /// one column: a low-angle tilt wall of θ = b/D (Read and Shockley, 1950).
        /// </summary>
        public void LowAngleWall()
        {
            var (frame, b, cartesian) = LineFrame(lattice, false);
            // The wall spacing, in cells, comes from the requested angle. The line count is
            // clamped to 2..9.
            int spacing = BoundarySpacingCells(request.BoundaryAngleDegrees), lines = System.Math.Clamp(request.Dislocations, 2, 9);
            // The block is sized to the wall: for spacing 4 and three lines, 24 cells along x, 18
            // along y and 2 along z.
            var cells = new DefectCellCounts(2 * (int)System.Math.Ceiling(2.5 * spacing + 2), lines * spacing + 6, 2);
            var (plane, column) = Scene(frame, cells).Spacings();
            var rng = new Random(request.Seed);
            double yc = plane / 2;
            // The planes are centred on yc, spacing planes apart, with each offset rounded to a
            // whole plane. For example, three lines at spacing 4 sit at −4, 0 and +4 planes.
            var planes = Enumerable.Range(0, lines).Select(j => yc + System.Math.Round((j - (lines - 1) / 2.0) * spacing) * plane).ToArray();
            // Each start is drawn uniformly within ±1.5·spacing columns from the seeded generator,
            // so the same seed gives the same scatter.
            var starts = planes.Select(_ => (2 * rng.NextDouble() - 1) * 0.6 * 2.5 * spacing * column).ToArray();
            double angle = QuantizedBoundaryAngle(request.BoundaryAngleDegrees);
            Play(() => Scene(frame, cells), (s, t, _) =>
            {
                (s.Burgers, s.BurgersText) = (b, lattice.LatticeText(cartesian));
                for (int j = 0; j < lines; j++)
                {
                    // Each line moves linearly from its start to column/2, so at t = 1 they all
                    // share one column.
                    double x = Valley(starts[j] + (column / 2 - starts[j]) * t, column);
                    s.AddLine(b, x, planes[j], Nearest);
                    s.NoteLine(x, planes[j]);
                }
                s.Core = new DefectVector(column / 2, yc, 0);
                // Only the final frame, at t = 1, shows the boundary plane and the tilt-angle
                // label.
                if (t >= 1)
                {
                    double wall = column / 2, h = s.Half.Y, z = s.Half.Z;
                    s.Notes.Add(new DefectAnnotation(DefectAnnotationKind.Polygon, [new(wall, -h, -z), new(wall, h, -z), new(wall, h, z), new(wall, -h, z)], "boundary-plane"));
                    s.Notes.Add(new DefectAnnotation(DefectAnnotationKind.Text, [new(wall, h, z)], "boundary-angle",
                        $"Tilt angle θ = b/D = {F(angle)}° (D = {spacing} a)"));
                    return $"the {lines} lines stand in one wall, D = {spacing} a apart: a tilt boundary of θ = {F(angle)}°";
                }
                return $"the {lines} lines move toward one column";
            });
        }
    }
}
