namespace Pelrenia.Diffractometer
{
    /// <summary>X-ray tube kind.</summary>
    public enum TubeKind { SealedTube, RotatingAnode, Microfocus, LiquidMetalJet }

    /// <summary>Focus shape for the effective-focus calculation.</summary>
    public enum FocusShape { Line, Point }

    /// <summary>Anode material — selects the characteristic wavelength source.</summary>
    public enum AnodeMaterial { Cr, Fe, Co, Ni, Cu, Mo, Ag, W, Rh, Ga, In }

    /// <summary>Shape of the flat (area) specimen.</summary>
    public enum FlatSampleShape { Rectangular, Circular }

    /// <summary>Detector scan mode for linear (1-D) detectors.</summary>
    public enum LinearDetectorScanMode { ContinuousScan, StepScan }


    /// <summary>
    /// Goniometer / acquisition mode.
    /// Values 0..3 are the Simulation goniometers (Bragg-Brentano, Asymmetric,
    /// Seemann-Bohlin, Parallel Beam); 11..12 are the Transmission goniometers (flat-plate
    /// and capillary).
    /// </summary>
    public enum GoniometerMode
    {
        /// <summary>Bragg-Brentano, symmetric reflection.</summary>
        BraggBrentanoSymmetric = 0,
        /// <summary>Asymmetric reflection.</summary>
        Asymmetric = 1,
        /// <summary>
        /// The numbering leaves a gap from 3 to 11 so that the Simulation values (0..3) and the
        /// Transmission values (11..12) stay in separate ranges. Stored or compared numeric values
        /// depend on these exact numbers.
        /// </summary>
        SeemannBohlin = 2,
        ParallelBeam = 3,

        /// <summary>Transmission goniometer for flat-plate specimens.</summary>
        TransmissionFlatPlate = 11,

        /// <summary>Transmission goniometer for capillary (cylindrical) specimens.</summary>
        TransmissionCapillary = 12,
    }


    /// <summary>
    /// Plane in which the goniometer reads out the diffracted beam.
    /// </summary>
    public enum DiffractionPlane { Vertical, Horizontal }


    /// <summary>Detector scan condition that clipped the range.</summary>
    public enum OverflowCondition { TwoTheta, Omega }

    /// <summary>
    /// Transmission beam-definition method — whether and how the tube output is
    /// shaped before reaching the sample.
    /// </summary>
    public enum TransmissionBeamDefinition { None, Focusing, Synchrotron, Mirror, Collimator, DivergenceSlit }

    /// <summary>
    /// Transmission-beam kinematics.
    /// </summary>
    public enum TransmissionBeamKind { Undefined, Parallel, Divergent, Convergent }

    /// <summary>
    /// Stable identifiers for optical components and option fields exported to FPA
    /// drawings.
    /// </summary>
    public static class FpaImportFields
    {
        /// <summary>
        /// These strings are the stable identifiers written to FPA drawings. Renaming one breaks
        /// the match with drawings that were exported earlier.
        /// </summary>
        public const string FocusWidth = "Source.FocusWidth";
        public const string TubeTails = "Source.TubeTails";
        public const string SourceAxialLength = "Source.AxialLength";

        public const string DivergenceAperture = "IncidentOptics.DivergenceAperture";
        public const string IncidentSoller = "IncidentOptics.Soller";

        public const string DiffractedSoller = "DiffractedOptics.Soller";
        public const string ReceivingSlitWidth = "DiffractedOptics.ReceivingSlitWidth";

        /// <summary>
        /// The prefix here is "Detection." while the fields below use "Detector."; the keys are
        /// matched as exact strings, so keep each one as it stands.
        /// </summary>
        public const string ReceiverAxialLength = "Detection.ReceiverAxialLength";
        public const string ChannelPitch = "Detector.ChannelPitch";
        public const string DetectorWindow = "Detector.Window";
        public const string DetectorScanMode = "Detector.ScanMode";
        public const string MaskedInnerAngle = "Detector.MaskedInnerAngle";

        public const string SampleLength = "Sample.Length";
        public const string SampleAttenuation = "Sample.Attenuation";
        public const string SampleThickness = "Sample.Thickness";
        public const string SampleTilt = "Sample.Tilt";
        public const string CapillaryDisplacement = "Sample.CapillaryDisplacement";
    }
}
