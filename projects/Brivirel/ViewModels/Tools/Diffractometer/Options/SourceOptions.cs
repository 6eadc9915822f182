using System.Reactive.Linq;
using Pelrenia.Diffractometer;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

/// <summary>
/// Value object with the editable parameters of a radiation source. <see cref="Kind"/> selects the propagation path;
/// the remaining fields are shared between branches where their meaning coincides (an electron-path tube's KAlpha
/// wavelengths are the same numbers as a microfocus/laboratory tube's), with branch-specific fields kept at the
/// neutral defaults on the other branch.
/// </summary>
public sealed record SourceOptions
{
	/// <summary>
	/// Defaults are read from freshly built library objects, so the editor starts from the
	/// library's own defaults.
	/// </summary>
	private static readonly TubeSource Tube = new();
	private static readonly SynchrotronSource Synchrotron = new();
	/// <summary>
	/// Falls back to the seed lines when the default tube has no manual wavelengths, so every line
	/// field below has a value even on a fresh tube.
	/// </summary>
	private static readonly Wavelengths Lines = Tube.ManualWavelengths ?? DiffractometerOptionSeeds.DefaultLines;

	public SourceKind Kind { get; init; }

	// Tube branch (and microfocus/laboratory).
	public TubeKind TubeKind { get; init; }

	public AnodeMaterial Anode { get; init; } = Tube.Anode;

	public FocusShape Focus { get; init; } = Tube.Focus;
	public double FocusWidthMm { get; init; } = Tube.FocusWidthMm;
	public double FocusLengthMm { get; init; } = Tube.FocusLengthMm;
	public double TakeOffAngleDeg { get; init; } = Tube.TakeOffAngleDeg;

	public bool HasManualWavelengths { get; init; } = Tube.ManualWavelengths is not null;
	public double KAlpha1A { get; init; } = Lines.KAlpha1A;
	public bool HasKAlpha2 { get; init; } = Lines.KAlpha2A is not null;
	/// <summary>
	/// With no KAlpha2 line the seed wavelength is kept, so switching HasKAlpha2 on later starts
	/// from a usable value instead of zero.
	/// </summary>
	public double KAlpha2A { get; init; } = Lines.KAlpha2A ?? DiffractometerOptionSeeds.DefaultKAlpha2;
	public double KAlpha2Ratio { get; init; } = Lines.KAlpha2Ratio ?? DiffractometerOptionSeeds.DefaultKAlphaRatio;
	public bool HasKBeta { get; init; } = Lines.KBetaA is not null;
	public double KBetaA { get; init; } = Lines.KBetaA ?? DiffractometerOptionSeeds.DefaultKBeta;
	/// <summary>
	/// An absent KBeta line takes the seed KAlpha ratio, not a KBeta-specific one.
	/// </summary>
	public double KBetaRatio { get; init; } = Lines.KBetaRatio ?? DiffractometerOptionSeeds.DefaultKAlphaRatio;

	public bool HasTubeBandwidth { get; init; } = Tube.RelativeBandwidth is not null;
	/// <summary>
	/// A bandwidth of 0.2 is only a starting value for the editor; HasTubeBandwidth stays false
	/// when the library tube has none.
	/// </summary>
	public double TubeRelativeBandwidth { get; init; } = Tube.RelativeBandwidth ?? 0.2;
	/// <summary>
	/// Tails count as present if either side is set, so one flag drives both tail fields.
	/// </summary>
	public bool HasTails { get; init; } = Tube.Tails is not null;
	public double LeftTailMm { get; init; } = Tube.Tails?.LeftTailMm ?? -1.4;
	public double RightTailMm { get; init; } = Tube.Tails?.RightTailMm ?? 2.0;
	public double TailRelativeHeight { get; init; } = Tube.Tails?.RelativeHeight ?? DiffractometerOptionSeeds.TailRelativeHeight;

	// Synchrotron branch.
	public bool SynchrotronByEnergy { get; init; }
	public double EnergyKeV { get; init; } = Synchrotron.EnergyKeV ?? DiffractometerOptionSeeds.SynchrotronEnergyKeV;
	public double WavelengthA { get; init; } = Synchrotron.WavelengthA ?? DiffractometerOptionSeeds.SynchrotronWavelengthA;
	public double BeamHorizontalMm { get; init; } = Synchrotron.BeamHorizontalMm;
	public double BeamVerticalMm { get; init; } = Synchrotron.BeamVerticalMm;
	public double DivergenceHorizontalDeg { get; init; } = Synchrotron.DivergenceHorizontalDeg;
	public double DivergenceVerticalDeg { get; init; } = Synchrotron.DivergenceVerticalDeg;
	public double SynchrotronRelativeBandwidth { get; init; } = Synchrotron.RelativeBandwidth;
	public double LinearPolarizationFraction { get; init; } = Synchrotron.LinearPolarizationFraction;

	// Shared scalar fields.
	public DiffractionPlane DiffractionPlane { get; init; }
}
