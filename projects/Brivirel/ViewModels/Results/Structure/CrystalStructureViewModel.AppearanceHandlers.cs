/*
 * Handlers that react to the crystal view's appearance, clipping, bond, thermal-motion and camera
 * controls by raising notifications for derived properties, applying edits to the shared
 * appearance, rebuilding the scene and saving the appearance. The syncingAppearance flag marks
 * values being pushed into the controls, so those changes do not rebuild or save.
 * suppressExtentRebuild and suppressMotionRebuild hold back rebuilds for repeat, radius and
 * animation changes. The records at the end bundle what a scene build takes in and returns.
 */
using Brivirel.ViewModels;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Results.Structure;
using Brivirel.ViewModels.Works;
using ReactiveUI;
using ReactiveUI.Binding;
using ReactiveUI;
using BaseLibrary.Collections;
using BaseLibrary.Numbers;
using Brivirel.Business.Results;
using Brivirel.Models.Results;
using Viewer3D;
using Viewer3D.Crystal;
using Pelrenia.Results;
using System.Collections.Concurrent;
using System.Numerics;

namespace Brivirel.ViewModels.Results.Structure
{
    public partial class CrystalStructureViewModel : ViewModelPageBase, IBondDrawingTarget
    {
        /// <summary>
        /// An index with no named AtomColorScheme member falls back to the enum's default (zero)
        /// value instead of storing an out-of-range scheme.
        /// </summary>
        private void ApplyColorScheme(int i)
            => appearance.Apply(a => a with
            {
                ColorScheme = Enum.IsDefined((AtomColorScheme)i) ? (AtomColorScheme)i : default
            });
        /// <summary>
        /// Returns false while syncingAppearance is set, so index changes made during a sync are
        /// not treated as coming from the user.
        /// </summary>
        private bool IsIndexChangeFromUser(int _) => !syncingAppearance;
        /// <summary>
        /// Zero, negative or undefined indices clear LabelText to null, so index 0 means no label;
        /// for example i = 0 yields null rather than an AtomLabelText value.
        /// </summary>
        private void ApplyLabelMode(int i)
            => appearance.Apply(a => a with
            {
                AtomDefault = a.AtomDefault with { LabelText = i <= 0 || !Enum.IsDefined(typeof(AtomLabelText), i) ? null : (AtomLabelText)i }
            });
        private bool IsSizeChangeFromUser(double _) => !syncingAppearance;
        /// <summary>
        /// Unlike the other appearance edits here, this one passes the "label-size" tag to Apply.
        /// </summary>
        private void ApplyLabelSize(double size)
            => appearance.Apply(a => a with { LabelSize = size }, "label-size");
        private void OnBackgroundPresetsChanged(PropertyValues<int, int> v)
        {
            // Background and outline are updated even during a sync; only the save is skipped
            // then.
            SceneBackground = AppearancePresets.Background(v.Property1);
            OutlineWidth = AppearancePresets.Outline(v.Property2);
            if (!syncingAppearance)
                SaveAppearance();
        }
        private void OnCoordinationSettingsChanged(PropertyValues<bool, bool> _)
        {
            // Coordination settings only affect the scene in coordination mode, so other modes
            // skip the rebuild.
            if (IsCoordinationMode)
                Rebuild(false);
        }
        private void OnHoveredAtomChanged(int? _) => UpdateHoveredAngle();
        /// <summary>
        /// Each view pairs a direction with a second vector: CVector for the a, b, a* and b* views,
        /// and BVector for the c and c* views.
        /// </summary>
        private void LookAlongA() => LookAlong(c => c.AVector, c => c.CVector);
        private void LookAlongB() => LookAlong(c => c.BVector, c => c.CVector);
        private void LookAlongC() => LookAlong(c => c.CVector, c => c.BVector);
        private void LookAlongAStar() => LookAlong(c => c.AStar, c => c.CVector);
        private void LookAlongBStar() => LookAlong(c => c.BStar, c => c.CVector);
        private void LookAlongCStar() => LookAlong(c => c.CStar, c => c.BVector);
        /// <summary>
        /// Screen export passes 1 and no suffix; publication export passes 3 and appends "
        /// (publication)".
        /// </summary>
        private Task SaveScreenPngAsync() => SavePngAsync(1, string.Empty);
        private Task SavePublicationPngAsync() => SavePngAsync(3, " (publication)");
        private void OnStyleSettingsChanged(PropertyValues<CrystalStyle, bool, bool, double> _) => Rebuild(false);
        private void OnRepeatChanged(PropertyValues<int, int, int> _)
        {
            // Rebuilds only when not suppressed and the requested repeat differs from what is
            // drawn, passing !IsSphere.
            if (!suppressExtentRebuild && !RepeatIsDrawn())
                Rebuild(!IsSphere);
        }
        private void OnStyleChanged(CrystalStyle _)
        {
            // Style changes only raise notifications for the dependent properties here; this
            // handler does not rebuild.
            this.RaisePropertyChanged(nameof(IsBallScaleEnabled));
            this.RaisePropertyChanged(nameof(StyleIndex));
            this.RaisePropertyChanged(nameof(IsThermalStyle));
            this.RaisePropertyChanged(nameof(IsPolyhedraStyle));
        }
        private void OnPolyhedraSettingsChanged(PropertyValues<double, bool, bool> _)
        {
            if (IsPolyhedraStyle)
                Rebuild(false);
        }
        private void OnClipSettingsChanged(PropertyValues<bool, double, double, double> _)
        {
            this.RaisePropertyChanged(nameof(ClipIndex));
            this.RaisePropertyChanged(nameof(IsSphereRegion));
            this.RaisePropertyChanged(nameof(CellsOnlyReason));
            // The notifications are raised before the sync check, so bound controls update even
            // while syncing.
            if (syncingAppearance) return;
            Rebuild(false);
            SaveAppearance();
        }
        private void OnSphereRadiusChanged(double _)
        {
            // Skips the rebuild when syncing, when suppressed, or when the drawn radius already
            // matches.
            if (syncingAppearance || suppressExtentRebuild || RadiusIsDrawn())
                return;
            Rebuild(IsSphere);
            SaveAppearance();
        }
        private void OnBondSettingsChanged(PropertyValues<bool, double> _)
        {
            this.RaisePropertyChanged(nameof(MaxBondLength));
            this.RaisePropertyChanged(nameof(BondLengthText));
            this.RaisePropertyChanged(nameof(BondLengthSliderTip));
            if (syncingAppearance) return;
            Rebuild(false);
            SaveAppearance();
        }
        private void OnShowVoidsChanged(bool _)
        {
            if (HasVoids)
                Rebuild(false);
        }
        private void OnDisplacementSettingsChanged(PropertyValues<DisplacementVersion, int, double> _)
        {
            this.RaisePropertyChanged(nameof(UVersionIndex));
            this.RaisePropertyChanged(nameof(ProbabilityLevelIndex));
            // Read before UpdateThermalMotionAvailability runs, so the rebuild decision uses the
            // animation state from before that call.
            var rebuild = AnimateThermalMotion;
            UpdateThermalMotionAvailability();
            if (IsThermalStyle || rebuild)
                Rebuild(false);
        }
        private void OnPerspectiveChanged(bool _) => this.RaisePropertyChanged(nameof(Projection));
        private PolyhedronSiteOption CreatePolyhedronSiteOption(PolyhedronSite s) => new(s, OnPolyhedronSiteChanged);
        private Task CopyMeasurementsAsync() => CopyToClipBoard(MeasurementCopyText);
        private void StopThermalMotion() => AnimateThermalMotion = false;
        private void OnAnimateThermalMotionChanged(bool on)
        {
            // Switching the animation on marks the thermal sequence as new; switching it either
            // way rebuilds unless suppressed.
            if (on) thermalSequenceIsNew = true;
            if (!suppressMotionRebuild) Rebuild(false);
        }
        private void OnMotionSettingChanged(double _)
        {
            if (AnimateThermalMotion)
                Rebuild(false);
        }
        /// <summary>
        /// The note is shown only while a sequence exists; a null sequence clears it.
        /// </summary>
        private void OnSequenceChanged(SceneSequence sequence) =>
            MeasureLinesNote = sequence is null
                ? string.Empty
                : "Lines are not drawn while an animation is on screen.";
        /// <summary>
        /// Per-frame lists for a multi-frame scene, with the repeat mode for the sequence.
        /// </summary>
        private sealed record FramesRequest(
            IReadOnlyList<CrystalStructure> Frames,
            IReadOnlyList<CrystalAppearance> Appearances,
            IReadOnlyList<string> StepTexts,
            IReadOnlyList<TimeSpan> FrameDurations,
            SequenceRepeat Repeat);
        /// <summary>
        /// Inputs for one scene build; Frames stays null unless frames are given, and
        /// KeepUserAppearance defaults to false.
        /// </summary>
        private sealed record SceneInput(
            SceneRequest Request,
            CrystalStructure Drawn,
            CrystalSceneOptions Options,
            CrystalAppearance Appearance,
            bool Thermal,
            bool Polyhedra,
            IReadOnlyList<PolyhedronSiteOption> ShownSites,
            ThermalMotionOptions Motion,
            long MotionMaxWeight,
            FramesRequest? Frames = null,
            bool KeepUserAppearance = false);
        private sealed partial record SceneParts(
            CrystalScene Scene,
            Scene LowDetail,
            SceneInput Input,
            SceneSequence Motion,
            string MotionWarning);
    }
}
