using Unit = ReactiveUI.Primitives.RxVoid;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using LiveChartsCore;
using LiveChartsCore.Kernel;
using LiveChartsCore.Measure;
using LiveChartsCore.Painting;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Extensions;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.VisualElements;
using Brivirel.Business.DiffractogramProcessing;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Results;
using Brivirel.ViewModels.Results.Reflection;
using Brivirel.ViewModels.Results.Structure;
using SkiaSharp;
using Pelrenia.CIF;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Pelrenia.Objects.Atoms;
using Pelrenia.Results;
using Pelrenia.SearchMatch;

using ReactiveCommand = ReactiveUI.ReactiveCommand;

namespace Brivirel.ViewModels.Tools.DiffractionSimulator;

/// <summary>
/// Synthesises a powder pattern from a crystal structure.
/// </summary>
public sealed partial class DiffractionSimulatorViewModel : ToolViewModelBase, ICrystalSceneInteraction
{
	private void InitializeInstrument()
	{
		// Bumping the seed draws a fresh noise realisation; the command is enabled only while
		// counting noise is on.
		NewNoiseCommand = ReactiveCommand.Create(() => { NoiseSeed++; }, this.WhenAnyValue(x => x.UseCountingNoise));

		// Skip(1) drops the value emitted on subscription, so setting up the instrument does not
		// itself trigger a render; quiet suppresses reruns while values are set programmatically.
		disposables.Add(this.WhenAnyValue(x => x.UseCountingNoise, x => x.MaximumCounts, x => x.NoiseSeed)
							.Select(_ => Noise)
							.DistinctUntilChanged()
							.Skip(1)
							.Where(_ => !quiet)
							.Subscribe(_ => RequestFull()));
	}
	/// <summary>
	/// Whether the peaks are broadened by the finite crystallite size of the sample.
	/// </summary>
	[Reactive]
	public partial bool UseCrystalliteSize
	{
		get; set;
	}

	/// <summary>The mean crystallite size of the simulated sample. Nanometres.</summary>
	[Reactive]
	public partial double CrystalliteSize
	{
		get; set;
	}

	/// <summary>The crystallite-size mixing between Gaussian and Lorentzian, 0 to 1.</summary>
	[Reactive]
	public partial double SizeEta
	{
		get; set;
	}

	/// <summary>Whether the simulated sample is strained.</summary>
	[Reactive]
	public partial bool UseMicrostrain
	{
		get; set;
	}

	/// <summary>The microstrain of the simulated sample. Percent.</summary>
	[Reactive]
	public partial double Microstrain
	{
		get; set;
	}

	/// <summary>The strain mixing between Gaussian and Lorentzian, 0 to 1.</summary>
	[Reactive]
	public partial double StrainEta
	{
		get; set;
	}
	/// <summary>
	/// Whether the crystallites are aligned along a chosen axis rather than random. A plate-like
	/// crystal orientates most of its crystallites one way, and then one reflection - the one
	/// along the preferred axis - grows out of proportion.
	/// </summary>
	[Reactive]
	public partial bool UsePreferredOrientation
	{
		get; set;
	}

	/// <summary>The first index of the preferred orientation axis.</summary>
	[Reactive]
	public partial int OrientationU
	{
		get; set;
	}

	/// <summary>The second index of the preferred orientation axis.</summary>
	[Reactive]
	public partial int OrientationV
	{
		get; set;
	}

	/// <summary>The third index of the preferred orientation axis.</summary>
	[Reactive]
	public partial int OrientationW
	{
		get; set;
	}

	/// <summary>
	/// How strongly the crystallites are aligned along the preferred axis.
	/// </summary>
	[Reactive]
	public partial double OrientationRatio
	{
		get; set;
	}
	/// <summary>
	/// Whether the layers of the crystallites stack with faults.
	/// </summary>
	[Reactive]
	public partial bool UseFaults
	{
		get; set;
	}

	/// <summary>How likely the next layer is to stack off its correct site. 0 to 1.</summary>
	[Reactive]
	public partial double FaultAlpha
	{
		get; set;
	}

	/// <summary>How likely the next layer is to twin. 0 to 1.</summary>
	[Reactive]
	public partial double FaultBeta
	{
		get; set;
	}

	/// <summary>Whether stacking faults apply to the loaded structure.</summary>
	[Reactive]
	public partial bool CanUseFaults
	{
		get; private set;
	}

	/// <summary>Why <see cref="UseFaults"/> is unavailable, or <see langword="null"/> if it is not.</summary>
	[Reactive]
	public partial string FaultsReason
	{
		get; private set;
	}

	/// <summary>The microstructure to simulate, or <see langword="null"/> for an ideal sample.</summary>
	public SimulationMicrostructure Microstructure
	{
		get
		{
			// The size is typed in nanometres and passed on times ten, so 25 nm becomes 250
			// (ångströms); zero, negative or non-finite sizes mean no size broadening rather than
			// an error.
			double? size = UseCrystalliteSize && CrystalliteSize > 0 && double.IsFinite(CrystalliteSize) ? CrystalliteSize * 10 : null;
			// Microstrain is typed in percent and passed on as a fraction, so 0.2 % becomes 0.002;
			// zero or negative means unstrained.
			double? strain = UseMicrostrain && Microstrain > 0 && double.IsFinite(Microstrain) ? Microstrain / 100 : null;
			// A zero axis [0 0 0] has no direction, so it counts as random orientation, as does a
			// ratio that is zero, negative or non-finite.
			SimulationPreferredOrientation orientation = UsePreferredOrientation &&
														 OrientationRatio > 0 &&
														 double.IsFinite(OrientationRatio) &&
														 (OrientationU != 0 || OrientationV != 0 || OrientationW != 0)
															 ? new SimulationPreferredOrientation([OrientationU, OrientationV, OrientationW], OrientationRatio)
															 : null;

			// "Off" and zero only - a negative or non-finite probability would throw inside
			// the background - so the text boxes round-trip as they are typed.
			SimulationFaults faults = UseFaults &&
									  CanUseFaults &&
									  IsProbability(FaultAlpha) && IsProbability(FaultBeta) && FaultAlpha + FaultBeta > 0
											  ? new SimulationFaults(FaultAlpha, FaultBeta)
											  : null;

			// When every effect is off or invalid the sample is ideal and the result is null, so
			// an ideal sample compares equal however its unused fields are set.
			return size is null && strain is null && orientation is null && faults is null
					   ? null
					   : new SimulationMicrostructure(size, Eta(SizeEta), strain, Eta(StrainEta), orientation, faults);
		}
	}
	private void InitializeMicrostructure()
	{
		// Whether faults apply depends on the structure's space group.
		disposables.Add(this.WhenAnyValue(x => x.Model)
			.Select(m => m?.SpaceGroupIndex)
			.DistinctUntilChanged()
			.Subscribe(_ => UpdateFaultsReason()));
		IObservable<Unit> size = this.WhenAnyValue(x => x.UseCrystalliteSize, x => x.CrystalliteSize, x => x.SizeEta)
									.Select(_ => Unit.Default);
		IObservable<Unit> strain = this.WhenAnyValue(x => x.UseMicrostrain, x => x.Microstrain, x => x.StrainEta)
									   .Select(_ => Unit.Default);
		IObservable<Unit> orientation = this.WhenAnyValue(x => x.UsePreferredOrientation,
															  x => x.OrientationU,
															  x => x.OrientationV,
															  x => x.OrientationW,
															  x => x.OrientationRatio)
											.Select(_ => Unit.Default);
		IObservable<Unit> faults = this.WhenAnyValue(x => x.UseFaults, x => x.FaultAlpha, x => x.FaultBeta)
									   .Select(_ => Unit.Default);

		// The merged streams fire on every keystroke, but only a change in the resulting
		// microstructure reruns the simulation; typing an invalid value that maps to the same
		// microstructure does nothing.
		disposables.Add(Observable.Merge(size, strain, orientation, faults)
							.Select(_ => Microstructure)
							.DistinctUntilChanged(MicrostructureComparer.Instance)
							.Skip(1)
							.Where(_ => !quiet)
							.Subscribe(_ => RequestFull()));
	}
	private void UpdateFaultsReason()
	{
		// Without a model there is nothing to check, so the reason stays null and faults are still
		// unavailable.
		string reason = Model is { } model ? SimulationMicrostructure.Applicability(model) : null;

		FaultsReason = reason;
		// Faults need both a loaded model and no reason against them; a null reason alone does not
		// enable them.
		CanUseFaults = Model is not null && reason is null;
	}
	private static bool IsProbability(double p)
	{
		// Rejects NaN as well, since every comparison with NaN is false.
		return p is >= 0 and <= 1;
	}
	private static double Eta(double eta)
	{
		// The text boxes round-trip the value as it is typed, so "11" is transiently 11.
		// SearchMatch's constructor throws outside 0 to 1 - and inside the background,
		// which would take the whole render out with it.
		return double.IsFinite(eta) ? Math.Clamp(eta, 0, 1) : 0.5;
	}

	/// <summary>The explorer of the crystal planes.</summary>
	internal ReflectionExplorerViewModel ReflectionExplorer
	{
		get;
	}

	/// <summary>The explorer, while one is open.</summary>
	[Reactive]
	public partial ReflectionExplorerViewModel OpenReflectionExplorer
	{
		get; private set;
	}

	/// <summary>Closes the explorer.</summary>
	public ReactiveCommand<Unit, Unit> ClosePlanesCommand
	{
		get;
	}

	/// <summary>
	/// Points the explorer at the plane whose reflection is nearest a two-theta. Returns whether
	/// a plane was there to show.
	/// </summary>
	/// <param name="twoTheta">Degrees.</param>
	/// <param name="halfWindow">Degrees either side.</param>
	public bool PickReflection(double twoTheta, double halfWindow)
	{
		SimulatedPattern pattern = Pattern;

		// A pattern without a cell cannot show planes, and an empty reflection list has no peak to
		// pick; a closed tool ignores picks.
		if (!isClosed &&
			pattern?.Cell is not null &&
			pattern.Reflections.Count > 0 &&
			SimulatedReflectionPicker.PickAt(pattern.Reflections, twoTheta, halfWindow) is { } pick)
		{
			Open(pattern, pick, halfWindow);

			SetCause(pick.Selected, halfWindow);

			return true;
		}

		return false;
	}
	private void ClosePlanes()
	{
		// Clearing picked first stops a later pattern from reopening the explorer.
		picked = null;
		OpenReflectionExplorer = null;
		ReflectionExplorer.Clear();
	}
	private void Open(SimulatedPattern pattern, SimulatedReflectionPick pick, double halfWindow)
	{
		// Intensities are shown as a percentage of the strongest reflection, e.g. 450 against a
		// maximum of 900 gives 50; with a maximum of zero the percentage is left null instead of
		// dividing by zero.
		double maxIntensity = pattern.Reflections.Max(r => r.Intensity);
		string label = string.IsNullOrWhiteSpace(SourceName) ? "Structure" : SourceName;
		// The overlapping reflections as selectable rows - exactly like an experimental peak.
		List<ReflectionChoice> choices = pick.Overlapping.Select(r => new ReflectionChoice(label, r.H, r.K, r.L, r.D, r.TwoTheta, r.F,
																						   maxIntensity > 0 ? 100 * r.Intensity / maxIntensity : null, ReflectionOrigin))
											 .ToList();

		{
			SimulatedReflection selectedReflection = pick.Selected;

			// The picked indices and window are kept so the same plane can be found again after
			// the pattern is resimulated.
			picked = (selectedReflection.H, selectedReflection.K, selectedReflection.L, halfWindow);
			ReflectionExplorer.Show(new ReflectionExplorerInput(pattern.Cell, Radiation.Lambda1, choices, pick.SelectedIndex));
			OpenReflectionExplorer = ReflectionExplorer;
		}
	}
	private void FollowPickedReflection(SimulatedPattern pattern)
	{
		// Nothing to follow unless a reflection was picked and the explorer is still showing.
		if (picked is not var (h, k, l, halfWindow) || OpenReflectionExplorer is null)
		{
			return;
		}

		// Only if it is still open at the same place.
		if (!OpenSame(pattern, h, k, l, halfWindow))
		{
			// The picked reflection is gone from the new pattern or no longer resolves to a pick,
			// so the explorer closes instead of showing stale planes.
			ClosePlanes();
		}
	}
	private bool OpenSame(SimulatedPattern pattern, int h, int k, int l, double halfWindow)
	{
		// The reflection is among those its own pick overlaps, so the selection is always found.
		if (pattern.Cell is not null)
		{
			// Reflections are matched by h, k and l because two-theta and intensity change with
			// every simulation.
			if (pattern.Reflections.FirstOrDefault(r => r.H == h && r.K == k && r.L == l) is { } reflection &&
				SimulatedReflectionPicker.PickAt(pattern.Reflections, reflection.TwoTheta, halfWindow) is { } pick)
			{
				// First cannot fail here, since picking at the reflection's own two-theta includes
				// that reflection among the overlaps.
				var index = Enumerable.Range(0, pick.Overlapping.Count)
								   .First(i => pick.Overlapping[i].H == h && pick.Overlapping[i].K == k && pick.Overlapping[i].L == l);

				// The pick's own selection may be a different overlapping reflection, so the index
				// is overridden to keep the user's choice.
				Open(pattern, pick with
				{
					SelectedIndex = index,
				}, halfWindow);

				return true;
			}
		}

		return false;
	}
	/// <summary>
	/// The names of the rigid bodies of the loaded compound.
	/// </summary>
	[Reactive]
	public partial IReadOnlyList<string> RigidBodyNames
	{
		get; private set;
	}

	/// <summary>Which rigid body is selected for the loaded compound.</summary>
	[Reactive]
	public partial string SelectedRigidBody
	{
		get; set;
	}

	/// <summary>Whether the loaded compound has at least one rigid body.</summary>
	[Reactive]
	public partial bool HasRigidBody
	{
		get; private set;
	}

	/// <summary>Whether the loaded compound has a rigid body with atoms and a reference origin.</summary>
	[Reactive]
	public partial bool HasRigidCandidate
	{
		get; private set;
	}

	/// <summary>Rotation about X of the selected rigid body, in degrees.</summary>
	[Reactive]
	public partial double RigidRotationX
	{
		get; set;
	}
}
