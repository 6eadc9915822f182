#nullable enable

namespace Pelrenia.Diffractometer;

/// <summary>
/// Transmission plate sample for laboratory XRD. The sample is a
/// thin rectangular plate centered on the goniometer axis with its normal along
/// the incident beam. The beam passes through the plate perpendicular
/// to the surface, so the transmission through the plate thickness is the
/// basic absorption model.
/// </summary>
/// <remarks>
/// <para>
/// The TransmissionPlateSample geometry is:
/// </para>
/// <list type="bullet">
///   <item>plate length along the source-detector axis: <see cref="LengthMm"/> (default 20 mm)</item>
///   <item>plate width along the goniometer axis (perpendicular to the diffraction plane): <see cref="AxialWidthMm"/> (default 15 mm)</item>
///   <item>plate thickness along the incident-beam axis: <see cref="ThicknessMm"/> (default 0.1 mm)</item>
/// </list>
/// <para>
/// Absorption is set by the absorption coefficient mu (per mm) of the material
/// at the source wavelength, given either as explicit MuPerMm, or as
/// MassAttenuationCm2PerG + DensityGPerCm3. The transmission factor for the plate
/// is T = exp(-mu t0), where t0 is the plate thickness.
/// </para>
/// </remarks>
public sealed record TransmissionPlateSample : SampleBase
{
  /// <summary>
  /// Defaults give a 20 x 15 mm plate, 0.1 mm thick. DisplacementAlongBeamMm is left at 0.0, so the
  /// plate sits on the goniometer center. The three absorption inputs stay null, and either MuPerMm
  /// or the mass-attenuation and density pair has to be set before a transmission factor can be
  /// formed.
  /// </summary>
  public TransmissionPlateSample()
  {
    // Length and axial width set how much sample lies inside the beam footprint. They do not enter
    // T = exp(-mu t0), which depends only on thickness.
    LengthMm = 20.0;
    AxialWidthMm = 15.0;
    // Example: with mu = 5 per mm, T = exp(-5 * 0.1) is about 0.61. A 1 mm plate of the same
    // material gives exp(-5), about 0.0067.
    ThicknessMm = 0.1;
  }

  #region LengthMm

  /// <summary>
  /// The plate length along the source-detector axis in mm. Default <c>20.0</c>.
  /// Determines the volume of sample within reach of the beam.
  /// </summary>
  public double LengthMm { get; init; }

  #endregion

  #region AxialWidthMm

  /// <summary>
  /// The plate width along the goniometer axis (perpendicular to the diffraction plane) in mm.
  /// Default <c>15.0</c>.
  /// </summary>
  public double AxialWidthMm { get; init; }

  #endregion

  #region ThicknessMm

  /// <summary>
  /// The plate thickness along the incident-beam axis in mm. Default <c>0.1</c>.
  /// Drives the absorption factor T = exp(-mu t0).
  /// </summary>
  public double ThicknessMm { get; init; }

  #endregion

  #region MuPerMm

  /// <summary>
  /// Explicit linear X-ray attenuation coefficient in mm^-1, or <c>null</c> when not set.
  /// Alternative to deriving mu from <see cref="MassAttenuationCm2PerG"/> and
  /// <see cref="DensityGPerCm3"/>, e.g. for handbook values that already
  /// incorporate density.
  /// </summary>
  public double? MuPerMm { get; init; }

  #endregion

  #region MassAttenuationCm2PerG

  /// <summary>
  /// Optional per-material mass attenuation coefficient in cm^2/g, or <c>null</c> when not set.
  /// Combined with <see cref="DensityGPerCm3"/> via Lambert-Beer to derive linear mu / mm.
  /// Reference values are available from the public NIST XCOM database (see
  /// https://www.nist.gov/pml/x-ray-mass-attenuation-coefficients).
  /// </summary>
  public double? MassAttenuationCm2PerG { get; init; }

  #endregion

  #region DensityGPerCm3

  /// <summary>
  /// Optional material density in g/cm^3, or <c>null</c> when not set.
  /// Derives linear mu (mm^-1) via Lambert-Beer
  /// mu = MassAttenuationCm2PerG * DensityGPerCm3 / 10.
  /// </summary>
  public double? DensityGPerCm3 { get; init; }

  #endregion

  #region DisplacementAlongBeamMm

  /// <summary>
  /// Displacement of the sample plate along the incident beam from the
  /// goniometer center O, in mm.
  /// </summary>
  public double DisplacementAlongBeamMm { get; init; }

  #endregion
}
