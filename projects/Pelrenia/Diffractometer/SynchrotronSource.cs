#nullable enable

namespace Pelrenia.Diffractometer;

/// <summary>
/// Synchrotron X-ray beamline source approximated as a gaussian beam profile and a gaussian
/// angular divergence profile. Modern synchrotron beamlines have micron-scale horizontal and
/// millimeter-scale vertical beam sizes and divergences measured in milliradians; this record
/// captures those parameters as Gaussian RMS widths. Polarization is modelled as a partially
/// linearly polarized beam, with the polarization plane decided by the diffraction plane.
/// </summary>
/// <remarks>
/// <para>
/// The beam profile is the joint Gaussian product of:
/// </para>
/// <list type="number">
///   <item>The horizontal beam size sigma_h (<see cref="BeamHorizontalMm"/>, default 1.0 mm).</item>
///   <item>The vertical beam size sigma_v (<see cref="BeamVerticalMm"/>, default 0.5 mm).</item>
///   <item>The horizontal angular divergence sigma_h_div (<see cref="DivergenceHorizontalDeg"/>, default 0.0 deg).</item>
///   <item>The vertical angular divergence sigma_v_div (<see cref="DivergenceVerticalDeg"/>, default 0.0 deg).</item>
///   <item>The relative wavelength bandwidth Delta_lambda / lambda (<see cref="RelativeBandwidth"/>, default 1e-4).</item>
///   <item>A linear polarization fraction P_lin (<see cref="LinearPolarizationFraction"/>, default 0.95) with the E-vector oriented by <see cref="DiffractionPlane"/>.</item>
/// </list>
/// <para>
/// The wavelength is given either by <see cref="EnergyKeV"/> or by <see cref="WavelengthA"/>,
/// related via lambda [A] = 12.398419843 / E [keV]. Neither has a default value.
/// </para>
/// </remarks>
public sealed record SynchrotronSource : SourceBase
{
  /// <summary>
  /// Only the beam size, bandwidth and polarization fraction get values here. The divergences stay
  /// at the double default of 0.0, a perfectly parallel beam. EnergyKeV and WavelengthA stay null,
  /// so a freshly built source has no wavelength until the caller sets one of them.
  /// </summary>
  public SynchrotronSource()
  {
    // The default sub-parameters apply to any synchrotron. The
    // wavelength-determining parameters are deliberately NOT given a default
    // synchrotron value: a synchrotron has continuously tunable photon energy
    // (pink beam, monochromator), and any chosen wavelength would be a
    // physically-unrealistic "default synchrotron beam" the user did not
    // select.
    BeamHorizontalMm = 1.0;
    // The vertical width is half the horizontal one. Object-initializer values given by the caller
    // run after this constructor and override these defaults.
    BeamVerticalMm = 0.5;
    // At 1e-4 and a wavelength of 1.0 A, the Gaussian wavelength spread is 1e-4 A. Raising it
    // broadens peaks and smooths finite-lattice fine structure.
    RelativeBandwidth = 1.0e-4;
    // At 0.95, 95% of the intensity is linearly polarized along the axis chosen by
    // DiffractionPlane and 5% is polarized across it. DiffractionPlane is not set here, so it keeps the
    // default value of its type.
    LinearPolarizationFraction = 0.95;
  }

  #region EnergyKeV

  /// <summary>
  /// The X-ray photon energy in keV for a synchrotron beamline, or <c>null</c>
  /// when not set. Related to <see cref="WavelengthA"/> via
  /// lambda [A] = 12.398419843 / E [keV].
  /// </summary>
  public double? EnergyKeV { get; init; }

  #endregion

  #region WavelengthA

  /// <summary>
  /// The X-ray wavelength in Angstroem, or <c>null</c> when not set. Alternative
  /// to <see cref="EnergyKeV"/>.
  /// </summary>
  public double? WavelengthA { get; init; }

  #endregion

  #region BeamHorizontalMm

  /// <summary>
  /// The Gaussian RMS beam width in the diffraction plane X direction in mm. Default <c>1.0</c>.
  /// </summary>
  public double BeamHorizontalMm { get; init; }

  #endregion

  #region BeamVerticalMm

  /// <summary>
  /// The Gaussian RMS beam width in the diffraction plane Z direction in mm. Default <c>0.5</c>.
  /// </summary>
  public double BeamVerticalMm { get; init; }

  #endregion

  #region DivergenceHorizontalDeg

  /// <summary>
  /// The Gaussian RMS horizontal angular divergence in degrees. Default <c>0.0</c>
  /// (perfect parallel beam); typically synchrotron divergences are 0.01-0.1 deg.
  /// </summary>
  public double DivergenceHorizontalDeg { get; init; }

  #endregion

  #region DivergenceVerticalDeg

  /// <summary>
  /// The Gaussian RMS vertical angular divergence in degrees. Default <c>0.0</c>.
  /// </summary>
  public double DivergenceVerticalDeg { get; init; }

  #endregion

  #region RelativeBandwidth

  /// <summary>
  /// The relative wavelength bandwidth Delta_lambda / lambda. Default <c>1e-4</c>
  /// (typical after a Si 111 monochromator). Wider values wash
  /// out ideal finite-lattice fine structure.
  /// </summary>
  public double RelativeBandwidth { get; init; }

  #endregion

  #region LinearPolarizationFraction

  /// <summary>
  /// Fraction of the source intensity that is linearly polarized P_lin in [0, 1].
  /// Default <c>0.95</c>. The rest is polarized across that axis, so <c>0.5</c> means unpolarized. The orientation of the
  /// E-vector is decided by <see cref="DiffractionPlane"/>.
  /// </summary>
  public double LinearPolarizationFraction { get; init; }

  #endregion

  #region DiffractionPlane

  /// <summary>
  /// The diffraction plane orientation that determines the polarization axis
  /// relative to the scattering geometry.
  /// </summary>
  public DiffractionPlane DiffractionPlane { get; init; }
  #endregion
}
