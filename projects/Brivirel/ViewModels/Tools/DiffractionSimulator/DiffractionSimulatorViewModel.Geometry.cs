using Unit = ReactiveUI.Primitives.RxVoid;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Reactive;
using System.Reactive.Linq;
using Brivirel.ViewModels.Results.Structure;
using ReactiveUI;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Pelrenia.CIF;
using Pelrenia.SearchMatch;
using Viewer3D;
using Viewer3D.Crystal;

namespace Brivirel.ViewModels.Tools.DiffractionSimulator;

/// <summary>
/// The geometry tools: a bond is selected by clicking two bonded atoms, and a drag stretches it, twists its
/// torsion or moves a rigid group. The readouts describe the selection.
/// </summary>
public sealed partial class DiffractionSimulatorViewModel : ToolViewModelBase, ICrystalSceneInteraction
{
    /// <summary>
    /// The pair of atoms the geometry drags act on and the readouts quote, with the atoms that complete the
    /// dihedral when they exist: the neighbours of one atom on the far side of its bond to the other.
    /// </summary>
    internal sealed record SelectedBond(
        AtomRef A,
        AtomRef B,
        AtomRef? P = null,
        AtomRef? Q = null);

    /// <summary>Whether a group drag rotates the group about the view direction instead of translating it.</summary>
    [Reactive]
    public partial bool RotateGroup { get; set; }

    /// <summary>A notice about the current selection or drag. Null when there is nothing to say.</summary>
    [Reactive]
    public partial string? GeometryNotice { get; private set; }

    /// <summary>The selected atoms and the length between them, or a prompt after a first atom.</summary>
    [Reactive]
    public partial string? BondText { get; private set; }

    /// <summary>
    /// The selected bond's dihedral, when both of the bonding atoms have a bond of their own on the far side.
    /// </summary>
    [Reactive]
    public partial string? DihedralText { get; private set; }

    /// <summary>Whether the last molecule asked for exists.</summary>
    [Reactive]
    public partial bool IsMoleculeAvailable { get; private set; }

    /// <summary>Why a molecule could not be moved. Null when it could.</summary>
    [Reactive]
    public partial string? MoleculeUnavailableReason { get; private set; }

    internal SelectedBond? Selected => selectedBond;

    private void InitializeGeometry()
    {
        // A new tool starts empty: a selection from one tool does not outlive it.
        disposables.Add(this
            .WhenAnyValue(x => x.Tool)
            .Skip(1)
            .Subscribe(_ =>
            {
                // The tool changes first, and the drag and selection are cleared before the scene
                // is redrawn, so no mark from the old tool is left drawn.
                IsGroupTool = Tool == SimulatorTool.Group;

                CancelDrag();
                ClearGeometrySelection();

                if (Model is { } current)
                    RefreshScene(current);
            }));

        // Choosing a group again is an explicit decision, so a fallback from one selection does not make
        // every later one a polyhedron.
        disposables.Add(this
            .WhenAnyValue(x => x.GroupTarget)
            .Skip(1)
            .Subscribe(_ => moleculeFellBack = false));
    }

    private void RestoreMoleculeChoice()
    {
        // This only restores a fallback made by GroupOf. A choice the user made since then has
        // already cleared the flag.
        if (moleculeFellBack)
            GroupTarget = SimulatorGroupTarget.Molecule;
    }

    /// <summary>Drops the selection, an open geometry drag and the readouts.</summary>
    private void ClearGeometrySelection()
    {
        pendingAtom = null;
        selectedBond = null;
        geometryDrag = null;
        GeometryNotice = null;
        BondText = null;
        DihedralText = null;
        IsMoleculeAvailable = true;
        MoleculeUnavailableReason = null;
    }

    /// <summary>
    /// Handles a click with the bond or torsion tool. Returns false when the click is not one for the
    /// geometry selection.
    /// </summary>
    internal bool HandleGeometryClick(CrystalItemInfo item)
    {
        // A group tool remembers the group behind the atom that was clicked, so a drag that follows is
        // known to belong to it. The selection is not affected.
        if (Tool == SimulatorTool.Group
            && Model is { } viewed
            && AtomOf(item) is { } anchor)
        {
            // Returning false leaves the click to the scene's other handlers; only the candidate
            // group is remembered here.
            RememberRigidCandidate(anchor, GroupOf(viewed, anchor).Candidates);
            return false;
        }

        if (Tool is not (SimulatorTool.Bond or SimulatorTool.Torsion)
            || Model is not { } model
            || AtomOf(item) is not { } clicked)
            return false;

        // Clicking the pending atom again counts as a restart, not a bond to itself, so a selected
        // bond always has two different atoms.
        if (pendingAtom is not { } start || start == clicked)
        {
            // A first atom, or the same atom clicked twice, starts the selection over.
            pendingAtom = clicked;
            selectedBond = null;
            GeometryNotice = null;
        }
        else if (AreBonded(model, start, clicked))
        {
            pendingAtom = null;
            selectedBond = new SelectedBond(start, clicked, Neighbor(model, start, clicked), Neighbor(model, clicked, start));
            GeometryNotice = null;
        }
        else
        {
            // An unbonded second click becomes the new first atom, so the next click can complete
            // a bond from it without starting over.
            pendingAtom = clicked;
            selectedBond = null;
            GeometryNotice = NotBondedNotice;
        }

        RefreshScene(model);

        return true;
    }

    /// <summary>
    /// The model atom under a scene item, with the lattice shift of the image that was drawn, or null for
    /// an item that does not stand for one.
    /// </summary>
    private AtomRef? AtomOf(CrystalItemInfo item)
    {
        // The uint casts reject negative indices and indices past the end in a single comparison.
        if (isClosed ||
            Model is not { } model ||
            shownStructure is not { } structure ||
            item.Kind != CrystalItemKind.Atom ||
            (uint)item.AtomIndex >= (uint)structure.Atoms.Count)
        {
            return default;
        }

        var atom = structure.Atoms[item.AtomIndex];

        // Void atoms and atoms with no source image cannot be edited, so they are never selected.
        if (atom.IsVoid || (uint)atom.SiteIndex >= (uint)model.Sites.Count || atom.SourceIndex < 0)
            return default;

        return new AtomRef(atom.SiteIndex, atom.SourceIndex, item.Offset.A, item.Offset.B, item.Offset.C);
    }

    private bool AreBonded(StructureModel model, AtomRef a, AtomRef b)
    {
        // Bonds are listed from the untranslated first atom, so the second atom is shifted by the first
        // atom's lattice translation before the lookup.
        var origin = a with { Ta = 0, Tb = 0, Tc = 0 };
        // The bond list is keyed on the first atom at the origin cell, so the second atom is
        // shifted by minus the first atom's translation. Example: A at (1,0,0) and B at (1,1,0)
        // are looked up as A at (0,0,0) against B at (0,1,0).
        var target = b.Shift(-a.Ta, -a.Tb, -a.Tc);

        return geometry.Bonds(model).Any(bond => bond.A == origin && bond.B == target);
    }

    /// <summary>
    /// A bonded neighbour of the atom other than the given one, shifted into the atom's image, or null when
    /// there is none.
    /// </summary>
    private AtomRef? Neighbor(StructureModel model, AtomRef atom, AtomRef other)
    {
        var origin = atom with { Ta = 0, Tb = 0, Tc = 0 };

        foreach (var bond in geometry.Bonds(model))
        {
            if (bond.A != origin)
                continue;

            // Bonds are stored from the untranslated atom, so the neighbour is shifted back into
            // the image that was clicked before it is compared with the other atom.
            var neighbour = bond.B.Shift(atom.Ta, atom.Tb, atom.Tc);

            // The first bonded neighbour that is not the other bond atom is taken; with several
            // candidates the bond list's order decides which one completes the dihedral.
            if (neighbour != other)
                return neighbour;
        }

        return default;
    }

    /// <summary>
    /// Drives the geometry drags from a scene drag callback: a grab starts one, each step follows the
    /// cursor, a release applies the last step and ends it, and a cancel drops it.
    /// </summary>
    internal void DragGeometry(CrystalItemInfo item, Vector3 origin, Vector3 direction, CrystalDragPhase phase)
    {
        switch (phase)
        {
            case CrystalDragPhase.Start:

                // Any drag still open is dropped first, so a grab always starts from the current
                // model.
                CancelDrag();
                StartGeometryDrag(item, origin, direction);

                break;

            case CrystalDragPhase.Move when geometryDrag is not null:

                MoveGeometry(origin, direction);

                break;

            // The release applies the last cursor position before the drag ends, so the final step
            // is kept.
            case CrystalDragPhase.End when geometryDrag is not null:

                MoveGeometry(origin, direction);
                EndDrag();

                break;

            case CrystalDragPhase.Cancel:

                CancelDrag();

                break;
        }
    }

    /// <summary>
    /// Whether a grab on the item starts a geometry drag: with the group tool any atom of the model, with the
    /// bond or torsion tool one of the two atoms of the selected bond.
    /// </summary>
    private bool CanDragGeometry(CrystalItemInfo item) =>
        Model is not null && AtomOf(item) is { } atom && Tool switch
        {
            SimulatorTool.Group => true,
            SimulatorTool.Bond or SimulatorTool.Torsion => selectedBond is { } bond && (atom == bond.A || atom == bond.B),
            _ => false,
        };

    /// <summary>
    /// Starts a geometry drag from a grab. A group tool moves the group the grabbed atom belongs to, a
    /// bond or torsion tool acts on the selected bond from the grabbed atom against the other one.
    /// </summary>
    private void StartGeometryDrag(CrystalItemInfo item, Vector3 origin, Vector3 direction)
    {
        if (!CanDragGeometry(item)
            || AtomOf(item) is not { } anchor
            || Model is not { } model
            || shownStructure is not { } structure
            || direction.LengthSquared() == 0)
        {
            return;
        }

        var cell = structure.Cell;
        var normal = Vector3.Normalize(direction);

        // The cursor is tracked on the plane through the grabbed atom that faces the viewer, so
        // each later step is measured from this hit.
        if (ScenePoint(model, cell, anchor) is not { } anchorPoint
            || PlaneHit(origin, direction, anchorPoint, normal) is not { } hit)
        {
            return;
        }

        GeometryDrag drag;

        if (Tool == SimulatorTool.Group)
        {
            var (candidate, notice) = GroupOf(model, anchor);
            RememberRigidCandidate(anchor, candidate);

            // A member with no scene position counts at the anchor's point, so the centroid never
            // fails; it only shifts toward the anchor.
            var members = candidate.Select(atom => ScenePoint(model, cell, atom) ?? anchorPoint).ToArray();
            var centroid = GeometryDragMath.Centroid(members);

            drag = new GeometryDrag(
                SimulatorTool.Group,
                anchor,
                anchor,
                candidate,
                cell,
                normal,
                anchorPoint,
                hit,
                normal,
                GeometryDragMath.Lever(anchorPoint - centroid, normal, normal),
                0,
                notice);
        }
        else
        {
            // A bond or torsion drag relies on CanDragGeometry having confirmed that a bond is
            // selected.
            var bond = selectedBond!;

            // The grabbed atom stays where it is and the other end of the bond moves, so the axis
            // points from the moving atom toward the grabbed one.
            var moving = anchor == bond.A ? bond.B : bond.A;

            if (ScenePoint(model, cell, moving) is not { } fixedPoint)
                return;

            var axis = anchorPoint - fixedPoint;

            drag = new GeometryDrag(
                Tool,
                moving,
                anchor,
                Array.Empty<AtomRef>(),
                cell,
                normal,
                anchorPoint,
                hit,
                axis,
                GeometryDragMath.Lever(anchorPoint - fixedPoint, axis, normal),
                axis.Length(),
                null);
        }

        BeginDrag();

        // BeginDrag may refuse to start; the drag is kept only once it has begun, so later steps
        // never act on an unstarted drag.
        if (!IsDragging)
            return;

        geometryDrag = drag;
        GeometryNotice = drag.Notice;
    }

    /// <summary>
    /// Applies the cursor's movement since the grab, from the geometry edit the drag asks for. A notice
    /// from the edit replaces the drag's own.
    /// </summary>
    private void MoveGeometry(Vector3 origin, Vector3 direction)
    {
        if (geometryDrag is not { } drag || dragStart is not { } start ||
            PlaneHit(origin, direction, drag.Anchor, drag.Normal) is not { } hit)
        {
            return;
        }

        // Every step is measured from the grab and applied to the model saved at the start, not
        // added to the previous step, so errors do not build up over the drag.
        var delta = hit - drag.Grab;

        var edit = drag.Tool switch
        {
            SimulatorTool.Bond => geometry.StretchBond(
                start,
                drag.Fixed,
                drag.Moving,
                Math.Max(0.5, drag.StartLength + GeometryDragMath.AlongAxis(drag.Axis, delta))),

            SimulatorTool.Torsion => geometry.Torsion(
                start,
                drag.Fixed,
                drag.Moving,
                GeometryDragMath.AngleAroundAxis(drag.Axis, drag.Lever, drag.Lever + delta)),

            _ => MoveGroup(start, drag, delta),
        };

        // The edit's notice wins, and the drag's fallback notice is shown again once the edit has
        // none.
        GeometryNotice = edit.Notice ?? drag.Notice;

        DragTo(edit.Model);
    }

    /// <summary>
    /// Moves the group rigidly: rotated about the drag's axis when rotation is on, translated by the
    /// cursor's movement otherwise.
    /// </summary>
    private GeometryEdit MoveGroup(StructureModel start, GeometryDrag drag, Vector3 delta)
    {
        if (RotateGroup)
        {
            // The rigid move works in fractional coordinates, so the Cartesian axis and the
            // displacement are converted through the cell first.
            var (ax, ay, az) = drag.Cell.ToFractional(drag.Axis.X, drag.Axis.Y, drag.Axis.Z);
            var angle = GeometryDragMath.AngleAroundAxis(drag.Axis, drag.Lever, drag.Lever + delta);

            // A rotation has no translation, and a translation (below) has a null axis and a zero
            // angle.
            return geometry.MoveRigidGroup(start, drag.Group, [ax, ay, az], angle, [0, 0, 0]);
        }

        var (dx, dy, dz) = drag.Cell.ToFractional(delta.X, delta.Y, delta.Z);

        return geometry.MoveRigidGroup(start, drag.Group, null, 0, [dx, dy, dz]);
    }

    /// <summary>
    /// The atoms a group tool moves for this anchor, with a notice when the choice changed: a molecule
    /// that does not exist falls back to the coordination polyhedron and says so.
    /// </summary>
    private (IReadOnlyList<AtomRef> Candidates, string? Notice) GroupOf(StructureModel model, AtomRef atom)
    {
        if (GroupTarget != SimulatorGroupTarget.Molecule)
            return (geometry.CoordinationPolyhedron(model, atom), null);

        if (geometry.Molecule(model, atom) is { } molecule)
        {
            IsMoleculeAvailable = true;
            MoleculeUnavailableReason = null;

            return (molecule, null);
        }

        IsMoleculeAvailable = false;
        MoleculeUnavailableReason = NoMoleculeReason;
        // Switching the target to polyhedron is recorded in moleculeFellBack, so
        // RestoreMoleculeChoice can bring the molecule choice back later.
        GroupTarget = SimulatorGroupTarget.CoordinationPolyhedron;
        moleculeFellBack = true;

        return (geometry.CoordinationPolyhedron(model, atom), NoMoleculeReason);
    }

    /// <summary>
    /// An atom's Cartesian position: its site image's fractional position shifted by its lattice
    /// translation, or null when the site or the image does not exist.
    /// </summary>
    private Vector3? ScenePoint(StructureModel model, CrystalCell cell, AtomRef atom)
    {
        if ((uint)atom.Site >= (uint)model.Sites.Count)
            return default;

        // Positions come from the site's symmetry images; the atom's lattice translation is added
        // in fractional units before the conversion to Cartesian.
        var images = editor.GetSiteFreedom(model, atom.Site).Images;

        if ((uint)atom.Image >= (uint)images.Count)
            return default;

        var image = images[atom.Image];

        return cell.ToCartesian(image.X + atom.Ta, image.Y + atom.Tb, image.Z + atom.Tc);
    }

    private static bool IsValid(StructureModel model, AtomRef atom) => (uint)atom.Site < (uint)model.Sites.Count;

    /// <summary>
    /// The line between the selected atoms and, when both ends of a dihedral exist, the dihedral wedge at
    /// the bond, drawn on the marker ids.
    /// </summary>
    internal IReadOnlyList<SceneItem> GeometryMarks(StructureModel model, CrystalCell cell)
    {
        if (selectedBond is not { } bond ||
            ScenePoint(model, cell, bond.A) is not { } start ||
            ScenePoint(model, cell, bond.B) is not { } end)
        {
            return [];
        }

        var marks = new List<SceneItem>
        {
            new LineItem
            {
                Id = BondMarkId,
                Pickable = false,
                Start = start,
                End = end,
                Color = BondMarkColor,
                Width = 4,
            },
        };

        if (bond.P is { } p &&
            bond.Q is { } q &&
            ScenePoint(model, cell, p) is { } a &&
            ScenePoint(model, cell, q) is { } d &&
            DihedralDegrees(model, bond) is { } degrees)
        {
            // The wedge radius is 40% of the bond length. Example: a 2.0 Å bond gets a 0.8 Å
            // wedge.
            var radius = 0.4f * Vector3.Distance(start, end);

            marks.AddRange(MeasureShapes
                .Dihedral(a, start, end, d, radius, BondMarkColor, FormatDegrees(degrees), 24, 1.5f, 5f)
                .Select(item => WithId(item, DihedralMarkId)));
        }

        return marks;
    }

    /// <summary>Describes the selection: its two atoms and length, and its dihedral when complete.</summary>
    private void UpdateGeometryReadouts(StructureModel model)
    {
        // Sites are checked again because the model may have changed since the selection was made,
        // and Label indexes Sites without a check.
        if (selectedBond is { } bond && IsValid(model, bond.A) && IsValid(model, bond.B))
        {
            var length = Distance(geometry.Position(model, bond.A), geometry.Position(model, bond.B));

            // InvariantCulture keeps a decimal point in the readout under any system locale.
            BondText = $"Bond {Label(model, bond.A)}-{Label(model, bond.B)}: {length.ToString("F4", System.Globalization.CultureInfo.InvariantCulture)} Å";

            DihedralText = DihedralDegrees(model, bond) is { } degrees
                ? $"Dihedral {Label(model, bond.P)}-{Label(model, bond.A)}-{Label(model, bond.B)}-{Label(model, bond.Q)}: {FormatDegrees(degrees)}"
                : null;

            return;
        }

        BondText = pendingAtom is { } atom && IsValid(model, atom)
            ? $"{Label(model, atom)} selected. Click a bonded atom."
            : null;

        DihedralText = null;
    }

    private double? DihedralDegrees(StructureModel model, SelectedBond bond)
    {
        if (bond.P is not { } p || bond.Q is not { } q || !IsValid(model, p) || !IsValid(model, q))
            return default;

        return geometry.Dihedral(model, p, bond.A, bond.B, q);
    }

    /// <summary>
    /// A missing dihedral end gives an empty label, not an exception.
    /// </summary>
    private static string Label(StructureModel model, AtomRef? atom) => atom is { } a ? model.Sites[a.Site].Label : string.Empty;

    private static string FormatDegrees(double degrees) =>
        degrees.ToString("F1", System.Globalization.CultureInfo.InvariantCulture) + '\u00B0';

    /// <summary>
    /// Positions come as three-element arrays, and only the first three entries are read.
    /// </summary>
    private static double Distance(double[] p, double[] q) =>
        Math.Sqrt(
            (p[0] - q[0]) * (p[0] - q[0])
            + (p[1] - q[1]) * (p[1] - q[1])
            + (p[2] - q[2]) * (p[2] - q[2]));

    /// <summary>
    /// The scene item with its identity replaced, so the mark cannot be picked and keeps its identity when
    /// the rest of the scene changes around it.
    /// </summary>
    private static SceneItem WithId(SceneItem item, int id) => item switch
    {
        LineItem line => new LineItem
        {
            Id = id,
            Pickable = false,
            Start = line.Start,
            End = line.End,
            Color = line.Color,
            Width = line.Width,
            Dash = line.Dash,
        },
        LabelItem label => new LabelItem
        {
            Id = id,
            Pickable = false,
            Position = label.Position,
            Text = label.Text,
            Color = label.Color,
            Size = label.Size,
            Offset = label.Offset,
        },
        _ => item,
    };

    /// <summary>Whether the simulated curve carries counting noise.</summary>
    [Reactive]
    public partial bool UseCountingNoise { get; set; }

    /// <summary>The maximum counts the counting noise is scaled to.</summary>
    [Reactive]
    public partial double MaximumCounts { get; set; }

    /// <summary>The seed the counting noise is drawn from.</summary>
    [Reactive]
    public partial int NoiseSeed { get; private set; }

    public ReactiveCommand<Unit, Unit> NewNoiseCommand { get; private set; }

    /// <summary>
    /// The noise the simulated curve should carry, or null when there is none: off, or a non-positive
    /// or non-finite maximum.
    /// </summary>
    public SimulationNoise? Noise =>
        UseCountingNoise && MaximumCounts is > 0 and var maximum && double.IsFinite(maximum)
            ? new SimulationNoise(maximum, NoiseSeed)
            : null;
}
