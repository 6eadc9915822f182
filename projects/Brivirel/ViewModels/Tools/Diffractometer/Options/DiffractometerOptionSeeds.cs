using Pelrenia.Diffractometer;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

/// <summary>
/// Seeds for diffractometer subsections switched on by the user.
/// </summary>
internal static class DiffractometerOptionSeeds
{
    /// <summary>Diffraction angle 2θ.</summary>
    public const double TwoThetaDeg = 40.0;

    /// <summary>Fixed incidence angle, degrees.</summary>
    public const double FixedOmegaDeg = 10.0;

    /// <summary>Synchrotron energy, keV.</summary>
    public const double SynchrotronEnergyKeV = 15.0;

    /// <summary>Relative FWHM of the tube line.</summary>
    public const double TubeRelativeBandwidth = 3.0e-4;

    /// <summary>Left tail extent, mm.</summary>
    public const double LeftTailMm = 1.0;

    /// <summary>Right tail extent, mm.</summary>
    public const double RightTailMm = 1.5;

    /// <summary>Relative height of a tail at the cut-off.</summary>
    public const double TailRelativeHeight = 1.0e-3;

    /// <summary>Soller aperture, degrees.</summary>
    public const double SollerApertureDeg = 2.3;

    /// <summary>Spacing of Soller foils, mm.</summary>
    public const double SollerSpacingMm = 0.5;

    /// <summary>Length of a Soller collimator, mm.</summary>
    public const double SollerLengthMm = 25.0;

    /// <summary>Scattering angle of a diffracting monochromator.</summary>
    public const double MonochromatorTwoThetaDeg = 26.6;

    /// <summary>Distance of the incident-beam filter, mm.</summary>
    public const double FilterDistanceMm = 215.0;

    /// <summary>Distance of the incident anti-scatter slit, mm.</summary>
    public const double IncidentAntiScatterSlitDistanceMm = 110.0;

    /// <summary>Distance of the diffracted-beam filter, mm.</summary>
    public const double DiffractedFilterDistanceMm = 230.0;

    /// <summary>Distance of the incident Soller collimator, mm.</summary>
    public const double IncidentSollerDistanceMm = 190.0;

    /// <summary>Distance of the incident monochromator, mm.</summary>
    public const double IncidentMonochromatorDistanceMm = 170.0;

    /// <summary>Distance of the mirror, mm.</summary>
    public const double MirrorDistanceMm = 170.0;

    /// <summary>Distance of the collimator, mm.</summary>
    public const double CollimatorDistanceMm = 100.0;

    /// <summary>Distance of the diffracted Soller collimator, mm.</summary>
    public const double DiffractedSollerDistanceMm = 180.0;

    /// <summary>Distance of the diffracted monochromator, mm.</summary>
    public const double DiffractedMonochromatorDistanceMm = 280.0;

    /// <summary>Flat sample thickness, mm.</summary>
    public const double SampleThicknessMm = 0.5;

    /// <summary>Linear attenuation coefficient, mm⁻¹.</summary>
    public const double SampleMuPerMm = 10.0;

    /// <summary>Mass attenuation coefficient, cm²/g.</summary>
    public const double SampleMassAttenuationCm2PerG = 50.0;

    /// <summary>Density, g/cm³.</summary>
    public const double SampleDensityGPerCm3 = 2.0;

    /// <summary>The X-ray lines of the catalogued default radiation.</summary>
    public static Wavelengths DefaultLines { get; } = new RadiationListWavelengthTable()
        .Find(new TubeSource().Anode)
        ?? new Wavelengths(1.0);

    /// <summary>Wavelength of the default synchrotron energy.</summary>
    public static double SynchrotronWavelengthA { get; } = new DiffractometerCalculator()
        .EnergyKeVToWavelengthA(SynchrotronEnergyKeV);

    /// <summary>Anode of a default tube.</summary>
    public static AnodeMaterial DefaultAnode { get; } = new TubeSource().Anode;

    /// <summary>KAlpha2 wavelength, Å, for a line switched on (the default radiation's).</summary>
    public static double DefaultKAlpha2 { get; } = DefaultLines.KAlpha2A ?? DefaultLines.KAlpha1A;

    /// <summary>Intensity ratio of a line switched on, to KAlpha1 (the default radiation's KAlpha2 ratio, 0.5 without one).</summary>
    public static double DefaultKAlphaRatio { get; } = DefaultLines.KAlpha2Ratio ?? 0.5;

    /// <summary>KBeta wavelength, Å, for a line switched on (the default radiation's).</summary>
    public static double DefaultKBeta { get; } = DefaultLines.KBetaA ?? DefaultLines.KAlpha1A;
}
