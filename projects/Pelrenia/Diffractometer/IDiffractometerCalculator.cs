using System.Collections.Generic;

namespace Pelrenia.Diffractometer
{
    /// <summary>
    /// Produces either a single detector point or a full two-theta scan for a setup,
    /// together with its validation findings.
    /// </summary>
    public interface IDiffractometerCalculator
    {
        IReadOnlyList<ValidationIssue> Validate(DiffractometerSetup setup);
        /// <summary>
        /// When omegaDeg is null, omega is left for the implementation to choose.
        /// </summary>
        DiffractometerPointResult CalculateAt(DiffractometerSetup setup, double twoThetaDeg, double? omegaDeg = null);
        DiffractometerScanResult CalculateScan(DiffractometerSetup setup);

        /// <summary>
        /// Builds geometry intended for transfer to an external FPA inscription drawing.
        /// </summary>
        FpaExport BuildFpaExport(DiffractometerSetup setup);
        AreaDetectorFrameResult CalculateAreaFrame(DiffractometerSetup setup);
        /// <summary>
        /// The overlap argument sets how much adjacent frames in the planned scan share.
        /// </summary>
        FrameScanResult PlanFrameScan(DiffractometerSetup setup, double overlap);
        AreaPixelResult CalculateAreaPixelAt(DiffractometerSetup setup, double twoThetaDeg, double chiDeg);
        /// <summary>
        /// maxCellsPerAxis caps the map resolution on each axis, 1024 by default.
        /// </summary>
        AreaDetectorMap BuildAreaDetectorMap(DiffractometerSetup setup, int maxCellsPerAxis = 1024);
        Fit2DConversionResult ToFit2D(FlatAreaDetector detector);
        /// <summary>
        /// The template supplies the detector properties that a Fit2D geometry does not carry.
        /// </summary>
        FlatAreaDetector FromFit2D(Fit2DGeometry geometry, FlatAreaDetector template);

        /// <summary>
        /// Wavelength in angstroms from an X-ray energy in keV — the inverse of
        /// <see cref="WavelengthAToEnergyKeV"/>.
        /// </summary>
        double EnergyKeVToWavelengthA(double energyKeV);

        /// <summary>
        /// X-ray energy in keV from a wavelength in angstroms.
        /// </summary>
        double WavelengthAToEnergyKeV(double wavelengthA);

        /// <summary>
        /// Aperture in degrees of a Soller collimator from its spacing and length.
        /// </summary>
        double SollerApertureDeg(double spacingMm, double lengthMm);

        /// <summary>
        /// Spacing of a Soller collimator from its aperture and length.
        /// </summary>
        double SollerSpacingMm(double apertureDeg, double lengthMm);

        /// <summary>
        /// Linear attenuation coefficient in 1/mm from a specimen's mass-attenuation
        /// coefficient and its density.
        /// </summary>
        double LinearAttenuationPerMm(double massAttenuationCm2PerG, double densityGPerCm3);
    }
}
