using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using Pelrenia.CIF;

namespace Brivirel.ViewModels.Tools.DiffractionSimulator;

public sealed partial class DiffractionSimulatorViewModel
{
    private void InitializeRigidBody()
    {
        // Rigid-body commands are disabled while dragging, so the model is not edited mid-drag.
        var hasModel = this.WhenAnyValue(x => x.Model, x => x.IsDragging, (m, d) => m != null && !d);
        DefineRigidBodyCommand = ReactiveCommand.Create(DefineRigidBody,
            hasModel.CombineLatest(this.WhenAnyValue(x => x.HasRigidCandidate), (ok, c) => ok && c));
        RemoveRigidBodyCommand = ReactiveCommand.Create(RemoveRigidBody,
            hasModel.CombineLatest(this.WhenAnyValue(x => x.HasRigidBody), (ok, b) => ok && b));
        // Without an active work the command can never become enabled.
        var canWriteChanges = activeWork?.CanWriteChanges ?? Observable.Return(false);
        // The running task is kept in UseInModelRun so it can be observed or awaited elsewhere.
        UseInModelCommand = ReactiveCommand.CreateFromTask(() => UseInModelRun = UseInModelAsync(),
            hasModel.CombineLatest(this.WhenAnyValue(x => x.IsFromActiveWork), canWriteChanges,
                (ok, work, can) => ok && work && can));
        disposables.Add(
            this.WhenAnyValue(x => x.SelectedRigidBody).Skip(1).Where(_ => !rigidQuiet)
                .Subscribe(_ =>
                {
                    if (Model is { } m) UpdateRigidBodyPanel(m);
                }));
        // [Disambiguation] Which work is the model being edited from? UseInModel is only possible then.
        disposables.Add(this.WhenAnyValue(x => x.SelectedWorkCell).Subscribe(cell =>
        {
            // Only a model opened from a work cell can be written back into it.
            IsFromActiveWork = cell != null;
            UseInModelTip = cell == null ? NotFromActiveWorkTip : UseInModelTipText;
        }));
        // [DistortionKind] Kinds differ in what they take: the plane only for a shear, the direction for a
        // stretch or a shear, and the value with a label that depends on the kind.
        disposables.Add(this.WhenAnyValue(x => x.RigidDistortion).Subscribe(kind =>
        {
            HasDistortionValue = kind != StructureDistortionKind.None;
            HasDistortionDirection = kind is StructureDistortionKind.AxialAlongAxis or StructureDistortionKind.ShearInPlane;
            HasDistortionPlane = kind == StructureDistortionKind.ShearInPlane;
            DistortionValueLabel = kind switch
            {
                StructureDistortionKind.IsotropicScale => "Scale",
                StructureDistortionKind.AxialAlongAxis => "Factor along [uvw]",
                StructureDistortionKind.ShearInPlane => "Shear angle (°)",
                _ => "Value",
            };
        }));
        // [DistortionKind] Changing the kind is a change of the distortion itself, so the value drops to the
        // kind's neutral one instead of keeping a weight that would silently give a different shape.
        disposables.Add(this.WhenAnyValue(x => x.RigidDistortion).Skip(1).Where(_ => !rigidQuiet).
            Subscribe(kind =>
            {
                rigidQuiet = true;
                // Shear's neutral value is 0, an angle of no shear. Expand and Stretch use 1, a
                // factor of no change. rigidQuiet keeps this reset from counting as a user edit,
                // so it neither marks the distortion touched nor moves the body.
                RigidDistortionValue = kind == StructureDistortionKind.ShearInPlane ? 0d : 1d;
                rigidQuiet = false;
            }));
        // Only a real change moves the body: loading a model refreshes each field too.
        var poseTouched = this.WhenAnyValue(
                x => x.RigidRotationX, x => x.RigidRotationY, x => x.RigidRotationZ,
                x => x.RigidShiftX,
                x => x.RigidShiftY,
                x => x.RigidShiftZ).Skip(1).Select(_ => Unit.Default);
        // Unlike the pose, a change here marks the distortion as touched. From then on
        // ApplyRigidPose rebuilds the distortion from the panel instead of keeping the body's own.
        var distortionChanged = this.WhenAnyValue(x => x.RigidDistortion, x => x.RigidDistortionValue,
            x => x.RigidDirectionU, x => x.RigidDirectionV, x => x.RigidDirectionW)
            .Skip(1).Select(_ => Unit.Default).Merge(this.WhenAnyValue(
                x => x.RigidPlaneH, x => x.RigidPlaneK, x => x.RigidPlaneL).Skip(1).Select(_ => Unit.Default))
            .Where(_ => !rigidQuiet)
            .Do(_ => distortionTouched = true);
        // Pose and distortion changes apply only while neither flag is set. Panel refreshes and
        // loads set these flags, so reading a model never edits it back.
        disposables.Add(poseTouched.Merge(distortionChanged).Where(_ => !rigidQuiet && !quiet)
            .Subscribe(_ => ApplyRigidPose()));
        // [ReferenceCell] Changing the cell of the distortion is a change of the distortion, so it goes
        // through the same model the way a new kind or value does.
        disposables.Add(this.WhenAnyValue(x => x.WriteReferenceCell).Skip(1).Where(_ => !rigidQuiet && !quiet)
            .Subscribe(ApplyReferenceCell));
    }

    /// <summary>Gives the body its current cell, or takes that one back away.</summary>
    private void ApplyReferenceCell(bool on)
    {
        // Nothing is edited when the body already has or lacks a reference cell as asked. This
        // also covers the echo of the panel setting the flag from the model.
        if (Model is not { } model || SelectedRigidBody is not { } name || BodyNamed(model, name) is not { } body ||
            on == (body.ReferenceCell != null)) return;
        // ToArray copies the lattice, so later lattice edits do not change the body's reference
        // cell.
        var updated = body with
        {
            ReferenceCell = on ? model.Lattice.ToArray() : null,
        };
        RigidBodyNotice = null;
        var next = model with
        {
            RigidBodies = model.RigidBodies!.Select(b => ReferenceEquals(b, body) ? updated : b).ToList(),
        };
        Edit(next);
    }

    /// <summary>Keeps the named atoms as the candidate group for "Define rigid body".</summary>
    private void RememberRigidCandidate(AtomRef origin, IReadOnlyList<AtomRef> group)
    {
        rigidCandidate = (origin, group);
        // A single atom is not a group, so it never becomes a candidate.
        HasRigidCandidate = group.Count > 1;
        MakeRigidBodyTip = group.Count > 1 && Model is { } model
            ? $"Make the group of {Label(model, origin)} ({group.Count} atoms) a rigid body."
            : NoRigidCandidateTip;
    }

    /// <summary>Forgets the candidate and its panel, so nothing about an earlier model survives into the next.</summary>
    private void ClearRigidBodyState()
    {
        rigidCandidate = null;
        rigidShownBody = null;
        // Without this reset, a touched flag from the previous model would overwrite the next
        // model's distortion on its first pose change.
        distortionTouched = false;
        HasRigidCandidate = false;
        MakeRigidBodyTip = NoRigidCandidateTip;
        RigidBodyNotice = null;
    }

    /// <summary>Builds a rigid body from the remembered group and edits the model; nothing happens without a group.</summary>
    private void DefineRigidBody()
    {
        if (Model is not { } model || rigidCandidate is not { } candidate) return;
        var name = RigidBodyName(model, candidate.Origin, candidate.Group);
        var edit = geometry.DefineRigidBody(model, name, candidate.Origin, candidate.Group);
        RigidBodyNotice = edit.Notice;
        // A notice means the group could not become a body. The model is left as it was.
        if (edit.Notice != null) return;
        // The body is the one shown afterwards: its own values must not be copied onto it.
        rigidQuiet = true;
        // rigidQuiet stops the selection subscription from refreshing the panel from the old
        // model. Clearing rigidShownBody makes the next panel update treat this as a new body and
        // load its own distortion.
        SelectedRigidBody = name;
        rigidQuiet = false;
        rigidShownBody = null;
        Edit(edit.Model);
    }

    /// <summary>Removes the body shown.</summary>
    private void RemoveRigidBody()
    {
        if (Model is not { } model || SelectedRigidBody is not { } name) return;
        var remaining = (model.RigidBodies ?? []).Where(b =>
            !string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase)).ToList();
        RigidBodyNotice = null;
        var next = model with
        {
            RigidBodies = remaining.Count == 0 ? null : remaining,
        };
        Edit(next);
    }

    /// <summary>The values the panel holds, written back to the selected body.</summary>
    private void ApplyRigidPose()
    {
        if (Model is not { } model || SelectedRigidBody is not { } name || BodyNamed(model, name) is not { } body)
            return;
        // Nothing has been touched yet when a model loads, the body already carries a distortion of any
        // kind, and it is not changed. Touching one moves the body along the distortion that is shown, so a
        // value the panel rounds for display is never written back.
        var distortion = body.Distortion;
        string? distortionNotice = null;
        if (distortionTouched)
        {
            // Choosing None writes a null distortion, which removes any distortion the body had,
            // including a six-term tensor.
            distortion = RigidDistortion == StructureDistortionKind.None
                ? null
                : geometry.RigidBodyDistortion(model, RigidDistortion, RigidDistortionValue,
                    [RigidDirectionU, RigidDirectionV, RigidDirectionW], [RigidPlaneH, RigidPlaneK, RigidPlaneL]);
            // A zero direction, or a shear direction along the plane normal, gives no distortion, and the
            // panel says so.
            if (RigidDistortion != StructureDistortionKind.None && distortion == null)
                distortionNotice = RigidDistortion == StructureDistortionKind.ShearInPlane
                    ? "The shear direction lies along the plane normal or is zero, so the group is not sheared. "
                      + "Choose a direction in the plane."
                    : "The direction [uvw] is zero, so the group is not stretched. Choose a direction.";
        }
        var input = body with
        {
            Rotation = [RigidRotationX, RigidRotationY, RigidRotationZ],
            Shift = [RigidShiftX, RigidShiftY, RigidShiftZ],
            Distortion = distortion,
        };
        var edit = geometry.PoseRigidBody(model, input);
        if (distortionNotice == null && distortion != null)
        {
            var shown = BodyNamed(edit.Model, name)?.Distortion;
            // PoseRigidBody may drop terms the site symmetry forbids. A difference between what
            // was sent and what came back is reported, but only if no earlier notice already
            // explains the result.
            if (shown != null && !SameTerms(distortion, shown))
                distortionNotice = "Part of this distortion is not allowed by the site symmetry (" +
                                   FixedBySymmetrySymbol(edit.Model, name) + ") and was removed.";
        }
        // A notice from the geometry edit wins over the distortion notice, so only one message
        // shows.
        RigidBodyNotice = edit.Notice ?? distortionNotice;
        Edit(edit.Model);
    }

    /// <summary>The panel, read from the model in place; the atom displayed and typed in are untouched.</summary>
    private void UpdateRigidBodyPanel(StructureModel model)
    {
        rigidQuiet = true;
        // finally guarantees rigidQuiet is cleared even if reading the body throws. Otherwise
        // every later panel edit would be ignored.
        try
        {
            var names = (model.RigidBodies ?? []).Select(b => b.Name).ToArray();
            // Assigning only on a real difference avoids change notifications for an unchanged
            // list.
            if (!names.SequenceEqual(RigidBodyNames)) RigidBodyNames = names;
            // The selection survives a refresh when the name still exists, compared ignoring case.
            // Otherwise it falls to the first body, or null when there are none.
            var name = names.FirstOrDefault(n => string.Equals(n, SelectedRigidBody, StringComparison.OrdinalIgnoreCase))
                       ?? names.FirstOrDefault();
            if (SelectedRigidBody != name) SelectedRigidBody = name;
            HasRigidBody = name != null;
            // A body with no readout resets the panel the same way as having no body at all.
            if (name == null || BodyNamed(model, name) is not { } body ||
                geometry.DescribeRigidBody(model, name) is not { } readout)
            {
                // Reset the memory of the body too: the same document reopened must show its file again,
                // not whatever the last view of it had typed into the panel.
                rigidShownBody = null;
                RigidBodyReadout = null;
                RigidBodyWarning = null;
                WriteReferenceCell = false;
                ReferenceCellReadout = null;
                CanEditRotationX = CanEditRotationY = CanEditRotationZ = false;
                CanEditShiftX = CanEditShiftY = CanEditShiftZ = false;
                return;
            }

            RigidRotationX = body.Rotation[0];
            RigidRotationY = body.Rotation[1];
            RigidRotationZ = body.Rotation[2];
            RigidShiftX = body.Shift[0];
            RigidShiftY = body.Shift[1];
            RigidShiftZ = body.Shift[2];
            WriteReferenceCell = body.ReferenceCell != null;
            ReferenceCellReadout = FormatReferenceCell(body.ReferenceCell, model.Lattice);
            // Only a different body replaces the panel: the same body read again (a saved fragment, another
            // Fo, the model after it is defined in one) keeps what the user has typed, so the panel does not
            // read the file back over the view. The distortion is loaded into the panel only when the body
            // changes; typing moves the body along the distortion shown, so its scattering stays the model's.
            if (!string.Equals(rigidShownBody, name, StringComparison.Ordinal))
            {
                rigidShownBody = name;
                // The body as the model has it is the one shown; the panel is not a pending edit of it.
                distortionTouched = false;
                // A one-term distortion is shown as Expand with that term as its scale. Any other
                // shape is shown as None with the neutral value 1. A six-term tensor stays on the
                // body untouched until the user picks a kind.
                var shown = body.Distortion is { Length: 1 } value ? (RigidDistortion: StructureDistortionKind.IsotropicScale, value: value[0]) : (RigidDistortion: StructureDistortionKind.None, value: 1);
                RigidDistortion = shown.RigidDistortion;
                RigidDistortionValue = shown.value;
                if (body.Distortion is { Length: 6 })
                    RigidBodyNotice = "This rigid body has a distortion tensor written in the model. " +
                                      "It is kept until you choose a distortion here.";
            }

            CanEditRotationX = readout.FreeRotation[0];
            CanEditRotationY = readout.FreeRotation[1];
            CanEditRotationZ = readout.FreeRotation[2];
            CanEditShiftX = readout.FreeShift[0];
            CanEditShiftY = readout.FreeShift[1];
            CanEditShiftZ = readout.FreeShift[2];
            FixedBySymmetryTip = "Fixed by the site symmetry (" + readout.SiteSymmetry + ").";
            RigidRotationTips = [.. FreeTips("Rotation", readout.FreeRotation, FixedBySymmetryTip)];
            RigidShiftTips = [.. FreeTips("Shift", readout.FreeShift, FixedBySymmetryTip)];
            RigidBodyReadout = FormatReadout(readout);
            // The warning appears below 0.8. For example, a ratio of 0.75 reads "75%". Invariant
            // culture keeps the number format independent of the user's locale.
            RigidBodyWarning = readout.MinimumDistanceRatio < 0.8
                ? string.Create(System.Globalization.CultureInfo.InvariantCulture, $"The shortest internal distance is {readout.MinimumDistanceRatio * 100d:0}% of its reference length: the group is strongly distorted.")
                : null;
        }
        finally
        {
            rigidQuiet = false;
        }
    }

    /// <summary>Writes the model back into the selected work cell and shows the updated cell.</summary>
    private async System.Threading.Tasks.Task UseInModelAsync()
    {
        if (activeWork is not { } work || Model is not { } model || SelectedWorkCell is not { } cell) return;
        // Only an explicit false stops here. An unknown state (null) goes on and relies on the
        // write result.
        if (work.CanWriteNow is false)
        {
            RigidBodyNotice = WorkNotWritableNotice;
            return;
        }
        var cellText = editor.ToCellText(model, "Diffraction Simulator");
        // ReplaceCell gives null when the cell's previous text is no longer found in the active
        // inscription. That case is handled below without writing.
        var text = SimulatorSources.ReplaceCell(work.ReadActiveInscription(), cell.CellText, cellText);
        if (text == null)
        {
            // The cell's own text no longer occurs, so nothing is written into the work.
            RigidBodyNotice = CellChangedNotice;
            return;
        }
        // A failed write leaves the shown cells as they were and only sets the notice.
        if (!await work.WriteToActiveWorkAsync(text))
        {
            RigidBodyNotice = WorkNotWritableNotice;
            return;
        }
        RigidBodyNotice = null;
        var updated = cell with {CellText = Normalized(cellText)};
        // The updated cell replaces the old one by reference and becomes the shown choice. A later
        // write then looks for this new text.
        ShowChoice(new SourceChoice(null, WorkCells.Select(c => ReferenceEquals(c, cell) ? updated : c).ToArray(),
            updated));
    }

    /// <summary>
    /// Line endings become LF, each line loses trailing whitespace and blank lines are dropped. For
    /// example "a  \r\n\r\nb" becomes "a\nb". The stored cell text is therefore this normalized
    /// form, not the raw text the editor produced.
    /// </summary>
    private static string Normalized(string cellText) =>
        string.Join('\n',
            cellText.Replace("\r\n", "\n").Split('\n').Select(l => l.TrimEnd()).Where(l => l.Length > 0));
}
