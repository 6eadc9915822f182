using BaseLibrary;
using Brivirel.Business.Results;
using Brivirel.Models.Results;
using Brivirel.ViewModels.Base;
using ReactiveUI;
using ReactiveUI.Binding;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Viewer3D;
using Viewer3D.Crystal;

namespace Brivirel.ViewModels.Results.Structure;

// The view of a displayed crystal structure and its controls.
public partial class CrystalStructureViewModel : ViewModelPageBase, IBondDrawingTarget
{
    // The words for a selected item, by its identifier in the crystal scene: the describer's text, else
    // the structure's own facts, with the displacement of an atom in the thermal style and a note when
    // the item is drawn translated or drawn to complete the coordination.
    private string DescribeItem(int id)
    {
        CrystalItemInfo info = crystalScene?.Lookup(id);

        if (info == null || structure == null)
            return string.Empty;

        // In coordination mode the coordination describer answers alone, and none of the
        // translation or completion notes below are added.
        if (IsCoordinationMode && coordinationSphere is { } sphere)
            return DescribeCoordinationItem(info, sphere);

        string text = info.Kind switch
        {
            CrystalItemKind.Atom => AtomText(info.AtomIndex),
            CrystalItemKind.Polyhedron => PolyhedronText(info.PolyhedronIndex),
            CrystalItemKind.Annotation => AnnotationText(info.AnnotationIndex),
            _ => BondText(info.BondIndex)
        };

        // A polyhedron's translation note comes straight after its text. For an atom, the
        // displacement line comes first and the translation note follows it.
        if (info.Kind == CrystalItemKind.Polyhedron && info.Offset != LatticeShift.Zero)
            text += string.Create(CultureInfo.InvariantCulture, $"\nDrawn translated by ({info.Offset.A} {info.Offset.B} {info.Offset.C})");

        // The displacement line is added only in the thermal style, only with a describer that
        // handles displacement, and only when that describer gives text.
        if (info.Kind == CrystalItemKind.Atom && IsThermalStyle &&
            describer is ICrystalDisplacementDescriber displacementInfo &&
            displacementInfo.DescribeDisplacement(info.AtomIndex, UVersion) is { Length: > 0 } displacement)
            text += "\n" + displacement;

        if (info.Kind == CrystalItemKind.Atom && info.Offset != LatticeShift.Zero)
            text += string.Create(CultureInfo.InvariantCulture, $"\nDrawn translated by ({info.Offset.A} {info.Offset.B} {info.Offset.C})");

        if (info.IsCompletion)
            text += "\nOutside the block of cells, drawn to complete the coordination";

        return text;
    }

    // The words for an atom: the describer's, else the label, the element, the occupancy and the position.
    private string AtomText(int index)
    {
        if (describer?.DescribeAtom(index) is { Length: > 0 } text)
            return text;

        CrystalAtom atom = structure.Atoms[index];

        return string.Create(CultureInfo.InvariantCulture,
            $"{atom.Label}  {atom.Element}  occupancy {atom.Occupancy:0.####}\nx {atom.X:F5}  y {atom.Y:F5}  z {atom.Z:F5}");
    }

    private string PolyhedronText(int index)
    {
        if (describer is ICrystalPolyhedronDescriber polyhedronInfo &&
            polyhedronInfo.DescribePolyhedron(index) is { Length: > 0 } text)
            return text;

        // The unsigned comparison turns away a negative index and one past the end in a single
        // test, so neither reaches the list.
        if ((uint)index >= (uint)structure.Polyhedra.Count)
            return string.Empty;

        CrystalPolyhedron polyhedron = structure.Polyhedra[index];

        return "Polyhedron around " + structure.Atoms[polyhedron.Center].Label;
    }

    // The words of an annotation: the caller's, else the text of a label.
    private string AnnotationText(int index)
    {
        if (describer is ICrystalAnnotationDescriber annotationInfo &&
            annotationInfo.DescribeAnnotation(index) is { Length: > 0 } text)
            return text;

        if ((uint)index >= (uint)structure.Annotations.Count ||
            structure.Annotations[index] is not LabelItem label)
            return string.Empty;

        return label.Text;
    }

    // The words for a bond: the caller's, else the atoms it joins and the length of the bond.
    private string BondText(int index)
    {
        if (describer?.DescribeBond(index) is { Length: > 0 } text)
            return text;

        // Measured on the structure the bond is drawn from, when there is one.
        CrystalStructure drawn = drawnStructure ?? structure;

        // Checked against the list the bond is read from, which may be the drawn structure rather
        // than the shown one.
        if ((uint)index >= (uint)drawn.Bonds.Count)
            return string.Empty;

        CrystalBond bond = drawn.Bonds[index];
        CrystalAtom first = drawn.Atoms[bond.First];
        CrystalAtom second = drawn.Atoms[bond.Second];

        CrystalCell cell = drawn.Cell;

        // The bond's lattice shift is added to the second atom before the difference is taken, so
        // a bond across a cell face measures short. For example, x 0.9 to x 0.1 with shift A 1 is
        // a difference of 0.2 along a, not -0.8.
        Vector3 length = cell.ToCartesian(
            second.X + bond.Shift.A - first.X,
            second.Y + bond.Shift.B - first.Y,
            second.Z + bond.Shift.C - first.Z);

        return string.Create(CultureInfo.InvariantCulture, $"{first.Label}-{second.Label}  {length.Length():F4} Å");
    }

    // The fraction a center coordinate is clamped to: a NaN or an infinity reads as the middle of the
    // cell.
    private static double CenterFraction(double value) =>
        double.IsFinite(value) ? Math.Clamp(value, 0d, 1d) : 0.5;

    // Whether one style asks for the bonds of the cell to be cut at a length: the whole-structure
    // style or any per-element, per-site, per-group, per-atom or per-image style.
    private static bool AnyBondLimit(CrystalAppearance appearance)
    {
        // A NaN or zero length counts as no limit, since only a length above 0 passes the test.
        static bool Positive(AtomStyle style) => style.MaxBondLength > 0d;

        return Positive(appearance.AtomDefault) ||
            appearance.ByElement.Values.Any(Positive) ||
            appearance.BySite.Values.Any(Positive) ||
            appearance.ByGroup.Values.Any(Positive) ||
            appearance.ByAtom.Values.Any(Positive) ||
            appearance.ByImage.Values.Any(Positive);
    }

    // Puts the center of the sphere on the selected atom of the main view and turns the sphere on.
    private void CenterOnSelectedAtom()
    {
        // A selection that is not an atom, or an atom index outside the structure, leaves the
        // sphere as it was.
        if (IsCoordinationMode || SelectedItemId is not { } id ||
            crystalScene?.Lookup(id) is not { Kind: CrystalItemKind.Atom } info ||
            structure == null || (uint)info.AtomIndex >= (uint)structure.Atoms.Count)
            return;

        CrystalAtom atom = structure.Atoms[info.AtomIndex];

        // The flag stays raised while the four properties change. It is lowered in finally, so an
        // exception cannot leave it raised. The rebuild and the save then run once, after all four
        // values are set.
        syncingAppearance = true;

        try
        {
            // The atom's position with its drawn translation, folded into the range 0 to 1.
            SphereCenterX = InOriginCell(atom.X + info.Offset.A);
            SphereCenterY = InOriginCell(atom.Y + info.Offset.B);
            SphereCenterZ = InOriginCell(atom.Z + info.Offset.C);
            IsSphere = true;
        }
        finally
        {
            syncingAppearance = false;
        }

        Rebuild(false);
        SaveAppearance();

        // The camera is framed only when it does not follow the camera of another view.
        if (Scene is { } built && !FollowsCamera)
            Camera.Frame(built);
    }

    // The value inside the cell around the origin.
    private static double InOriginCell(double value) => value - Math.Floor(value);

    // Whether the center of the sphere can move onto the selected atom, and the tooltip the button
    // carries.
    private void UpdateCenterOnSelection()
    {
        // The same rule as the guard of CenterOnSelectedAtom, without its bounds check on the atom
        // index.
        CanCenterOnSelection = !IsCoordinationMode && SelectedItemId is { } id &&
            crystalScene?.Lookup(id) is { Kind: CrystalItemKind.Atom };

        CenterOnSelectionTip = IsCoordinationMode
            ? "Click a neighbor to center on it. Esc goes back to the full structure."
            : CanCenterOnSelection
                ? "Put the center of the sphere on the selected atom"
                : "Select an atom in the view to put the center on it";

        UpdateCoordinationAvailability();
    }

    // The magnification a displacement is drawn at, for the legend. Out of range reads as 1.
    internal double DrawnMagnification() =>
        double.IsFinite(DisplacementMagnification) && DisplacementMagnification is >= 0.1 and <= 5d
            ? DisplacementMagnification
            : 1d;

    // The legend of the probability level: the fraction drawn and which part of U the labels and the
    // coloring use, the magnification when it is not 1, and the atoms without data.
    private string LegendText(int level)
    {
        string part = UVersion switch
        {
            DisplacementVersion.Thermal => "thermal part",
            DisplacementVersion.Static => "static part",
            _ => "total"
        };

        double magnification = DrawnMagnification();

        // The magnification is exactly 1 whenever it is out of range, because DrawnMagnification
        // falls back to 1.
        string text = magnification == 1d
            ? string.Create(CultureInfo.InvariantCulture, $"Probability {level}%; U shown: {part}")
            : string.Create(CultureInfo.InvariantCulture, $"Probability {level}% (drawn at {magnification:0.##}× size); U shown: {part}");

        int missing = displacements?.MissingCount(UVersion) ?? 0;

        // With no displacement data at all, the missing count stays 0 and only the no-data line is
        // written.
        if (displacements == null)
            text += "\nNo displacement parameters (no data)";
        else if (missing > 0)
            text += UVersion == DisplacementVersion.Total
                ? "\n" + (missing == 1 ? "1 atom" : $"{missing} atoms") + " without U (no data)"
                : "\n" + (missing == 1 ? "1 atom" : $"{missing} atoms") + " without the declared parts of U (no data)";

        return text;
    }

    // Faces the camera along a fixed direction of the cell, the given direction against the up
    // direction of the same basis, however that basis is derived from the cell. Empty before a
    // structure is shown or while a mesh is; an axis too short to face along is ignored.
    private void LookAlong(Func<CrystalCell, Vector3> direction, Func<CrystalCell, Vector3> up)
    {
        if (structure == null)
            return;

        LookAlong(direction(structure.Cell), up(structure.Cell));
    }

    // Faces the camera along a direction in the crystallographic basis, with the up direction in the
    // same basis, and frames the scene: the camera is left where it is while the axis is too short to
    // face along. Empty before a structure is shown or while a mesh is.
    public void LookAlong(Vector3 direction, Vector3 up)
    {
        // The squared length bound of 1e-12 is an axis length under 1e-6.
        if (structure == null || Scene == null || IsMeshShown || direction.LengthSquared() < 1e-12f)
            return;

        Camera.LookAlong(-direction, up);
        Camera.Frame(Scene);
    }

    // The file of a saved image: the export target's folder and name with ".png", fitted to 150
    // characters and not taken by another file; null when there is no target.
    private string ExportFilePath(string suffix)
    {
        if (ExportTarget(suffix) is not { } target)
            return null;

        (string folder, string name) = target;

        // The 150-character limit applies to the whole path, folder included.
        return FileMethods.FileNameAvailable(FileMethods.FitFileNameLength(Path.Combine(folder, name + ".png"), 150));
    }

    // The folder and the file name (to combine with ".png", too) an image of the current view is saved
    // into: the active work's — its folder and its title — or, with no work active, the fallback
    // folder and the export's name on its own; null when neither gives a folder.
    private (string folder, string name)? ExportTarget(string suffix)
    {
        string? workFolder = AppState?.FolderWorkActive;

        if (workFolder != null && !string.IsNullOrWhiteSpace(workFolder))
            return (workFolder, FileMethods.CutCharacterFileForbiden(AppState!.WorkActiveTitle + " - " + ExportName + suffix));

        string? fallback = FallbackExportFolder?.Invoke();

        if (fallback is null || string.IsNullOrWhiteSpace(fallback))
            return null;

        // The fallback folder is created before its path is returned, so the image can be written
        // into it. If the folder already exists, this does nothing.
        Directory.CreateDirectory(fallback);

        return (fallback, FileMethods.CutCharacterFileForbiden(ExportName + suffix));
    }

    private async Task SavePngAsync(double scale, string suffix)
    {
        var path = ExportFilePath(suffix);

        if (path is null)
        {
            // This message is shown whenever no folder could be found, including when the fallback
            // gives none.
            AddNotification(GOSMessageType.Success, "The structure image was not saved: there is no active work.");
            return;
        }
        // An empty render is treated like a missing one.
        byte[]? png = RenderPng?.Invoke(scale);

        if (png is not { Length: > 0 })
        {
            AddNotification(GOSMessageType.Success, "The structure image was not saved.");
            return;
        }
        await WriteImageFile(path, png);

        AddNotification(GOSMessageType.Success, $"The structure image was saved in '{path}'.", true);
    }

    // Puts an image of the current view on the clipboard.
    private async Task CopyPngAsync()
    {
        // The clipboard image is always rendered at scale 1.
        byte[]? png = RenderPng?.Invoke(1);

        if (png is not { Length: > 0 } || CopyPngToClipboard is not { } copy)
        {
            AddNotification(GOSMessageType.Success, "The structure image was not copied.");
            return;
        }

        await copy(png);
    }

    // A statement that an animation was not shown because its frames would hold too many items.
    public static string FramesCeilingText(long weight, long limit) =>
        string.Create(CultureInfo.InvariantCulture, $"The animation is not shown: its frames would hold about {weight:N0} items, and the viewer keeps at most {limit:N0}. Choose a smaller block or fewer frames.");

    // The label of the shown frame of the sequence; empty with no sequence shown.
    [Reactive] public partial string? SequenceStepText { get; private set; }

    // The distinct labels of the frames of the shown sequence, in frame order; empty with no sequence
    // shown.
    [Reactive] public partial IReadOnlyList<string>? SequenceStepTexts { get; private set; }

    // Publishes the step text of the shown frame and the step texts of the shown sequence.
    private void CreateFrames()
    {
        RUIDisposables.Add(this.WhenAnyValue(x => x.Sequence, x => x.FrameIndex)
            .Subscribe(v => SequenceStepText = StepText(v.Property1, v.Property2)));

        RUIDisposables.Add(this.WhenAnyValue(x => x.Sequence)
            .Subscribe(sequence => SequenceStepTexts = StepTexts(sequence)));
    }

    // Shows a sequence of structures as an animation: the frames in order, one appearance and, when
    // given, one step text for each, every frame shown for the frame duration. When isNew the
    // animation begins from its first frame. endsHold, when given, is the least time the first and the
    // last frame are shown.
    public void ShowFrames(IReadOnlyList<CrystalStructure> frames, IReadOnlyList<CrystalAppearance> appearances,
        ICrystalStructureDescriber describer, IReadOnlyList<string> stepTexts, TimeSpan frameDuration, bool isNew,
        TimeSpan? endsHold = null)
    {
        ArgumentNullException.ThrowIfNull(frames);
        ArgumentNullException.ThrowIfNull(appearances);

        if (frames.Count == 0)
            throw new ArgumentException("An animation needs at least one frame.", nameof(frames));

        if (appearances.Count != frames.Count)
            throw new ArgumentException("One appearance per frame.", nameof(appearances));

        if (stepTexts is not null && stepTexts.Count != frames.Count)
            throw new ArgumentException("One step text per frame.", nameof(stepTexts));

        if (frameDuration <= TimeSpan.Zero)
            throw new ArgumentOutOfRangeException(nameof(frameDuration), "The frame duration is positive.");

        if (endsHold is { } hold && hold <= TimeSpan.Zero)
            throw new ArgumentOutOfRangeException(nameof(endsHold), "The hold of the first and last frames is positive.");

        // Every frame gets the frame duration first, and the hold only ever lengthens the ends.
        // For example, five frames of 100 ms with a 1 s hold give 1 s, 100 ms, 100 ms, 100 ms, 1
        // s.
        var durations = new TimeSpan[frames.Count];

        Array.Fill(durations, frameDuration);

        if (endsHold is { } ends)
        {
            // The longer of the frame's own duration and the hold.
            durations[0] = Max(durations[0], ends);
            // With one frame, index 0 and ^1 are the same slot, so it simply gets the longer of
            // the two.
            durations[^1] = Max(durations[^1], ends);
        }
        // The lists are copied into arrays here, so later changes to the caller's lists do not
        // reach the remembered frames.
        framesRequest = new FramesRequest(frames.ToArray(), appearances.ToArray(),
            stepTexts is not null ? stepTexts.ToArray() : null, durations, Repeats[Math.Clamp(RepeatIndex, 0, Repeats.Length - 1)]);

        // A false isNew leaves the flag as it was, so an earlier request to begin anew still holds
        // until the frames are published.
        if (isNew)
            framesSequenceIsNew = true;

        // The first frame is shown at once as a plain structure.
        ShowStructureCore(frames[0], describer, appearances[0]);
    }

    // Drops the remembered frames; the next animation is a new one, beginning from its first frame.
    private void ClearFrames()
    {
        framesRequest = null;
        framesSequenceIsNew = true;
    }

    // The remembered frames at the chosen repeat, or null when there are none.
    private FramesRequest FramesInput() =>
        framesRequest is not { } request
            ? null
            : request with { Repeat = Repeats[Math.Clamp(RepeatIndex, 0, Repeats.Length - 1)] };

    // Builds every frame under its appearance — carrying the user's appearance or the view choices —
    // with the view's options, and a companion scene for each when the thermal or the polyhedron style
    // is on, and wraps them in the sequence. Stops on cancellation and when the frames weigh more than
    // the viewer keeps.
    private static SceneSequence BuildFrames(CrystalSceneBuilder sceneBuilder, SceneInput input,
        FramesRequest request, System.Threading.CancellationToken cancellationToken)
    {
        int count = request.Frames.Count;
        // Each frame gets a companion scene when either style is on. Both scenes count towards the
        // weight.
        bool companion = input.Thermal || input.Polyhedra;

        var scenes = new Scene[count];
        var companions = companion ? new Scene[count] : null;

        long weight = 0;

        for (int i = 0; i < count; i++)
        {
            // Cancellation is checked before each frame is built, so a cancel stops the loop
            // between frames.
            cancellationToken.ThrowIfCancellationRequested();

            // The first frame's appearance is passed along with the frame's own when carrying the
            // user's appearance.
            CrystalAppearance appearance = input.KeepUserAppearance
                ? CarryUserAppearance(request.Appearances[i], input.Appearance, request.Appearances[0], true)
                : CarryViewChoices(request.Appearances[i], input.Appearance);

            scenes[i] = sceneBuilder.Build(request.Frames[i], input.Options, appearance).Scene;
            weight += SceneSequence.WeightOf(scenes[i]);

            if (companions is not null)
            {
                // The companion without the principal ellipses and the back faces of the polyhedra.
                companions[i] = sceneBuilder.Build(request.Frames[i], input.Options with
                {
                    PrincipalEllipses = false,
                    PolyhedronBackFaces = false
                }, appearance).Scene;
                weight += SceneSequence.WeightOf(companions[i]);
            }
            // The weight is checked after each frame, so the loop stops as soon as the total
            // passes the limit instead of building every frame first.
            SceneSequence.CheckWeight(weight, input.MotionMaxWeight);
        }

        return new SceneSequence(scenes, request.FrameDurations, request.Repeat, companions,
            input.MotionMaxWeight);
    }

    private static TimeSpan Max(TimeSpan a, TimeSpan b) => a < b ? b : a;

    // Shows a built animation as the sequence, continuing or beginning as said; a null one clears it.
    private void PublishFrames(SceneSequence? frames)
    {
        // Clearing also sets the flag for beginning anew, so the next animation starts from its
        // first frame.
        if (frames == null)
        {
            framesSequence = null;
            Sequence = null;
            IsPlaying = false;
            framesSequenceIsNew = true;
            return;
        }
        // The flag is read before it is cleared, so only the first publish after a new request
        // resets the frame and starts playing.
        bool begin = framesSequenceIsNew;

        framesSequenceIsNew = false;

        if (begin)
            FrameIndex = 0;

        framesSequence = frames;
        Sequence = frames;
        // Synced after the sequence is set, so the leader sees the new frames.
        SyncWithLeader();

        // A new animation plays when motion is enabled, unless a leader drives the frames.
        if (begin && frameLeader == null)
            IsPlaying = MotionEnabled?.Invoke() ?? true;
    }

    // Changes how many times a shown animation repeats, keeping the shown frame as is; with no
    // animation it does nothing.
    private void RepeatFrames(SequenceRepeat repeat)
    {
        if (framesSequence == null)
            return;

        // Compared before the sequence is replaced, since WithRepeat returns the one the
        // comparison must not see.
        var shown = Sequence == framesSequence;

        framesSequence = framesSequence.WithRepeat(repeat);

        if (shown)
            Sequence = framesSequence;
    }

    // The label of a frame of the shown sequence, as the status line's step text; empty with no
    // animation shown or labels of a different frame count.
    private string StepText(SceneSequence? sequence, int frame) =>
        sequence is not null && sequence == framesSequence && framesRequest?.StepTexts is { Count: var count } texts &&
        count == sequence.Frames.Count
            ? texts[Math.Clamp(frame, 0, count - 1)] ?? string.Empty
            : string.Empty;

    // The distinct non-empty labels of a shown sequence, in frame order; empty with no animation shown
    // or labels of a different frame count.
    private string[] StepTexts(SceneSequence? sequence) =>
        sequence is not null && sequence == framesSequence && framesRequest?.StepTexts is { Count: var count } texts &&
        count == sequence.Frames.Count
            ? texts.Where(text => !string.IsNullOrEmpty(text)).Select(text => text!).Distinct(StringComparer.Ordinal).ToArray()
            : Array.Empty<string>();

    public ICrystalSceneInteraction Interaction { get; set; }

    // Receives a click on an item, or a miss as null, with toggle when shift was held: the recentering
    // of coordination mode first, then the interaction's rule, else a select.
    public void Click(int? itemId, bool toggle = false)
    {
        // Recentering in coordination mode takes the click before the interaction or the selection
        // can.
        if (TryRecenterOnClick(itemId, toggle))
            return;

        // A plain click on a known item goes to the interaction first.
        if (!toggle && Interaction is { } interaction && itemId is { } id &&
            crystalScene?.Lookup(id) is { } info && interaction.TryHandleClick(info))
            return;

        Select(itemId, toggle);
    }
}
