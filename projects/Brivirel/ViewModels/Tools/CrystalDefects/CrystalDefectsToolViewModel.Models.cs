/*
 * Turns finished defect animation results into the preview state, and holds the settings behind
 * the model choices. ShowAnimationResult rebuilds diagnostics and notice text, then either keeps,
 * clears or installs the animation and its comparison before handing frames to PublishFrames.
 * RecomposeFrames composes new frames asynchronously and publishes them only if its compose ticket
 * is still current and the animation and comparison are the same objects. PublishFrames pushes one
 * frame set into the scene lists, legend and both structure views. CreateModels wires reactive
 * subscriptions that keep the fault metal choice, the boundary angle text and the dissociation
 * stage flags in step with edits.
 */
namespace Brivirel.ViewModels.Tools.CrystalDefects;

using Brivirel.Business.Crystals.Defects;
using System.Numerics;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.Binding;
using ReactiveUI.SourceGenerators;
using global::Pelrenia.Objects.Crystallography.Defects;

public sealed partial class CrystalDefectsToolViewModel
{
    private void ShowAnimationResult(
        global::Pelrenia.CIF.CellInscriptionResult? read, DefectAnimation? result, DefectAnimation? compared,
        DefectFrames? frames, DefectFrames? comparedFrames, DefectSceneOptions options,
        DefectRequest request, string? failure, bool alongGlidePlane)
    {
        // Diagnostics are rebuilt from scratch on each result, so messages from an earlier run do
        // not linger.
        Diagnostics.Clear();
        if (failure != null)
        {
            Diagnostics.Add(new global::Pelrenia.CIF.CellDiagnostic(0, 0, failure));
        }

        foreach (global::Pelrenia.CIF.CellDiagnostic diagnostic in read?.Diagnostics ?? [])
        {
            Diagnostics.Add(diagnostic);
        }

        // A null result leaves the previous animation in place. The notice falls back to
        // LastValidBlockNotice only while a block is shown.
        if (result == null)
        {
            Notice = Block == null ? null : LastValidBlockNotice;
            frameOnNextBlock = false;
            return; // keep the last valid animation
        }

        // Notices from both animations are merged and duplicates removed by ordinal comparison, so
        // a message raised by both runs appears once.
        IEnumerable<string> notices =
            result.Diagnostics.Concat(compared?.Diagnostics ?? new List<string>()).Distinct(StringComparer.Ordinal);
        Notice = notices.Any() ? string.Join(" ", notices) : null;
        // Unlike a null result, a result with no composed scenes clears every frame list and shows
        // no block.
        if (frames == null || frames.Scenes.Count == 0)
        {
            animation = null;
            comparison = null;
            FrameScenes = Array.Empty<DefectStructure>();
            ComparisonScenes = Array.Empty<DefectStructure>();
            FrameAppearances = Array.Empty<DefectAppearance>();
            ComparisonAppearances = Array.Empty<DefectAppearance>();
            ShowBlock(null, request, null);
            return;
        }

        animation = result;
        animationAlongGlidePlane = alongGlidePlane;
        // The comparison is kept only if its composed frames have at least one scene. Otherwise
        // PublishFrames receives null for them and clears the perfect structure.
        comparison = comparedFrames?.Scenes is { Count: > 0 } ? compared : null;
        ShowBlock(result.Frames[0], request, result);
        PublishFrames(result, frames, comparison == null ? null : comparedFrames, isNew: true);
        SaveNow();
        // If FrameOptions no longer equals the options these frames were composed with, a
        // recompose is requested using the current options.
        if (options != FrameOptions)
        {
            Recompose(true);
        }
    }

    /// <summary>Rebuilds the preview crystals from the last animation result, off the UI thread.</summary>
    private void RecomposeFrames()
    {
        // Nothing can be recomposed before an animation and a block request exist.
        if (animation is not { } result || blockRequest is not { } request)
        {
            return;
        }

        // FrameOptions is read now, so later option changes need another call.
        ComposeTask = RecomposeFramesAsync(result, comparison, FrameOptions, request, animationAlongGlidePlane);
    }

    private async System.Threading.Tasks.Task RecomposeFramesAsync(
        DefectAnimation source, DefectAnimation? compared, DefectSceneOptions options, DefectRequest request,
        bool alongGlidePlane)
    {
        try
        {
            (int composeTicket, DefectFrames? frames, DefectFrames? comparedFrames) =
                await ComposeFramesAsync(source, compared, options, request, alongGlidePlane,
                    true, System.Threading.CancellationToken.None).ConfigureAwait(false);
            await ui.RunOnUIThreadAsync(() =>
            {
                // Stale output is dropped in four cases: the tool was closed, a newer compose
                // ticket was issued, or the animation or comparison was replaced while composing.
                // Replacement is checked by reference.
                if (frames == null || isClosed || !composeGate.IsCurrent(composeTicket) || !ReferenceEquals(source, animation)
                    || !ReferenceEquals(compared, comparison))
                {
                    return;
                }

                // isNew false leaves pendingMechanismView unset, so a recompose does not turn the
                // camera again.
                PublishFrames(source, frames, comparedFrames, isNew: false);
            }).ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            // Errors from this unawaited task are sent to the faults stream instead of being lost.
            faults.OnNext(exception);
        }
    }

    /// <summary>Replaces every representation of the current animation with a frame set.</summary>
    private void PublishFrames(DefectAnimation source, DefectFrames frames, DefectFrames? comparedFrames, bool isNew)
    {
        // frames.Scenes must be non-empty, because index 0 is read below and later.
        FrameScenes = frames.Scenes;
        ComparisonScenes = comparedFrames?.Scenes ?? Array.Empty<DefectStructure>();
        FrameAppearances = frames.Appearances;
        ComparisonAppearances = comparedFrames?.Appearances ?? Array.Empty<DefectAppearance>();
        Scene = frames.Scenes[0];
        // One scene with a drawing gap is enough to show the exaggeration notice for the whole
        // animation.
        ExaggerationNotice = frames.Scenes.Any(s => s.HasDrawingGap) ? DefectSceneComposer.DrawingGapNotice(
            FrameOptions.Exaggeration) : null;
        PerfectScene = comparedFrames?.Scenes[0];
        // The perfect structure is animated only when a comparison animation and its frames are
        // both present.
        if (comparison != null && comparedFrames != null)
        {
            PerfectStructure.ShowFrames(
                [.. comparedFrames.Scenes.Select(s => s.Structure)],
                [.. comparedFrames.Appearances.Select(a => a.Appearance)],
                new CrystalDefectsToolViewModel.DefectDescriber(comparison.Frames[0], comparedFrames.Scenes[0].AnnotationTexts,
                    SceneOptions.Exaggeration, null), comparison.StepTexts, AnimationFrameDuration, isNew, AnimationEndsHold);
            MirrorDrawingChoices();
        }
        else if (PerfectStructure.Scene != null)
        {
            // The perfect view is cleared only if it still shows a scene.
            PerfectStructure.ShowStructure(null, null, null);
        }

        appearance = frames.Appearances[0];
        arrowLegend = frames.ArrowLegend;
        // The legend lists the first frame's appearance entries, followed by the arrow entries.
        Legend = [.. frames.Appearances[0].Legend, .. frames.ArrowLegend];
        if (isNew)
        {
            pendingMechanismView = true; // the right axis only exists once the animation has been composed
        }

        // The describer takes its geometry from the first frame of the source animation.
        DefectBlock geometryFrame = source.Frames[0];
        Structure.ShowFrames(
            [.. frames.Scenes.Select(s => s.Structure)],
            [.. frames.Appearances.Select(a => a.Appearance)],
            new CrystalDefectsToolViewModel.DefectDescriber(geometryFrame, frames.Scenes[0].AnnotationTexts,
                SceneOptions.Exaggeration, null), source.StepTexts, AnimationFrameDuration, isNew, AnimationEndsHold);
    }

    /// <summary>Turns the view to the direction that suits the selected mechanism.</summary>
    private void LookAtMechanism()
    {
        // Without a mechanism the view direction is left unchanged.
        if (SelectedDefect.Mechanism is not { } mechanism)
        {
            return;
        }

        // Block may be null, and then no Burgers vector is passed and the diagonal is used. Y is
        // the up direction.
        LookAlongLocal(MechanismViewDirection(mechanism, Block?.Burgers), System.Numerics.Vector3.UnitY);
    }

    /// <returns>A real-space viewing direction that makes THIS mechanism read as itself.</returns>
    internal static Vector3 MechanismViewDirection(DefectAnimationKind mechanism, DefectVector? burgers)
    {
        // Normalized to unit length, about (0.34, 0.74, 0.54).
        Vector3 diagonal = Vector3.Normalize(new Vector3(0.35f, 0.75f, 0.55f));
        switch (mechanism)
        {
            // Every mechanism reaches this branch. The tolerance scales with length but never
            // drops below 1e-9. For a vector of length 3 it is 3e-9, and for length 0.5 it stays
            // 1e-9.
            default:
                // A Burgers vector without an axial component is viewed down the axis; anything else keeps
                // the general diagonal.
                return burgers is { } b
                    && Math.Abs(b.Z) <= 1e-9 * Math.Max(1d, b.Length)
                    ? Vector3.UnitZ
                    : diagonal;
        }
    }

    public IReadOnlyList<string> AnnihilationCases { get; } = ["Two edge lines", "Two screw lines"];

    [Reactive]
    public partial int AnnihilationCaseIndex { get; set; }

    /// <summary>
    /// An out-of-range index such as -1 or 7 maps to the enum's default value instead of throwing.
    /// </summary>
    public AnnihilationCase AnnihilationCase =>
        Enum.IsDefined((AnnihilationCase)AnnihilationCaseIndex) ? (AnnihilationCase)AnnihilationCaseIndex : default;

    [Reactive]
    public partial bool IsAnnihilation { get; private set; }

    [Reactive]
    public partial bool IsDissociation { get; private set; }

    public IReadOnlyList<string> DissociationStages { get; } = ["Fault ribbon", "Extrinsic fault", "Twin"];

    [Reactive]
    public partial int DissociationStageIndex { get; set; }

    /// <summary>
    /// Same fallback as AnnihilationCase: an undefined index gives the default stage.
    /// </summary>
    public DissociationStage DissociationStage =>
        Enum.IsDefined((DissociationStage)DissociationStageIndex) ? (DissociationStage)DissociationStageIndex : default;

    [Reactive]
    public partial int TwinLayers { get; set; }

    [Reactive]
    public partial bool IsFaultRibbonStage { get; private set; }

    [Reactive]
    public partial bool IsTwinStage { get; private set; }

    public IReadOnlyList<FaultMetalChoice> FaultMetals => FaultMetalChoices;

    [Reactive]
    public partial FaultMetalChoice SelectedFaultMetal { get; set; }

    [Reactive]
    public partial double StackingFaultEnergy { get; set; }

    [Reactive]
    public partial double ShearModulus { get; set; }

    /// <summary>
    /// Starts as the lattice constant of the first stacking-fault material.
    /// </summary>
    internal double? FaultMaterialLattice { get; private set; } = StackingFaultMaterials.All[0].A;

    [Reactive]
    public partial int MigrationJumps { get; set; }

    [Reactive]
    public partial int MigrationSeed { get; set; }

    [Reactive]
    public partial bool IsMigration { get; private set; }

    [Reactive]
    public partial double BoundaryAngle { get; set; }

    [Reactive]
    public partial int BoundaryDislocations { get; set; }

    [Reactive]
    public partial int BoundarySeed { get; set; }

    [Reactive]
    public partial bool IsLowAngleBoundary { get; private set; }

    [Reactive]
    public partial string QuantizedBoundaryAngleText { get; private set; }

    internal static string BoundaryAngleText(double angle)
    {
        // The angle is clamped before quantizing, so the text describes what is drawn, not the raw
        // input.
        double clamped = ClampBoundaryAngle(angle);
        return FormattableString.Invariant(
            $"Drawn angle: θ = b/D = {CrystalDefectGenerator.QuantizedBoundaryAngle(clamped):0.0}° (D = {CrystalDefectGenerator.BoundarySpacingCells(clamped)} a)");
    }

    private static double ClampBoundaryAngle(double angle)
    {
        // NaN or infinite input returns MaxExaggeration instead of going through the clamp.
        if (!double.IsFinite(angle))
        {
            return MaxExaggeration;
        }

        // Finite angles are limited to 6 to 20 degrees: 3 gives 6, 25 gives 20, and 12 stays 12.
        return Math.Clamp(angle, 6d, 20d);
    }

    [Reactive]
    public partial bool CanShowDistortionArrows { get; private set; }

    private void CreateModels()
    {
        // Skip(1) ignores the value current at subscription, so setup does not apply a metal.
        disposables.Add(this.WhenAnyValue(x => x.SelectedFaultMetal).Skip(1).Subscribe(_ => ApplyFaultMetal()));
        disposables.Add(this.WhenAnyValue(x => x.StackingFaultEnergy, x => x.ShearModulus, x => x.Poisson)
            .Skip(1)
            .Subscribe(_ =>
            {
                // Edits made while a metal is being applied, during configuration, outside
                // dissociation, or with the custom metal already chosen are ignored. Any other
                // manual edit moves the selection to the last entry of FaultMetalChoices.
                if (applyingFaultMetal || configuring || !IsDissociation || SelectedFaultMetal.Key == CustomFaultMetal)
                {
                    return;
                }

                IReadOnlyList<FaultMetalChoice> choices = FaultMetalChoices;
                SelectedFaultMetal = choices[choices.Count - 1];
            }));
        // Skip(1) means the initial text is not produced here, only text for later angle changes.
        disposables.Add(this.WhenAnyValue(x => x.BoundaryAngle)
            .Skip(1)
            .Subscribe(angle => QuantizedBoundaryAngleText = BoundaryAngleText(angle)));
        // There is no Skip here, so the stage flags and availability are also computed once at
        // subscription.
        disposables.Add(this.WhenAnyValue(x => x.IsDissociation, x => x.DissociationStageIndex)
            .Subscribe(_ =>
            {
                IsFaultRibbonStage = IsDissociation && DissociationStage == DissociationStage.FaultRibbon;
                IsTwinStage = IsDissociation && DissociationStage == DissociationStage.Twin;
                if (IsDissociation)
                {
                    // Shear stress and along-Burgers availability are refreshed only while
                    // dissociation is active. Turning it off leaves them as they were.
                    UpdateShearStressAvailability(DefectAnimationKind.Dissociation);
                    UpdateAlongBurgersAvailability(DefectAnimationKind.Dissociation, false);
                }
            }));
    }

    [Reactive]
    public partial bool CanUseMeasuredStrain { get; private set; }

    [Reactive]
    public partial string MeasuredStrainUnavailableReason { get; private set; }
}
