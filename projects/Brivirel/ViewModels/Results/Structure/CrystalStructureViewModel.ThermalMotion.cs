using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using System.Reactive;
using Unit = ReactiveUI.Primitives.RxVoid;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Text.Json;
using System.Threading;
using LiveChartsCore;
using ReactiveUI;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Pelrenia.Analysis;
using Brivirel.Business.Reporting;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.LiveCharts;
using BaseLibrary.Text;
using Brivirel.Business.Results;
using Pelrenia.CIF;
using Pelrenia.Math;
using Pelrenia.Objects.Atoms;
using Brivirel.ViewModels.Works;
using Pelrenia.Objects.Crystallography;
using Pelrenia.Results.Text;
using Pelrenia.Runs;
using Pelrenia.Workspace;
using Viewer3D.Crystal;
using Viewer3D;

namespace Brivirel.ViewModels.Results.Structure
{
	/// <summary>
	/// A rendered crystal structure, its view.
	/// </summary>
	public partial class CrystalStructureViewModel : ViewModelPageBase, IBondDrawingTarget
	{
		// Whether the thermal motion is switched on, how far it moves, and whether it can be had at all.
		[Reactive] public partial bool AnimateThermalMotion { get; set; }
		[Reactive] public partial double ThermalAmplitude { get; set; }
		[Reactive] public partial bool CanAnimateThermalMotion { get; private set; }
		[Reactive] public partial string? ThermalMotionReason { get; private set; }
		[Reactive] public partial string ThermalMotionTip { get; private set; }
		[Reactive] public partial bool IsBuildingThermalMotion { get; private set; }
		// What the viewer is building while it waits: the panel is always there, so an overlay that
		// names nothing says no more about where the time went than an empty message box.
		[Reactive] public partial string BuildingSceneText { get; private set; }
		// Said while an animation is on screen: the measurement lines are not drawn then.
		[Reactive] public partial string MeasureLinesNote { get; private set; }
		// Fired by the command that flips the same switch its checkbox also carries; it can only run
		// while the motion is being built.
		public ReactiveCommand<Unit, Unit> StopThermalMotionCommand { get; private set; }

		private void CreateThermalMotion() {
			// The command can run only while IsBuildingThermalMotion is true, and it clears the
			// same switch the checkbox carries.
			StopThermalMotionCommand = TrackCommand(ReactiveCommand.Create(() => { AnimateThermalMotion = false; }, this.WhenAnyValue(x => x.IsBuildingThermalMotion)));
			// Skip(1) drops the value WhenAnyValue reports on subscribing, so creating the view
			// model builds nothing. Switching on marks the next sequence as new, so it starts from
			// frame 0.
			RUIDisposables.Add(this.WhenAnyValue(x => x.AnimateThermalMotion).Skip(1).Subscribe(on => {
					if (on) { thermalSequenceIsNew = true; }
					// The silent turn-off in TurnOffThermalMotion sets this flag, so withdrawing
					// an unavailable motion asks for no rebuild.
					if (!suppressMotionRebuild) { Rebuild(false); }
				})
			);
			// Its own pass: the amplitude only matters while the motion is on.
			RUIDisposables.Add(this.WhenAnyValue(x => x.ThermalAmplitude).Skip(1).Subscribe(_ => {
					if (AnimateThermalMotion) { Rebuild(false); }
				})
			);
			// While a sequence is on screen the lines are not drawn, and the note says so.
			RUIDisposables.Add(this.WhenAnyValue(x => x.Sequence).Subscribe(sequence =>
					MeasureLinesNote = sequence is null ? string.Empty : "Lines are not drawn while an animation is on screen.")
			);
		}

		// The motion is available exactly when the displayed structure carries displacement
		// parameters; when it is not, a motion that is switched on is turned off.
		private void UpdateThermalMotionAvailability() {
			// Without a structure the motion is unavailable.
			bool available   = structure is not null && ThermalMotion.HasMotion(MovingStructure(structure));
			CanAnimateThermalMotion = available;
			ThermalMotionReason = available
				? null
				: "No displacement parameters: the atoms of this structure have no U or B. Add them to the sites to animate the thermal motion.";
			ThermalMotionTip = available
				? "Moves each atom around its site with the spread of its displacement parameters (U). It illustrates the distribution, not a real vibration."
				: "No displacement parameters: the atoms of this structure have no U or B. Add them to the sites to animate the thermal motion.";
			// Silent: the reason is on screen already, so switching it off asks for no rebuild.
			if (!available && AnimateThermalMotion) { TurnOffThermalMotion(); }
		}

		private void TurnOffThermalMotion() {
			// The flag is cleared in finally, so a throwing subscriber cannot leave every later
			// toggle without its rebuild.
			suppressMotionRebuild = true;
			try { AnimateThermalMotion = false; } finally { suppressMotionRebuild = false; }
		}

		// The structure with the chosen displacement parameters applied, or the source itself when
		// there are none.
		private CrystalStructure MovingStructure(CrystalStructure source) =>
			displacements is null ? source : DisplacementSelection.Apply(source, displacements, UVersion);

		// The motion an amplitude slider wants drawn, or null while the view stands still (the
		// checkbox, and a structure with nothing to move).
		private ThermalMotionOptions? MotionRequest()
			=> AnimateThermalMotion && CanAnimateThermalMotion
				? new ThermalMotionOptions { Amplitude = double.IsFinite(ThermalAmplitude) ? Math.Clamp(ThermalAmplitude, 0.25, 3.0) : 1.0 }
				: null;

		// Cancels a worker whose token source may already have been disposed.
		private static void CancelQuietly(CancellationTokenSource? cancel) {
			// Cancel on a token source that has already been disposed throws
			// ObjectDisposedException, and here that only means the worker is gone already, so it
			// is swallowed.
			try { cancel?.Cancel(); } catch (ObjectDisposedException) { }
		}

		private void PublishMotion(SceneSequence? motion) {
			// Without a motion the sequence is marked new, so the next one published starts from
			// frame 0 again.
			if (motion is null) {
				Sequence = null;
				IsPlaying = false;
				thermalSequenceIsNew = true;
				return;
			}
			// Only the first picture of a new sequence resets the frame and the play state. A
			// later rebuild, such as an amplitude change, keeps the current frame and whether it
			// plays.
			bool firstPicture = thermalSequenceIsNew;
			thermalSequenceIsNew = false;
			if (firstPicture) { FrameIndex = 0; }
			Sequence = motion;
			// With no MotionEnabled callback the new sequence plays.
			if (firstPicture) { IsPlaying = MotionEnabled?.Invoke() ?? true; }
		}

		// Remembers the current viewing choices as the first ones.
		public void RememberViewChoicesAsFirst() => firstViewChoices = ViewChoicesSnapshot.Of(this);

		// An edit withdrawn from the query: the active copies lose their place and the next
		// display gives the structure one, where the query would have put one.
		public void ForgetViewChoices() => forgetViewChoices = true;

		// The next scene fits the cell whatever the choices carried.
		public void FitViewOnNextScene() => fitViewOnNextScene = true;

		// Whether the appearance differs from the convention it started from: an edited atom or bond
		// style at any level, or a removed bond.
		public bool HasUserAppearance() {
			// Each layer is compared with its convention counterpart, using the empty style where
			// a key exists on only one side.
			CrystalAppearance current = appearance.Current, convention = baseAppearance;
			return AtomChoiceEdited(Diff(current.AtomDefault, convention.AtomDefault))
				|| Layer(current.ByElement, convention.ByElement, AtomStyle.Empty, Diff).Values.Any(AtomChoiceEdited)
				|| Layer(current.BySite, convention.BySite, AtomStyle.Empty, Diff).Values.Any(AtomChoiceEdited)
				|| Layer(current.ByAtom, convention.ByAtom, AtomStyle.Empty, Diff).Values.Any(AtomChoiceEdited)
				|| Layer(current.ByImage, convention.ByImage, AtomStyle.Empty, Diff).Values.Any(AtomChoiceEdited)
				|| BondChoiceEdited(Diff(current.BondDefault, convention.BondDefault))
				|| Layer(current.ByElementPair, convention.ByElementPair, BondStyle.Empty, Diff).Values.Any(BondChoiceEdited)
				|| Layer(current.ByBond, convention.ByBond, BondStyle.Empty, Diff).Values.Any(BondChoiceEdited)
				|| !current.RemovedBonds.Except(convention.RemovedBonds).IsEmpty;
		}

		/// <summary>
		/// Invariant culture with N0 gives group separators regardless of locale, e.g. 1234567
		/// reads "1,234,567".
		/// </summary>
		public static string MotionCeilingText(long weight, long limit) =>
			string.Create(CultureInfo.InvariantCulture,
				$"The thermal motion is not shown: it would hold about {weight:N0} items over its frames, " +
				$"and the viewer keeps at most {limit:N0}. Choose fewer cells or turn off the polyhedra.");

		// The ceiling the motion picture must sit under, carried on the build input.
		internal long MotionMaxWeight => motionMaxWeight;

		private SceneInput PrepareScene(CrystalStructure source, SceneRequest request) {
			if (IsCoordinationMode && coordinationSphere is { } sphere) { return PrepareCoordinationScene(source, request, sphere); }
			bool thermal                            = IsThermalStyle;
			bool polyh                              = IsPolyhedraStyle;
			List<PolyhedronSiteOption> shown        = polyh ? PolyhedronSites.Where(static s => s.IsShown && s.IsAvailable).ToList() : [];
			FramesRequest? frames                   = FramesInput();
			// A frames request takes precedence, so no thermal motion is asked for while frames
			// are drawn.
			ThermalMotionOptions? motion            = frames is not null ? null : MotionRequest();
			// Displacement parameters are applied only when ellipsoids or motion need them;
			// otherwise the source is drawn as given.
			CrystalStructure moving                 = thermal || motion is not null ? MovingStructure(source) : source;
			// With a bond limit in force, the bond engine's candidates join the structure's own
			// bonds, so a bond it draws still counts whatever its span.
			double? limit                           = MaxBondLength;
			// The engine's bonds are appended only under a bond limit, either the global one or
			// one in the appearance. An empty or null candidate list leaves the structure as it
			// is.
			if (bondCandidates is not null && (limit is > 0.0 || AnyBondLimit(appearance.Current))) {
				IReadOnlyList<CrystalBond> extra = bondCandidates();
				if (extra is { Count: > 0 }) {
					// The with expression builds a new structure, so the one held in moving before
					// stays as it was.
					moving = moving with { Bonds = [.. moving.Bonds, .. extra] };
				}
			}
			var options = new CrystalSceneOptions
				{
					Style = Style, RepeatA = request.RepeatA, RepeatB = request.RepeatB, RepeatC = request.RepeatC, MaxCost = MaxCost,
					ShowBoundaryAtoms = ShowBoundaryAtoms, CompleteCoordination = CompleteCoordination,
					Clip = IsFiniteBlock ? CrystalClip.Finite : IsSphereRegion ? CrystalClip.Sphere : CrystalClip.Cell,
					SphereCenter = new FractionalPoint(CenterFraction(SphereCenterX), CenterFraction(SphereCenterY), CenterFraction(SphereCenterZ)),
					SphereRadius = request.SphereRadius,
					MaxBondLength = limit, IncludeLabels = true,
					BallScale               = double.IsFinite(BallScale) && BallScale > 0 ? BallScale : 0.4,
					ProbabilityLevel        = ProbabilityLevels.Contains(ProbabilityLevel) ? ProbabilityLevel : 99,
					DisplacementMagnification = DrawnMagnification(),
					PolyhedronOpacity       = double.IsFinite(PolyhedronOpacity) ? Math.Clamp(PolyhedronOpacity, 0.1, 0.9) : 0.35,
					ShowPolyhedronVertices  = ShowPolyhedronVertices,
					ShowBondsInsidePolyhedra = ShowBondsInsidePolyhedra,
					ShowVoidSpheres         = ShowVoidSpheres,
					// The polyhedra ticks arrive as sites from the view; the drawing wants indices.
					// A site may stand for several coordinations, so a tick keeps all of its indices.
					EnabledPolyhedra        = shown.SelectMany(static s => s.Polyhedra).ToHashSet()
				};
			// The motion ceiling travels with the input, so the build does not read view-model
			// state on its worker.
			return new SceneInput(request, moving, options, appearance.Current, thermal, polyh, shown, motion, MotionMaxWeight, frames, KeepUserAppearance);
		}

		// Builds the scene, or refuses it when it would exceed the cost limit, together with the
		// low-detail picture and any motion or frames sequence.
		private static bool TryCompose(CrystalSceneBuilder sceneBuilder, SceneInput input, bool refusable, CancellationToken cancellationToken, out SceneParts? parts, out CrystalSceneEstimate? refused) {
			// A cancelled request stops before any build work is done.
			cancellationToken.ThrowIfCancellationRequested();
			parts = null;
			refused = null;
			CrystalScene scene;
			if (refusable) {
				// When refused, only the estimate comes back and parts stays null. The caller is
				// meant to report the estimate and keep the previous scene.
				if (!sceneBuilder.TryBuild(input.Drawn, input.Options, input.Appearance, out CrystalScene? accepted, out CrystalSceneEstimate estimate)) { refused = estimate; return false; }
				scene = accepted!;
			} else {
				scene = sceneBuilder.Build(input.Drawn, input.Options, input.Appearance);
			}
			// The low-detail picture exists only for ellipsoid or polyhedra styles. It is the same
			// scene without principal ellipses or polyhedron back faces.
			Scene? lowDetail = input.Thermal || input.Polyhedra
				? sceneBuilder.Build(input.Drawn, input.Options with { PrincipalEllipses = false, PolyhedronBackFaces = false }, input.Appearance).Scene
				: null;
			SceneSequence? motion = null;
			string? ceiling       = null;
			FramesRequest? frames = input.Frames;
			// A sequence over its ceiling does not refuse the scene: the still scene is returned
			// with the ceiling text as its warning, and the sequence is left null.
			if (frames is not null) {
				try { motion = BuildFrames(sceneBuilder, input, frames, cancellationToken); }
				catch (SceneSequenceTooLargeException tooBig) { ceiling = FramesCeilingText(tooBig.Weight, tooBig.Limit); }
			} else if (input.Motion is { } singleMotion) {
				try { motion = ThermalMotion.BuildSequence(sceneBuilder, input.Drawn, input.Options, input.Appearance, singleMotion, input.Thermal || input.Polyhedra, input.MotionMaxWeight, cancellationToken); }
				catch (SceneSequenceTooLargeException tooBig) { ceiling = MotionCeilingText(tooBig.Weight, tooBig.Limit); }
			}
			parts = new SceneParts(scene, lowDetail, input, motion, ceiling);
			return true;
		}

		// Lay one build over the view: the scene, its pictures, its legends and the camera.
		private void ApplyScene(SceneParts parts) {
			ClearSelection();
			SceneInput input   = parts.Input;
			drawnStructure     = input.Drawn;
			crystalScene       = parts.Scene;
			crystalLowDetail   = parts.LowDetail;
			measureLineColor   = input.Options.CellColor;
			LowDetailScene            = parts.LowDetail;
			PublishAppearanceResults();
			Axes               = crystalScene.Axes;
			Legend             = crystalScene.Legend;
			string? warning    = crystalScene.Warning;
			string? ceiling    = parts.MotionWarning;
			// When both the scene and the ceiling have a warning, they are joined on separate
			// lines. Otherwise whichever one exists is shown, or null when neither does.
			Warning            = warning is not null && ceiling is not null
				? warning + "\n" + ceiling
				: crystalScene.Warning is not null ? crystalScene.Warning : parts.MotionWarning;
			DisplacementLegend = input.Thermal ? LegendText(input.Options.ProbabilityLevel) : string.Empty;
			PolyhedronLegend   = !input.Polyhedra
				? string.Empty
				: input.ShownSites.Count == 0 ? "Polyhedra: none selected" : "Polyhedra: " + string.Join(", ", input.ShownSites.Select(static s => s.Label));
			ImageCaption       = string.Join("\n", new[] { DisplacementLegend, PolyhedronLegend }.Where(static s => s.Length > 0));
			// Framed on the structure's axes (which cross at its centre), not the cell's:
			// zooming to the floating cell alone clips wide drawings (ADVFO's B-F bonds).
			if (!cameraFramed && !FollowsCamera) {
				cameraFramed = true;
				Camera.LookAlong(-input.Drawn.Cell.CVector, input.Drawn.Cell.BVector);
				Camera.Orbit(-40f, -30f);
				Camera.Frame(crystalScene.Scene);
			}
			FitViewIfAsked(crystalScene.Scene);
			Scene = crystalScene.Scene;
			// A frames build publishes frames; any other build drops the frames sequence and
			// publishes the motion, or its absence.
			if (input.Frames is not null) { PublishFrames(parts.Motion); }
			else { framesSequence = null; PublishMotion(parts.Motion); }
			// The extent of this request is what RefuseExtent restores when a later, larger one is
			// refused.
			lastApplied       = input.Request;
			// Coordination rebuilds the line overlay anyway; elsewhere only a live selection has
			// lines to redo, so the scene's own line set stands.
			if (coordinationOverlay is not null || IsCoordinationMode && HoveredAngle is not null) { UpdateHoveredAngle(); }
			ApplyPendingViewCamera();
			lastFellBack = crystalScene.Warning is not null;
		}

		private void RefuseExtent(SceneRequest request, CrystalSceneEstimate estimate) {
			// Restoring the extent properties would itself trigger a rebuild; the flag holds that
			// back, and finally clears it even on a throw.
			suppressExtentRebuild = true;
			try {
				// Only the kind of extent that was refused is rolled back: the sphere radius for a
				// sphere region, otherwise the three repeats.
				if (request.Sphere) { SphereRadius = lastApplied.SphereRadius; }
				else {
					RepeatA = lastApplied.RepeatA; RepeatB = lastApplied.RepeatB; RepeatC = lastApplied.RepeatC;
				}
			}
			finally { suppressExtentRebuild = false; }
			// The warning is set after the rollback, so no rebuild from the restored values can
			// overwrite it.
			Warning = CrystalSceneRefusalText.For(request, estimate);
		}

	}
}
