/*
 * Declares the drawing roles and label placements for scene elements, and a static table of string
 * keys that name each element of the diffractometer schematic. Keys are dotted paths whose first
 * segment groups them by component, such as Goniometer, Source, IncidentOptics, Sample,
 * DiffractedOptics, Detector and Dimension. SourceArm and DetectorArm are the exception, since
 * they take their bare names through nameof. The keys are const, so their values are compiled into
 * the code that uses them, and callers must be rebuilt after any value changes.
 */
namespace Brivirel.ViewModels.Tools.Diffractometer.Scene;

/// <summary>
/// Roles an element can take when drawn, such as outline, fill, beam, label or symbol.
/// </summary>
public enum SceneRole
{
    Outline,
    Fill,
    Beam,
    Overflow,
    Guide,
    Dimension,
    Label,
    Illuminated,
    Symbol,
}

/// <summary>
/// Label positions: centered, above, below or above-right.
/// </summary>
public enum TextPlacement
{
    Centered,
    Above,
    Below,
    AboveRight,
}

/// <summary>
/// Keys are plain constants, and nothing here checks that they are unique. Two keys with the same
/// value could not be told apart.
/// </summary>
public static class SceneKeys
{
    /// <summary>
    /// nameof yields the identifier itself, so this value is the undotted text SourceArm.
    /// </summary>
    public const string SourceArm = nameof(SourceArm);
    public const string DetectorArm = nameof(DetectorArm);
    public const string GoniometerCircle = "Goniometer.Circle";
    public const string FocusingCircle = "Goniometer.FocusingCircle";
    public const string DiffractedFocus = "Goniometer.DiffractedFocus";
    public const string TwoThetaAngle = "Goniometer.TwoThetaAngle";
    public const string OmegaAngle = "Goniometer.OmegaAngle";

    public const string SourceTube = "Source.Tube";
    public const string SourceSynchrotron = "Source.Synchrotron";
    public const string SourceFocus = "Source.Focus";

    /// <summary>
    /// Incident-side optics. The anti-scatter slits, sollers and monochromators on the two sides
    /// differ only by their IncidentOptics or DiffractedOptics prefix.
    /// </summary>
    public const string IncidentBeam = "IncidentOptics.Beam";
    public const string IncidentCentralRay = "IncidentOptics.CentralRay";
    public const string DivergenceSlit = "IncidentOptics.DivergenceSlit";
	public const string IncidentAntiScatterSlit = "IncidentOptics.AntiScatterSlit";
    public const string Mask = "IncidentOptics.Mask";
    public const string IncidentSoller = "IncidentOptics.Soller";
    public const string Filter = "IncidentOptics.Filter";
    public const string IncidentMonochromator = "IncidentOptics.Monochromator";
    public const string Mirror = "IncidentOptics.Mirror";
    public const string Collimator = "IncidentOptics.Collimator";

    /// <summary>
    /// The bare Sample key is also the start of every Sample.* key, so any prefix test on it would
    /// match the holder, plate and overflow keys too.
    /// </summary>
    public const string Sample = "Sample";
    public const string SampleHolder = "Sample.Holder";
    public const string IlluminatedLength = "Sample.IlluminatedLength";
    public const string Overflow = "Sample.Overflow";
    public const string OverflowAngle = "Sample.OverflowAngle";

    public const string DiffractedBeam = "DiffractedOptics.Beam";
    public const string DiffractedCentralRay = "DiffractedOptics.CentralRay";
    public const string AntiScatterSlit = "DiffractedOptics.AntiScatterSlit";
    public const string DiffractedSoller = "DiffractedOptics.Soller";
    public const string DiffractedFilter = "DiffractedOptics.Filter";
    public const string ReceivingSlit = "DiffractedOptics.ReceivingSlit";
    public const string DiffractedMonochromator = "DiffractedOptics.Monochromator";
    public const string Analyzer = "DiffractedOptics.Analyzer";

    public const string PointDetector = "Detector.Point";
    public const string LinearDetector = "Detector.Linear";
    /// <summary>
    /// A three-segment key nested under Detector.Linear.
    /// </summary>
    public const string DetectorChannels = "Detector.Linear.Channels";

    public const string DimensionR1 = "Dimension.R1";
    public const string DimensionR2 = "Dimension.R2";
    public const string DimensionAlpha = "Dimension.Alpha";
    public const string DimensionIlluminatedLength = "Dimension.IlluminatedLength";
    public const string DimensionApparentFocus = "Dimension.ApparentFocus";
    /// <summary>
    /// Although these two keys are listed among the dimensions, they use the Sample prefix, not
    /// Dimension.
    /// </summary>
    public const string IlluminatedWidth = "Sample.IlluminatedWidth";
    public const string IlluminatedArea = "Sample.IlluminatedArea";
    public const string DetectorOverflow = "Detector.Overflow";

    /// <summary>
    /// More Dimension-prefixed keys. DimensionIlluminatedWidth and IlluminatedWidth differ only in
    /// their prefix, which keeps the two strings distinct.
    /// </summary>
    public const string DimensionSourceLength = "Dimension.SourceLength";
    public const string DimensionIlluminatedWidth = "Dimension.IlluminatedWidth";
    public const string DimensionIncidentSollerAperture = "Dimension.IncidentSollerAperture";
    public const string DimensionDiffractedSollerAperture = "Dimension.DiffractedSollerAperture";

    public const string Plate = "Sample.Plate";
    public const string PlatePath = "Sample.Plate.Path";
    public const string Capillary = "Sample.Capillary";

    public const string Eccentricity = "Sample.Eccentricity";

    /// <summary>
    /// Focusing and DirectBeam use the IncidentOptics prefix even though they sit apart from the
    /// optics block above.
    /// </summary>
    public const string Focusing = "IncidentOptics.Focusing";
    public const string DirectBeam = "IncidentOptics.DirectBeam";

    /// <summary>
    /// Area-detector keys. Apart from the flat and curved detector shapes, they all sit under
    /// Detector.Area.
    /// </summary>
    public const string FlatAreaDetector = "Detector.FlatArea";
    public const string CurvedAreaDetector = "Detector.CurvedArea";
    public const string AreaCoverage = "Detector.Area.Coverage";
    public const string DebyeCone = "Detector.Area.Cone";
    public const string AreaMap = "Detector.Area.Map";
    public const string AreaGap = "Detector.Area.Gap";
    public const string DebyeRing = "Detector.Area.Ring";
    public const string CurrentRing = "Detector.Area.CurrentRing";
    public const string BeamCenter = "Detector.Area.BeamCenter";

    /// <summary>
    /// These two break the local grouping: ScatteringVector belongs to Goniometer and
    /// DetectorWindow to Detector.
    /// </summary>
    public const string ScatteringVector = "Goniometer.ScatteringVector";
    public const string DetectorWindow = "Detector.Window";
}
