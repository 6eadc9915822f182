namespace Pelrenia.Diffractometer;

/// <summary>
///     The slit list of a Bragg-Brentano diffractometer, emitter to detector, nothing elided. Every length is in
///     millimetres, every angle in degrees.
/// </summary>
/// <param name="SourceLengthMm">Length of the source spot - ~0.4 mm for a line focus, ~0.2 mm for a point focus.</param>
/// <param name="SourceAtSample">
///     <c>true</c> when the source extent is applied at the sample plane;
///     <c>false</c> when it is applied at the source plane.
/// </param>
/// <param name="SourceDivergenceDeg">
///     Full-angle limit fixed by the tube or a beam path optic (<c>SolX Univ Divergence</c>), or
///     <c>null</c> when nothing caps it.
/// </param>
/// <param name="PrimaryRadiusMm">Goniometer radius, source to sample - <c>Fpri Diffractometer Radius</c>.</param>
/// <param name="SecondaryRadiusMm">Sample to detector - <c>DifPos Diffractometer 2-Theta Zero Set to Detector Radius</c>.</param>
/// <param name="MaskWidthMm">
///     Full width of the divergence mask; <c>null</c> when no mask is used.
/// </param>
/// <param name="MaskDistanceToAxisMm">Mask plane distance from the sample axis - <c>Fpri Mask Distance from Sample Axis</c>.</param>
/// <param name="IncidentSollerDeg">Incident-side foilset aperture; <c>null</c> removes it.</param>
/// <param name="SampleWidthMm">Irradiated sample extent limit - <c>Dif Sample Width</c>.</param>
/// <param name="DiffractedSollerDeg">Receiving-side foilset aperture; <c>null</c> removes it.</param>
/// <param name="ReceiverLengthMm">
///     Effective receiver extent along the measurement direction; <c>null</c> for the free opening.
/// </param>
/// <param name="BeamLimitAtSampleMm">
///     Hard limit on the extent reaching the sample - a beam mask just above the sample on the incident side
///     (<c>Dif Beam Mask</c>). <c>null</c> when absent.
/// </param>
internal readonly record struct AxialInput(
	double SourceLengthMm, bool SourceAtSample, double? SourceDivergenceDeg,
	double PrimaryRadiusMm, double SecondaryRadiusMm,
	double? MaskWidthMm, double MaskDistanceToAxisMm, double? IncidentSollerDeg,
	double SampleWidthMm, double? DiffractedSollerDeg, double? ReceiverLengthMm,
	double? BeamLimitAtSampleMm = null);
