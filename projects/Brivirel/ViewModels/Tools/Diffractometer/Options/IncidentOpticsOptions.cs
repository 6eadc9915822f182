using Pelrenia.Diffractometer;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

/// <summary>
/// Value object with the editable parameters of the beam‑defining elements between source and sample — the incident
/// branch of the optics. Each element's <c>IsOn</c> mirrors the construction condition of its library counterpart
/// (null ⇔ off), so the toggle and the library element stay in lockstep.
/// </summary>
public sealed record IncidentOpticsOptions
{
	/// <summary>
	/// One shared default instance supplies every toggle, so each IsOn starts from whether the
	/// library builds that element by default.
	/// </summary>
	private static readonly IncidentOptics Library = new();

	/// <summary>
	/// Any divergence slit that is not automatic maps to Fixed, including when the library has none
	/// and IsOn is false.
	/// </summary>
	public DivergenceSlitOptions DivergenceSlit { get; init; } =
		new() { IsOn = Library.DivergenceSlit is not null, Kind = Library.DivergenceSlit
			is AutomaticDivergenceSlit ? DivergenceSlitKind.Automatic : DivergenceSlitKind.Fixed };
	public IncidentAntiScatterSlitOptions AntiScatterSlit { get; init; } = new() { IsOn = Library.AntiScatterSlit is not null };
	public MaskOptions Mask { get; init; } = new() { IsOn = Library.Mask is not null };
	/// <summary>
	/// The Soller and monochromator distances are set here, not read from the library, so they hold
	/// even when the element starts off.
	/// </summary>
	public SollerOptions Soller { get; init; } = new() { IsOn = Library.Soller is not null, DistanceToAxisMm = 190d };
	public FilterOptions Filter { get; init; } = new() { IsOn = Library.Filter is not null };
	public MonochromatorOptions Monochromator { get; init; } = new() { IsOn = Library.Monochromator is not null, DistanceToAxisMm = 170d };
	public MirrorOptions Mirror { get; init; } = new() { IsOn = Library.Mirror is not null };
	public CollimatorOptions Collimator { get; init; } = new() { IsOn = Library.Collimator is not null };
}
