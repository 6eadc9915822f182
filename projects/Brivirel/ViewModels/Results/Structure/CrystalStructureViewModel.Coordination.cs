using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using System.Reactive;
using Unit = ReactiveUI.Primitives.RxVoid;
using System.Reactive.Linq;
using System.Numerics;
using ReactiveUI;
using Pelrenia.Math.Polyhedra;
using ReactiveUI.SourceGenerators;
using Pelrenia.Math;
using Viewer3D;
using Viewer3D.Crystal;

namespace Brivirel.ViewModels.Results.Structure
{
    public partial class CrystalStructureViewModel
    {
        /// <summary>When true, the bond lengths are drawn on the structure.</summary>
        [Reactive] public partial bool ShowBondLengths { get; set; }

        /// <summary>When true, the bond angles are drawn on the structure.</summary>
        [Reactive] public partial bool ShowBondAngles { get; set; }

        /// <summary>The neighbors of the central atom, with their distance.</summary>
        [Reactive] public partial IReadOnlyList<CoordinationBondRow> CoordinationBonds { get; private set; }

        /// <summary>The angle of each pair of neighbors.</summary>
        [Reactive] public partial IReadOnlyList<CoordinationAngleRow> CoordinationAngles { get; private set; }

        /// <summary>True when the coordination has no angles to list.</summary>
        [Reactive] public partial bool HasNoCoordinationAngles { get; private set; }

        /// <summary>
        /// The angle to emphasize together with its two bonds, or null for
        /// none.
        /// </summary>
        [Reactive] public partial int? HoveredAngle { get; set; }

        /// <summary>The title of the coordination view, names the selected atom.</summary>
        [Reactive] public partial string CoordinationTitle { get; private set; }

        /// <summary>True when the selection allows <see cref="ShowCoordinationCommand"/>.</summary>
        [Reactive] public partial bool CanShowCoordination { get; private set; }

        /// <summary>The tooltip of the show coordination command.</summary>
        [Reactive] public partial string ShowCoordinationTipText { get; private set; }

        /// <summary>
        /// Replaces the full structure by the selected atom and its
        /// coordination.
        /// </summary>
        public ReactiveCommand<Unit, Unit> ShowCoordinationCommand { get; private set; }

        /// <summary>Restores the full structure.</summary>
        public ReactiveCommand<Unit, Unit> ExitCoordinationCommand { get; private set; }

        /// <summary>
        /// Leaves the coordination view, or else clears the selection.
        /// </summary>
        public ReactiveCommand<Unit, Unit> EscapeCommand { get; private set; }

        private void CreateCoordination()
        {
            ShowCoordinationCommand = TrackCommand(ReactiveCommand.Create(
                ShowCoordination, this.WhenAnyValue(x => x.CanShowCoordination, x => x.IsMeshShown,
                    new Func<bool, bool, bool>((can, mesh) => can && !mesh))));

            ExitCoordinationCommand = TrackCommand(ReactiveCommand.Create(
                ExitCoordination, this.WhenAnyValue(x => x.IsCoordinationMode)));

            // Escape is usable to leave the view or to clear a selection, and disabled when
            // neither applies.
            EscapeCommand = TrackCommand(ReactiveCommand.Create(
                Escape, this.WhenAnyValue(x => x.IsCoordinationMode, x => x.SelectedItemId,
                    new Func<bool, int?, bool>((mode, selected) => mode || selected is not null))));

            // Skip(1) drops the value WhenAnyValue gives on subscribe, so only real changes redraw
            // the bonds.
            RUIDisposables.Add(this.WhenAnyValue(x => x.ShowBondLengths, x => x.ShowBondAngles).Skip(1)
                .Subscribe(_ => RefreshCoordinationSphere()));

            RUIDisposables.Add(this.WhenAnyValue(x => x.HoveredAngle).Skip(1)
                .Subscribe(_ => UpdateHoveredAngle()));
        }

        private void Escape()
        {
            // Escape first leaves the coordination view; only outside it does it clear the
            // selection.
            if (IsCoordinationMode)
                ExitCoordination();
            else
                Select(null, false);
        }

        private void UpdateCoordinationAvailability()
        {
            CrystalItemInfo? item = SelectedItemId is int id ? crystalScene?.Lookup(id) : null;
            bool atom = !IsCoordinationMode && item?.Kind == CrystalItemKind.Atom;

            // Lookup returns null for an unknown id, which leaves the command disabled.
            CanShowCoordination = atom && coordination is not null && CanShowCoordinationInHost;

            ShowCoordinationTipText = IsCoordinationMode ?
                "Click a neighbor to center on it. Esc goes back to the full structure." :
                CanShowCoordination ?
                    "Show only this atom, its coordination shell and polyhedron, with bond lengths and angles." :
                    "Select one atom to show its coordination.";
        }

        private void ShowCoordination()
        {
            if (SelectedItemId is not int id || crystalScene?.Lookup(id) is not { Kind: CrystalItemKind.Atom } item)
                return;

            EnterCoordination(item.AtomIndex);
        }

        /// <summary>
        /// Enters, or centers on, the shell of an atom. The first entry saves
        /// the camera, every entry fills the tables again, which clears the
        /// angle hover.
        /// </summary>
        private void EnterCoordination(int atom)
        {
            CoordinationSphere? sphere = coordination?.Shell(atom);

            // A shown mesh also blocks entry, matching the command being disabled while
            // IsMeshShown is true.
            if (sphere is null || structure is null || meshScene is not null)
            {
                ShowCoordinationTipText = "This atom has no coordination shell in the bond table.";
                return;
            }

            // Only the first entry saves the camera; recentring on a neighbour keeps the view from
            // before the coordination view so escape returns there.
            if (!IsCoordinationMode)
                cameraBeforeCoordination = Camera.State;

            // The sphere must be set and the mode turned on before Rebuild, which reads both to
            // pick the coordination scene.
            SetSphere(sphere);
            IsCoordinationMode = true;
            Rebuild();
            // Framing reads the structure that Rebuild just drew, so it comes after it.
            FrameCoordination();
            UpdateCoordinationAvailability();
        }

        private void SetSphere(CoordinationSphere sphere)
        {
            coordinationSphere = sphere;
            coordinationCenter = sphere.CenterAtom;
            // A hovered angle index points into the old angle list, so it is cleared before the
            // lists are replaced.
            HoveredAngle = null;
            coordinationOverlay = null;
            CoordinationTitle = string.Create(CultureInfo.InvariantCulture,
                $"Coordination of {sphere.CenterLabel} (CN {sphere.Neighbors.Count})");

            List<CoordinationBondRow> bonds = [];

            bonds.AddRange(sphere.Neighbors.Select((n, k) =>
                new CoordinationBondRow(k, sphere.CenterLabel + "-" + n.Label, n.DistanceText)));

            CoordinationBonds = bonds;

            List<CoordinationAngleRow> angles = [];

            // First and Second index the neighbour list, so each row reads
            // neighbour-centre-neighbour.
            angles.AddRange(sphere.Angles.Select((a, k) => new CoordinationAngleRow(
                k, $"{sphere.Neighbors[a.First].Label}-{sphere.CenterLabel}-{sphere.Neighbors[a.Second].Label}",
                a.AngleText)));

            CoordinationAngles = angles;
            HasNoCoordinationAngles = sphere.Angles.Count == 0;
        }

        private void FrameCoordination()
        {
            if (FollowsCamera || drawnStructure is not { } current || coordinationSphere is not { } sphere
                || current.Atoms.Count == 0)
                return;

            // The drawn coordination scene always has the centre first, so atom 0 is the point to
            // frame on.
            CrystalAtom center = current.Atoms[0];
            Vector3 actual = current.Cell.ToCartesian(center.X, center.Y, center.Z);
            // Framing radius is the longest bond plus 1; neighbours at 2.0 and 2.3 give a radius
            // of 3.3. With no neighbours the radius is 1 + 1 = 2.
            double farthest = sphere.Neighbors.Count == 0 ? 1.0 : sphere.Neighbors.Max(n => n.Distance);

            Camera.Frame(actual, (float)(farthest + 1.0));
        }

        private void ExitCoordination()
        {
            if (!IsCoordinationMode)
                return;

            // Read before LeaveCoordinationState, which clears cameraBeforeCoordination.
            CameraState? returnTo = cameraBeforeCoordination;

            LeaveCoordinationState();

            // Without a saved view, clearing cameraFramed lets the rebuild frame the full
            // structure again.
            if (returnTo is null)
                cameraFramed = false;

            Rebuild();

            // Set after Rebuild so the full structure is in place before the earlier view returns.
            if (returnTo is { } state && !FollowsCamera)
                Camera.Set(state);

            UpdateCoordinationAvailability();
        }

        /// <summary>Returns to the full structure without touching the camera.</summary>
        private void LeaveCoordinationState()
        {
            coordinationSphere = null;
            coordinationCenter = null;
            cameraBeforeCoordination = null;
            coordinationOverlay = null;
            IsCoordinationMode = false;
            CoordinationTitle = string.Empty;
            CoordinationBonds = [];
            CoordinationAngles = [];
            HasNoCoordinationAngles = false;
            HoveredAngle = null;
        }

        /// <summary>
        /// Rebuilds the coordination of <see cref="coordinationCenter"/>. A
        /// center that no longer has a coordination shell leaves the
        /// coordination view for the full structure.
        /// </summary>
        private void RefreshCoordinationSphere()
        {
            // Nothing to refresh outside the coordination view, or before a centre is set.
            if (!IsCoordinationMode || coordinationCenter is not { } center)
                return;

            CoordinationSphere? shell = coordination?.Shell(center);

            // Refresh keeps the camera as it is; only the tables and sphere change.
            if (shell is not null)
                SetSphere(shell);
            else
                LeaveCoordinationState();
        }

        /// <summary>
        /// Recenters on a clicked coordination neighbor, when the click is
        /// on one in the coordination view.
        /// </summary>
        /// <param name="toggle">
        /// The click toggles the selection; such a click does not recenter.
        /// </param>
        /// <returns>True when the click recentered.</returns>
        private bool TryRecenterOnClick(int? itemId, bool toggle)
        {
            // The drawn coordination scene puts the centre at atom index 0 and neighbour k at
            // index k + 1, so indices 1..Count map back to Neighbors[index - 1]; index 0, the
            // centre itself, does not recentre.
            if (IsCoordinationMode && !toggle && itemId is { } id
                && coordinationSphere is { } sphere
                && crystalScene?.Lookup(id) is { Kind: CrystalItemKind.Atom } item
                && item.AtomIndex > 0 && item.AtomIndex <= sphere.Neighbors.Count)
            {
                EnterCoordination(sphere.Neighbors[item.AtomIndex - 1].Atom);
                return true;
            }

            return false;
        }

        /// <summary>
        /// What to draw around the atom: the atom itself, each neighbor
        /// (shifted by its lattice shift), one bond from the atom to each
        /// neighbor in the order of the neighbor list, the polyhedron of the
        /// coordination when there are at least four neighbors, and the
        /// coordination labels.
        /// </summary>
        /// <param name="source">The displayed structure.</param>
        private SceneInput PrepareCoordinationScene(CrystalStructure source, SceneRequest request,
            CoordinationSphere sphere)
        {
            bool warmMotion = IsThermalStyle;
            // With the thermal style the moving structure is used so neighbours follow the
            // centre's motion.
            CrystalStructure current = warmMotion ? MovingStructure(source) : source;
            CrystalCell cell = current.Cell;

            CrystalAtom center = current.Atoms[sphere.CenterAtom];

            List<CrystalAtom> atoms = [center];

            foreach (CoordinationNeighbor neighbor in sphere.Neighbors)
            {
                CrystalAtom atom = current.Atoms[neighbor.Atom];

                // Each neighbour is moved by its lattice shift so it sits next to the centre and
                // not at its position in the home cell.
                atoms.Add(atom with
                {
                    X = atom.X + neighbor.Shift.A,
                    Y = atom.Y + neighbor.Shift.B,
                    Z = atom.Z + neighbor.Shift.C,
                });
            }

            Vector3[] actual = atoms.Select(a => cell.ToCartesian(a.X, a.Y, a.Z)).ToArray();

            // Bonds join atom 0, the centre, to atoms 1..Count in neighbour order; three
            // neighbours give bonds (0,1), (0,2), (0,3). The shift is zero because each
            // neighbour's lattice shift is already in its coordinates.
            CrystalBond[] bonds = Enumerable.Range(1, sphere.Neighbors.Count)
                .Select(k => new CrystalBond(0, k, LatticeShift.Zero)).ToArray();

            List<CrystalPolyhedron> polyhedra = [];

            // Fewer than four points cannot enclose a volume, so no polyhedron is tried;
            // IsPolyhedron still guards against flat or degenerate sets of four or more.
            if (sphere.Neighbors.Count >= 4)
            {
                var shifted = new List<double[]>();

                // The hull is built from the neighbours only, skipping the centre at index 0, so
                // hull index i is drawn atom i + 1.
                shifted.AddRange(actual.Skip(1).Select(p => new[] { (double)p.X, (double)p.Y, (double)p.Z }));

                ConvexHull3DResult hull = ConvexHull3D.Build([.. shifted]);

                if (hull.IsPolyhedron)
                {
                    // Maps a neighbour index to its place in hull.Vertices, since faces name
                    // neighbour indices but the polyhedron's faces refer to positions in its own
                    // vertex list.
                    Dictionary<int, int> place = hull.Vertices.Select((input, k) => (input, k))
                        .ToDictionary(t => t.input, t => t.k);

                    var vertices = new List<PolyhedronVertex>();

                    // Adds 1 to step over the centre atom, matching the drawn atom order.
                    vertices.AddRange(hull.Vertices.Select(i => new PolyhedronVertex(i + 1, LatticeShift.Zero)));

                    var faces = new List<int[]>();

                    faces.AddRange(hull.Faces.Select(f => f.Select(i => place[i]).ToArray()));

                    polyhedra.Add(new CrystalPolyhedron(0, [.. vertices], [.. faces]));
                }
            }

            CrystalStructure drawn = current with { Atoms = atoms, Bonds = bonds, Polyhedra = polyhedra,
                Annotations = CoordinationLabels(sphere, actual) };

            // One repeat of the cell and no bond length limit, since the atom list holds exactly
            // the centre and its shell.
            CrystalSceneOptions options = new()
            {
                Style = warmMotion ? CrystalStyle.ThermalEllipsoids : CrystalStyle.BallAndStick,
                RepeatA = 1, RepeatB = 1, RepeatC = 1,
                MaxCost = MaxCost,
                Clip = CrystalClip.Finite,
                MaxBondLength = null,
                IncludeLabels = true,
                BallScale = double.IsFinite(BallScale) && BallScale > 0 ? BallScale : 0.4,
                ProbabilityLevel = ProbabilityLevels.Contains(ProbabilityLevel) ? ProbabilityLevel : 99,
                DisplacementMagnification = DrawnMagnification(),
                PolyhedronOpacity = double.IsFinite(PolyhedronOpacity)
                    ? Math.Clamp(PolyhedronOpacity, 0.1, 0.9) : 0.35,
                ShowPolyhedronVertices = true,
                ShowBondsInsidePolyhedra = true,
                ShowVoidSpheres = ShowVoidSpheres,
            };

            return new SceneInput(request, drawn, options, CoordinationAppearance(appearance.Current), warmMotion,
                false, [], null, MotionMaxWeight, null, false);
        }

        /// <summary>
        /// The appearance of the coordination scene: everything the
        /// structure appearance hides is shown again, the per-atom, image,
        /// bond and polyhedron rules are dropped, no rule limits the bond
        /// length and the cell is not drawn; every other setting is kept.
        /// </summary>
        /// <param name="current">The appearance of the structure as drawn.</param>
        private static CrystalAppearance CoordinationAppearance(CrystalAppearance current)
        {
            // ShowAll first, so atoms of the shell that the structure appearance hides are drawn.
            CrystalAppearance shown = current.ShowAll();

            return shown with
            {
                ShowCell = false,
                AtomDefault = shown.AtomDefault with { MaxBondLength = null },
                ByElement = NoLimit(shown.ByElement),
                BySite = NoLimit(shown.BySite),
                ByGroup = NoLimit(shown.ByGroup),
                ByAtom = ImmutableDictionary<int, AtomStyle>.Empty,
                ByImage = ImmutableDictionary<AtomImage, AtomStyle>.Empty,
                ByBond = ImmutableDictionary<int, BondStyle>.Empty,
                ByPolyhedron = ImmutableDictionary<int, PolyhedronStyle>.Empty,
                RemovedBonds = ImmutableHashSet<int>.Empty,
            };
        }

        private static ImmutableDictionary<TKey, AtomStyle> NoLimit<TKey>(ImmutableDictionary<TKey, AtomStyle> rules)
            where TKey : notnull
        {
            // Returns the same dictionary when no rule sets a limit, avoiding a copy.
            if (!rules.Values.Any(s => s.MaxBondLength is not null))
                return rules;

            return rules.ToImmutableDictionary(p => p.Key, p => p.Value with { MaxBondLength = null });
        }
    }
}
