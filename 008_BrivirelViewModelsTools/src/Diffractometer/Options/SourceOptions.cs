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

	public AnodeMaterial Anode { get; init; } = DiffractometerOptionSeeds.DefaultAnode;

	public FocusShape Focus { get; init; } = Tube.Focus;
	public double FocusWidthMm { get; init; } = Tube.FocusWidthMm;
	public double FocusLengthMm { get; init; } = Tube.FocusLengthMm;
	/// <summary>
	/// The library angle is stored in angle units; dividing by one degree turns it into a plain
	/// number of degrees for editing.
	/// </summary>
	public double TakeOffAngleDeg { get; init; } = Tube.TakeOffAngle / 1d.Degree();

	public bool HasManualWavelengths { get; init; } = Tube.HasManualWavelengths;
	public double KAlpha1A { get; init; } = Lines.KAlpha1.Number;
	public bool HasKAlpha2 { get; init; } = Lines.KAlpha2 is not null;
	/// <summary>
	/// With no KAlpha2 line the seed wavelength is kept, so switching HasKAlpha2 on later starts
	/// from a usable value instead of zero.
	/// </summary>
	public double KAlpha2A { get; init; } = (Lines.KAlpha2 ?? DiffractometerOptionSeeds.DefaultKAlpha2).Number;
	public double KAlpha2Ratio { get; init; } = Lines.KAlpha2 is null ? DiffractometerOptionSeeds.DefaultKAlphaRatio : Lines.KAlphaRatio;
	public bool HasKBeta { get; init; } = Lines.KBeta is not null;
	public double KBetaA { get; init; } = (Lines.KBeta ?? DiffractometerOptionSeeds.DefaultKBeta).Number;
	/// <summary>
	/// An absent KBeta line takes the seed KAlpha ratio, not a KBeta-specific one.
	/// </summary>
	public double KBetaRatio { get; init; } = Lines.KBeta is null ? DiffractometerOptionSeeds.DefaultKAlphaRatio : Lines.KBetaRatio;

	public bool HasTubeBandwidth { get; init; } = Tube.RelativeBandwidth is not null;
	/// <summary>
	/// A bandwidth of 0.2 is only a starting value for the editor; HasTubeBandwidth stays false
	/// when the library tube has none.
	/// </summary>
	public double TubeRelativeBandwidth { get; init; } = Tube.RelativeBandwidth ?? 0.2;
	/// <summary>
	/// Tails count as present if either side is set, so one flag drives both tail fields.
	/// </summary>
	public bool HasTails { get; init; } = Tube.LeftTail is not null || Tube.RightTail is not null;
	public double LeftTailMm { get; init; } = Tube.LeftTail?.Millimeter() ?? -1.4;
	public double RightTailMm { get; init; } = Tube.RightTail?.Millimeter() ?? 2.0;
	public double TailRelativeHeight { get; init; } = Tube.TailRelativeHeight;

	// Synchrotron branch.
	public bool SynchrotronByEnergy { get; init; }
	public double EnergyKeV { get; init; } = Synchrotron.Energy / 1.KiloElectronVolt();
	/// <summary>
	/// Nanometres divided by 0.1 give ångströms, e.g. 0.15406 nm becomes 1.5406 Å.
	/// </summary>
	public double WavelengthA { get; init; } = Synchrotron.KAlpha1 .NanoMeter() / 0.1;
	public double BeamHorizontalMm { get; init; } = Synchrotron.BeamHorizontal / 1d.Millimeter();
	public double BeamVerticalMm { get; init; } = Synchrotron.BeamVertical / 1d.Millimeter();
	public double DivergenceHorizontalDeg { get; init; } = Synchrotron.HorizontalDivergence / 1d.Degree();
	public double DivergenceVerticalDeg { get; init; } = Synchrotron.VerticalDivergence / 1d.Degree();
	public double SynchrotronRelativeBandwidth { get; init; } = Synchrotron.RelativeBandwidth;
	public double LinearPolarizationFraction { get; init; } = Synchrotron.LinearPolarizationFraction;

	// Shared scalar fields.
	public DiffractionPlane DiffractionPlane { get; init; }
}
