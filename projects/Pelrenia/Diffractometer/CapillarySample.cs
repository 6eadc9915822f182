#nullable enable

namespace Pelrenia.Diffractometer;

/// <summary>
/// Cylindrical capillary sample for laboratory XRD. The
/// cylinder axis is perpendicular to the incident beam (i.e. along the
/// goniometer axis Y): <see cref="LengthMm"/> is the capillary
/// length (along the cylinder axis), and <see cref="DiameterMm"/> is the
/// diameter.
/// </summary>
/// <remarks>
/// <para>
/// The transmission factor for a cylinder is:
/// </para>
/// <code>
/// T(theta) = (1/pi) int_{-pi/2}^{+pi/2} exp(-2 mu R cos(psi) sin(alpha)) dpsi
///          = (1/pi) int_{-pi/2}^{+pi/2} exp(-2 mu R sin(2 theta) cos(psi)) dpsi
/// </code>
/// <para>
/// where R is the cylinder radius.
/// </para>
/// </remarks>
public sealed record CapillarySample : SampleBase
{
  /// <summary>
  /// Both displacements stay at 0.0, so the capillary axis passes through the goniometer center.
  /// All absorption inputs stay null, as for the transmission plate.
  /// </summary>
  public CapillarySample()
  {
    // The radius R is half this value, 0.25 mm, and R enters the exponent as 2 mu R. For example,
    // with mu = 2 per mm, 2 mu R = 1.0 before the angular factor is applied.
    DiameterMm = 0.5;
    LengthMm = 10.0;
  }

  #region DiameterMm

  /// <summary>
  /// The capillary diameter in mm. Default <c>0.5</c>.
  /// </summary>
  public double DiameterMm { get; init; }

  #endregion

  #region LengthMm

  /// <summary>
  /// The capillary length along its axis (perpendicular to the incident beam) in mm. Default <c>10.0</c>.
  /// </summary>
  public double LengthMm { get; init; }

  #endregion

  #region MuPerMm

  /// <summary>
  /// Explicit linear X-ray attenuation coefficient in mm^-1, or <c>null</c> when not set.
  /// </summary>
  public double? MuPerMm { get; init; }

  #endregion

  #region MassAttenuationCm2PerG

  /// <summary>
  /// Optional per-material mass attenuation coefficient in cm^2/g, or <c>null</c> when not set.
  /// Same Lambert-Beer derivation as <see cref="TransmissionPlateSample"/>.
  /// </summary>
  public double? MassAttenuationCm2PerG { get; init; }

  #endregion

  #region DensityGPerCm3

  /// <summary>
  /// Optional material density in g/cm^3, or <c>null</c> when not set.
  /// Same Lambert-Beer derivation as <see cref="TransmissionPlateSample"/>.
  /// </summary>
  public double? DensityGPerCm3 { get; init; }

  #endregion

  #region DisplacementAlongBeamMm

  /// <summary>
  /// Displacement of the capillary along the incident beam axis (perpendicular
  /// to cylinder axis) from the goniometer center O, in mm.
  /// </summary>
  public double DisplacementAlongBeamMm { get; init; }

  #endregion

  #region DisplacementAcrossBeamMm

  /// <summary>
  /// Displacement of the capillary axis across the beam (perpendicular to both
  /// incident beam and cylinder axis) from the scattering plane, in mm.
  /// </summary>
  public double DisplacementAcrossBeamMm { get; init; }

  #endregion
}
