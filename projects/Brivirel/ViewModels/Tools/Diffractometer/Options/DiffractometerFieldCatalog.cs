/*
 * Builds the editable settings forms of the diffractometer tool from one static table of field
 * descriptions. Each entry pairs a scope with a short name, a dotted key path, a label, a unit, a
 * lower and upper bound, a help text and a reader lambda that picks one value out of a
 * DiffractometerOptionsState. The Soller and Monochromator helpers produce the repeated groups for
 * the incident and diffracted paths, and the table splices them in with the spread operator.
 * Create filters the table by scope and turns the matching entries into a keyed FormFieldSet.
 * Three standalone builders make the import, export and drawing fields that are not part of the
 * table.
 */
using BaseLibrary.Numbers;
using Brivirel.ViewModels.Base.Forms;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

/// <summary>
/// Per-scope catalogue of the plain scalar settings of the working diffractometer.
/// One field per part; a scope collects the fields of the components of its own
/// optic path. A new field is one more entry.
/// </summary>
internal static class DiffractometerFieldCatalog
{
    /// <summary>
    /// Unit strings passed as the unit argument of the field constructors. Dimensionless values
    /// such as intensity ratios, bandwidths and fractions pass an empty string instead of one of
    /// these. Because they are compile-time constants, the static Fields initializer can use them
    /// regardless of declaration order.
    /// </summary>
    private const string Mm = "mm";
    /// <summary>
    /// The degree sign is the unit of every angle in the table, including apertures, divergences,
    /// acceptances and the 2θ values of the goniometer and the scan.
    /// </summary>
    private const string Deg = "°";
    /// <summary>
    /// The ångström symbol marks wavelengths and d-spacings: the Kα and Kβ lines, the synchrotron
    /// wavelength and the crystal d-spacing written by the Monochromator helper.
    /// </summary>
    private const string Angstrom = "Å";
    /// <summary>
    /// Reciprocal millimetres are the unit of the linear attenuation coefficients μ of the filter
    /// foils, the sample and the detector sensor. Each of these has an upper bound of 100000 and a
    /// lower bound of 0.
    /// </summary>
    private const string PerMm = "1/mm";

    /// <summary>
    /// The single catalogue.
    /// </summary>
    public static IReadOnlyList<DiffractometerField> All => Fields;

    /// <summary>
    /// The editable fields of one scope, keyed by the field name.
    /// </summary>
    public static FormFieldSet Create(DiffractometerFieldScope scope)
    {
        // One new options state is made per call and handed to the CreateState of every matching
        // field, so all fields of one returned set read their starting values through the same
        // instance. Two calls, even for the same scope, each build their own state, so two sets
        // share no state object.
        DiffractometerOptionsState state = new DiffractometerOptionsState();
        // The set is keyed by the short field name, not by the dotted key path. Names therefore
        // have to be unique within one scope, but they may repeat across scopes. For example,
        // DistanceToAxisMm comes from both the Soller and the Monochromator helpers, and
        // FilterThicknessMm is used on both the incident and the diffracted side, each time under
        // a different scope.
        FormFieldSet set = new FormFieldSet();
        // A linear pass over the whole table on every call, so the entries are added in the order
        // they appear in Fields. For example, Create(DiffractometerFieldScope.Scan) adds StartDeg,
        // EndDeg and StepDeg in that order.
        foreach (DiffractometerField field in Fields)
        {
            // Only an exact scope match is taken. A scope with no entries in the table gives an
            // empty set rather than an error. The Source scope holds both the tube-line fields and
            // the synchrotron-beam fields, so its set contains both groups. TubeRelativeBandwidth
            // and SynchrotronRelativeBandwidth share the key path Source.RelativeBandwidth but
            // have distinct names, so both can be added to that one set.
            if (field.Scope == scope)
                set.Add(field.Name, field.CreateState(state));
        }
        // The returned set belongs to the caller; nothing in this class keeps a reference to it or
        // to the state built above.
        return set;
    }

    /// <summary>
    /// The goniometer radius the objects of a file were written for.
    /// </summary>
    public static FormFieldState ImportRadius(double defaultRadiusMm) =>
        new FormFieldState("ImportRadiusMm", "Radius", Mm,
            0.001m, 10000m, "The goniometer radius the FPA objects were written for: their ratios are lengths over it.", defaultRadiusMm);

    /// <summary>
    /// The scale of the exported raster, relative to the screen drawing.
    /// </summary>
    public static FormFieldState ExportScale(double defaultScale) =>
        new FormFieldState("ExportScale", "PNG scale", "",
            1m, 8m, "Pixels of the image per pixel of the drawing on screen.", defaultScale);

    /// <summary>
    /// The exaggeration of the small angles of the drawing.
    /// </summary>
    public static FormFieldState AngleFactor() =>
        new FormFieldState("AngleFactor", "Angle factor", "",
            1m, 50m, "Exaggeration of the small angles in the drawing.", 5);

    /// <summary>
    /// Builds the four Soller fields for one path. The same short names are used on both paths, and
    /// the scope, key prefix and label prefix tell them apart. The read delegate selects the Soller
    /// options of that path, and each field composes it with a property access. For example, the
    /// incident call with key "IncidentOptics.Soller" and label "Incident Soller" yields name
    /// ApertureDeg, key path IncidentOptics.Soller.ApertureDeg, label "Incident Soller aperture",
    /// bounds 0 to 90 degrees and reader s =&gt; s.IncidentOptics.Soller.ApertureDeg.
    /// </summary>
    private static DiffractometerField[] Soller(DiffractometerFieldScope scope,
        string key, string label, Func<DiffractometerOptionsState, SollerOptions> read) =>
    [
        new DiffractometerField(scope, "ApertureDeg", key + ".ApertureDeg",
            label + " aperture", Deg, 0m, 90m, "Axial divergence accepted by the Soller slits.",
            s => read(s).ApertureDeg),
        new DiffractometerField(scope, "SpacingMm", key + ".SpacingMm",
            label + " blade spacing", Mm, 0m, 100m, "Gap between neighbouring blades.",
            s => read(s).SpacingMm),
        new DiffractometerField(scope, "LengthMm", key + ".LengthMm",
            label + " blade length", Mm, 0m, 1000m, "Length of the blades.",
            s => read(s).LengthMm),
        new DiffractometerField(scope, "DistanceToAxisMm", key + ".DistanceToAxisMm",
            label + " distance", Mm, 0m, 10000m, "Distance from the Soller slits to the axis.",
            s => read(s).DistanceToAxisMm),
    ];

    /// <summary>
    /// Builds the three monochromator-crystal fields for one path, in the same way as Soller: the
    /// short names stay fixed and the key and label are prefixed. The diffracted call yields, for
    /// example, key path DiffractedOptics.Monochromator.TwoThetaDeg with label "Diffracted
    /// monochromator 2θ" and bounds 0 to 180 degrees. A further crystal setting would be one more
    /// element here and would appear on both paths at once.
    /// </summary>
    private static DiffractometerField[] Monochromator(DiffractometerFieldScope scope,
        string key, string label, Func<DiffractometerOptionsState, MonochromatorOptions> read) =>
    [
        new DiffractometerField(scope, "DSpacingA", key + ".DSpacingA",
            label + " d-spacing", Angstrom, 0m, 100m, "Spacing of the reflecting planes of the crystal.",
            s => read(s).DSpacingA),
        new DiffractometerField(scope, "TwoThetaDeg", key + ".TwoThetaDeg",
            label + " 2θ", Deg, 0m, 180m, "Bragg angle 2θ of the monochromator crystal.",
            s => read(s).TwoThetaDeg),
        new DiffractometerField(scope, "DistanceToAxisMm", key + ".DistanceToAxisMm",
            label + " distance", Mm, 0m, 10000m, "Distance from the monochromator crystal to the axis.",
            s => read(s).DistanceToAxisMm),
    ];

    /// <summary>
    /// The single table behind All and Create. Arguments follow the order scope, short name, key
    /// path, label, unit, lower bound, upper bound, help text and reader. Almost every lower bound
    /// is 0. The exceptions are HeightDisplacementMm (−100 to 100) and TiltDeg (−90 to 90), which
    /// take signed offsets, and ChannelCount, which starts at 1. Two key paths carry no component
    /// prefix: TwoThetaDeg under Goniometer and PenetrationFraction under Sample. The four spread
    /// lines add eight Soller and six monochromator entries under their own scopes, separate from
    /// the IncidentOptics and DiffractedOptics scopes.
    /// </summary>
    private static readonly DiffractometerField[] Fields =
    [
        // Goniometer: the circle the source and the receiving side travel on.
        new DiffractometerField(DiffractometerFieldScope.Goniometer, "PrimaryRadiusMm", "Goniometer.PrimaryRadiusMm",
            "Primary radius R1", Mm, 0m, 10000m, "Distance from the goniometer axis to the source focus.",
            s => s.Goniometer.PrimaryRadiusMm),
        new DiffractometerField(DiffractometerFieldScope.Goniometer, "SecondaryRadiusMm", "Goniometer.SecondaryRadiusMm",
            "Secondary radius R2", Mm, 0m, 10000m, "Distance from the goniometer axis to the receiving side, when it differs from R1.",
            s => s.Goniometer.SecondaryRadiusMm),
        new DiffractometerField(DiffractometerFieldScope.Goniometer, "FixedOmegaDeg", "Goniometer.FixedOmegaDeg",
            "Fixed incidence ω", Deg, 0m, 180m, "Incidence angle held fixed during the scan.",
            s => s.Goniometer.FixedOmegaDeg),
        new DiffractometerField(DiffractometerFieldScope.Goniometer, "TwoThetaDeg", "TwoThetaDeg",
            "Shown 2θ", Deg, 0m, 180m, "Diffraction angle drawn in the figures.",
            s => s.Goniometer.TwoThetaDeg),

        // Scan range.
        new DiffractometerField(DiffractometerFieldScope.Scan, "StartDeg", "Scan.StartDeg",
            "Start 2θ", Deg, 0m, 180m, "First angle of the scan.",
            s => s.Scan.StartDeg),
        new DiffractometerField(DiffractometerFieldScope.Scan, "EndDeg", "Scan.EndDeg",
            "End 2θ", Deg, 0m, 180m, "Last angle of the scan.",
            s => s.Scan.EndDeg),
        new DiffractometerField(DiffractometerFieldScope.Scan, "StepDeg", "Scan.StepDeg",
            "Step", Deg, 0m, 180m, "Angular step between points.",
            s => s.Scan.StepDeg),

        // Source.
        new DiffractometerField(DiffractometerFieldScope.Source, "FocusWidthMm", "Source.FocusWidthMm",
            "Focus width", Mm, 0m, 100m, "Width of the tube focus seen in the equatorial plane.",
            s => s.Source.FocusWidthMm),
        new DiffractometerField(DiffractometerFieldScope.Source, "FocusLengthMm", "Source.FocusLengthMm",
            "Focus length", Mm, 0m, 100m, "Length of the focus along the axis.",
            s => s.Source.FocusLengthMm),
        new DiffractometerField(DiffractometerFieldScope.Source, "TakeOffAngleDeg", "Source.TakeOffAngleDeg",
            "Take-off angle", Deg, 0m, 90m, "Angle between the anode surface and the beam.",
            s => s.Source.TakeOffAngleDeg),
        new DiffractometerField(DiffractometerFieldScope.Source, "KAlpha1A", "Source.ManualWavelengths.KAlpha1A",
            "Kα1", Angstrom, 0m, 100m, "Main emission line.",
            s => s.Source.KAlpha1A),
        new DiffractometerField(DiffractometerFieldScope.Source, "KAlpha2A", "Source.ManualWavelengths.KAlpha2A",
            "Kα2", Angstrom, 0m, 100m, "Second line of the doublet.",
            s => s.Source.KAlpha2A),
        new DiffractometerField(DiffractometerFieldScope.Source, "KAlpha2Ratio", "Source.ManualWavelengths.KAlpha2Ratio",
            "Kα2 / Kα1 intensity", "", 0m, 10m, "Intensity of Kα2 relative to Kα1.",
            s => s.Source.KAlpha2Ratio),
        new DiffractometerField(DiffractometerFieldScope.Source, "KBetaA", "Source.ManualWavelengths.KBetaA",
            "Kβ", Angstrom, 0m, 100m, "K-beta line.",
            s => s.Source.KBetaA),
        new DiffractometerField(DiffractometerFieldScope.Source, "KBetaRatio", "Source.ManualWavelengths.KBetaRatio",
            "Kβ / Kα1 intensity", "", 0m, 10m, "Intensity of Kβ relative to Kα1.",
            s => s.Source.KBetaRatio),
        new DiffractometerField(DiffractometerFieldScope.Source, "TubeRelativeBandwidth", "Source.RelativeBandwidth",
            "Bandwidth Δλ/λ", "", 0m, 1m, "Relative width of each emission line.",
            s => s.Source.TubeRelativeBandwidth),
        new DiffractometerField(DiffractometerFieldScope.Source, "LeftTailMm", "Source.Tails.LeftTailMm",
            "Left tail", Mm, 0m, 100m, "Extent of the focus tail on the low-angle side.",
            s => s.Source.LeftTailMm),
        new DiffractometerField(DiffractometerFieldScope.Source, "RightTailMm", "Source.Tails.RightTailMm",
            "Right tail", Mm, 0m, 100m, "Extent of the focus tail on the high-angle side.",
            s => s.Source.RightTailMm),
        new DiffractometerField(DiffractometerFieldScope.Source, "TailRelativeHeight", "Source.Tails.RelativeHeight",
            "Tail relative height", "", 0m, 10m, "Tail height relative to the focus peak.",
            s => s.Source.TailRelativeHeight),
        new DiffractometerField(DiffractometerFieldScope.Source, "EnergyKeV", "Source.EnergyKeV",
            "Energy", "keV", 0m, 1000m, "Photon energy of the synchrotron beam.",
            s => s.Source.EnergyKeV),
        new DiffractometerField(DiffractometerFieldScope.Source, "WavelengthA", "Source.WavelengthA",
            "Wavelength", Angstrom, 0m, 100m, "Wavelength of the synchrotron beam.",
            s => s.Source.WavelengthA),
        new DiffractometerField(DiffractometerFieldScope.Source, "BeamHorizontalMm", "Source.BeamHorizontalMm",
            "Beam size, horizontal", Mm, 0m, 1000m, "Horizontal beam size at the sample.",
            s => s.Source.BeamHorizontalMm),
        new DiffractometerField(DiffractometerFieldScope.Source, "BeamVerticalMm", "Source.BeamVerticalMm",
            "Beam size, vertical", Mm, 0m, 1000m, "Vertical beam size at the sample.",
            s => s.Source.BeamVerticalMm),
        new DiffractometerField(DiffractometerFieldScope.Source, "DivergenceHorizontalDeg", "Source.DivergenceHorizontalDeg",
            "Divergence, horizontal", Deg, 0m, 90m, "Horizontal beam divergence.",
            s => s.Source.DivergenceHorizontalDeg),
        new DiffractometerField(DiffractometerFieldScope.Source, "DivergenceVerticalDeg", "Source.DivergenceVerticalDeg",
            "Divergence, vertical", Deg, 0m, 90m, "Vertical beam divergence.",
            s => s.Source.DivergenceVerticalDeg),
        new DiffractometerField(DiffractometerFieldScope.Source, "SynchrotronRelativeBandwidth", "Source.RelativeBandwidth",
            "Bandwidth Δλ/λ", "", 0m, 1m, "Relative bandwidth of the monochromated beam.",
            s => s.Source.SynchrotronRelativeBandwidth),
        new DiffractometerField(DiffractometerFieldScope.Source, "LinearPolarizationFraction", "Source.LinearPolarizationFraction",
            "Linear polarization", "", 0m, 1m, "Fraction of linear polarization in the plane of the ring.",
            s => s.Source.LinearPolarizationFraction),

        // Incident path.
        new DiffractometerField(DiffractometerFieldScope.IncidentOptics, "DivergenceSlitApertureDeg", "IncidentOptics.DivergenceSlit.ApertureDeg",
            "Divergence slit aperture", Deg, 0m, 90m, "Opening of the fixed divergence slit.",
            s => s.IncidentOptics.DivergenceSlit.ApertureDeg),
        new DiffractometerField(DiffractometerFieldScope.IncidentOptics, "DivergenceSlitIlluminatedLengthMm", "IncidentOptics.DivergenceSlit.IlluminatedLengthMm",
            "Illuminated length", Mm, 0m, 10000m, "Sample length kept illuminated by the automatic slit.",
            s => s.IncidentOptics.DivergenceSlit.IlluminatedLengthMm),
        new DiffractometerField(DiffractometerFieldScope.IncidentOptics, "DivergenceSlitMaxApertureDeg", "IncidentOptics.DivergenceSlit.MaxApertureDeg",
            "Maximum aperture", Deg, 0m, 90m, "Largest opening of the automatic slit.",
            s => s.IncidentOptics.DivergenceSlit.MaxApertureDeg),
        new DiffractometerField(DiffractometerFieldScope.IncidentOptics, "DivergenceSlitReferenceFixedApertureDeg", "IncidentOptics.DivergenceSlit.ReferenceFixedApertureDeg",
            "Reference fixed aperture", Deg, 0m, 90m, "Fixed opening used to scale the intensity of the automatic slit.",
            s => s.IncidentOptics.DivergenceSlit.ReferenceFixedApertureDeg),
        new DiffractometerField(DiffractometerFieldScope.IncidentOptics, "DivergenceSlitDistanceToAxisMm", "IncidentOptics.DivergenceSlit.DistanceToAxisMm",
            "Divergence slit distance", Mm, 0m, 10000m, "Distance from the divergence slit to the goniometer axis.",
            s => s.IncidentOptics.DivergenceSlit.DistanceToAxisMm),
        new DiffractometerField(DiffractometerFieldScope.IncidentOptics, "AntiScatterSlitApertureDeg", "IncidentOptics.AntiScatterSlit.ApertureDeg",
            "Anti-scatter slit aperture", Deg, 0m, 90m, "Opening of the incident anti-scatter slit.",
            s => s.IncidentOptics.AntiScatterSlit.ApertureDeg),
        new DiffractometerField(DiffractometerFieldScope.IncidentOptics, "AntiScatterSlitDistanceToAxisMm", "IncidentOptics.AntiScatterSlit.DistanceToAxisMm",
            "Anti-scatter slit distance", Mm, 0m, 10000m, "Distance from the incident anti-scatter slit to the axis.",
            s => s.IncidentOptics.AntiScatterSlit.DistanceToAxisMm),
        new DiffractometerField(DiffractometerFieldScope.IncidentOptics, "MaskAxialWidthMm", "IncidentOptics.Mask.AxialWidthMm",
            "Mask axial width", Mm, 0m, 1000m, "Beam width along the axis after the mask.",
            s => s.IncidentOptics.Mask.AxialWidthMm),
        new DiffractometerField(DiffractometerFieldScope.IncidentOptics, "MaskDistanceToAxisMm", "IncidentOptics.Mask.DistanceToAxisMm",
            "Mask distance", Mm, 0m, 10000m, "Distance from the axial mask to the axis.",
            s => s.IncidentOptics.Mask.DistanceToAxisMm),
        new DiffractometerField(DiffractometerFieldScope.IncidentOptics, "FilterThicknessMm", "IncidentOptics.Filter.ThicknessMm",
            "Filter thickness", Mm, 0m, 100m, "Thickness of the K-beta filter foil.",
            s => s.IncidentOptics.Filter.ThicknessMm),
        new DiffractometerField(DiffractometerFieldScope.IncidentOptics, "FilterMuKAlphaPerMm", "IncidentOptics.Filter.MuKAlphaPerMm",
            "Filter μ for Kα", PerMm, 0m, 100000m, "Linear attenuation of the foil at Kα.",
            s => s.IncidentOptics.Filter.MuKAlphaPerMm),
        new DiffractometerField(DiffractometerFieldScope.IncidentOptics, "FilterMuKBetaPerMm", "IncidentOptics.Filter.MuKBetaPerMm",
            "Filter μ for Kβ", PerMm, 0m, 100000m, "Linear attenuation of the foil at Kβ.",
            s => s.IncidentOptics.Filter.MuKBetaPerMm),
        new DiffractometerField(DiffractometerFieldScope.IncidentOptics, "FilterDistanceToAxisMm", "IncidentOptics.Filter.DistanceToAxisMm",
            "Filter distance", Mm, 0m, 10000m, "Distance from the filter to the axis.",
            s => s.IncidentOptics.Filter.DistanceToAxisMm),
        new DiffractometerField(DiffractometerFieldScope.IncidentOptics, "MirrorExitWidthMm", "IncidentOptics.Mirror.ExitWidthMm",
            "Mirror exit beam width", Mm, 0m, 1000m, "Width of the parallel beam leaving the mirror.",
            s => s.IncidentOptics.Mirror.ExitWidthMm),
        new DiffractometerField(DiffractometerFieldScope.IncidentOptics, "MirrorResidualDivergenceDeg", "IncidentOptics.Mirror.ResidualDivergenceDeg",
            "Mirror residual divergence", Deg, 0m, 90m, "Divergence left after the mirror.",
            s => s.IncidentOptics.Mirror.ResidualDivergenceDeg),
        new DiffractometerField(DiffractometerFieldScope.IncidentOptics, "MirrorDistanceToAxisMm", "IncidentOptics.Mirror.DistanceToAxisMm",
            "Mirror distance", Mm, 0m, 10000m, "Distance from the mirror to the axis.",
            s => s.IncidentOptics.Mirror.DistanceToAxisMm),
        new DiffractometerField(DiffractometerFieldScope.IncidentOptics, "CollimatorDiameterMm", "IncidentOptics.Collimator.DiameterMm",
            "Collimator diameter", Mm, 0m, 1000m, "Inner diameter of the collimator.",
            s => s.IncidentOptics.Collimator.DiameterMm),
        new DiffractometerField(DiffractometerFieldScope.IncidentOptics, "CollimatorLengthMm", "IncidentOptics.Collimator.LengthMm",
            "Collimator length", Mm, 0m, 10000m, "Length of the collimator.",
            s => s.IncidentOptics.Collimator.LengthMm),
        new DiffractometerField(DiffractometerFieldScope.IncidentOptics, "CollimatorDistanceToAxisMm", "IncidentOptics.Collimator.DistanceToAxisMm",
            "Collimator distance", Mm, 0m, 10000m, "Distance from the collimator exit to the axis.",
            s => s.IncidentOptics.Collimator.DistanceToAxisMm),
        .. Soller(DiffractometerFieldScope.IncidentSoller, "IncidentOptics.Soller", "Incident Soller", s => s.IncidentOptics.Soller),
        .. Monochromator(DiffractometerFieldScope.IncidentMonochromator, "IncidentOptics.Monochromator", "Incident monochromator", s => s.IncidentOptics.Monochromator),

        // Diffracted path.
        .. Soller(DiffractometerFieldScope.DiffractedSoller, "DiffractedOptics.Soller", "Diffracted Soller", s => s.DiffractedOptics.Soller),
        .. Monochromator(DiffractometerFieldScope.DiffractedMonochromator, "DiffractedOptics.Monochromator", "Diffracted monochromator", s => s.DiffractedOptics.Monochromator),

        // Sample.
        new DiffractometerField(DiffractometerFieldScope.Sample, "LengthMm", "Sample.LengthMm",
            "Sample length", Mm, 0m, 1000m, "Sample length along the beam.",
            s => s.Sample.LengthMm),
        new DiffractometerField(DiffractometerFieldScope.Sample, "AxialWidthMm", "Sample.AxialWidthMm",
            "Sample axial width", Mm, 0m, 1000m, "Sample width along the axis.",
            s => s.Sample.AxialWidthMm),
        new DiffractometerField(DiffractometerFieldScope.Sample, "DiameterMm", "Sample.DiameterMm",
            "Sample diameter", Mm, 0m, 1000m, "Diameter of a circular sample or of the capillary.",
            s => s.Sample.DiameterMm),
        new DiffractometerField(DiffractometerFieldScope.Sample, "ThicknessMm", "Sample.ThicknessMm",
            "Sample thickness", Mm, 0m, 100m, "Thickness of the sample.",
            s => s.Sample.ThicknessMm),
        new DiffractometerField(DiffractometerFieldScope.Sample, "MuPerMm", "Sample.MuPerMm",
            "Sample μ", PerMm, 0m, 100000m, "Linear attenuation coefficient of the sample.",
            s => s.Sample.MuPerMm),
        new DiffractometerField(DiffractometerFieldScope.Sample, "MassAttenuationCm2PerG", "Sample.MassAttenuationCm2PerG",
            "Sample μ/ρ", "cm²/g", 0m, 100000m, "Mass attenuation coefficient of the sample.",
            s => s.Sample.MassAttenuationCm2PerG),
        new DiffractometerField(DiffractometerFieldScope.Sample, "DensityGPerCm3", "Sample.DensityGPerCm3",
            "Sample density", "g/cm³", 0m, 100m, "Packing density of the sample.",
            s => s.Sample.DensityGPerCm3),
        new DiffractometerField(DiffractometerFieldScope.Sample, "HeightDisplacementMm", "Sample.HeightDisplacementMm",
            "Height displacement", Mm, -100m, 100m, "Offset of the sample surface from the goniometer axis.",
            s => s.Sample.HeightDisplacementMm),
        new DiffractometerField(DiffractometerFieldScope.Sample, "TiltDeg", "Sample.TiltDeg",
            "Sample tilt", Deg, -90m, 90m, "Tilt of the sample surface.",
            s => s.Sample.TiltDeg),
        new DiffractometerField(DiffractometerFieldScope.Sample, "HolderCavityDepthMm", "Sample.HolderCavityDepthMm",
            "Holder cavity depth", Mm, 0m, 100m, "Depth of the holder cavity under the sample surface.",
            s => s.Sample.HolderCavityDepthMm),
        new DiffractometerField(DiffractometerFieldScope.Sample, "PenetrationFraction", "PenetrationFraction",
            "Penetration fraction", "", 0m, 1m, "Fraction of the beam absorbed inside the depth used in the calculation.",
            s => s.Sample.PenetrationFraction),

        // Diffracted side.
        new DiffractometerField(DiffractometerFieldScope.DiffractedOptics, "AntiScatterSlitWidthMm", "DiffractedOptics.AntiScatterSlit.WidthMm",
            "Anti-scatter slit width", Mm, 0m, 1000m, "Opening of the diffracted anti-scatter slit.",
            s => s.DiffractedOptics.AntiScatterSlit.WidthMm),
        new DiffractometerField(DiffractometerFieldScope.DiffractedOptics, "AntiScatterSlitDistanceToAxisMm", "DiffractedOptics.AntiScatterSlit.DistanceToAxisMm",
            "Anti-scatter slit distance", Mm, 0m, 10000m, "Distance from the diffracted anti-scatter slit to the axis.",
            s => s.DiffractedOptics.AntiScatterSlit.DistanceToAxisMm),
        new DiffractometerField(DiffractometerFieldScope.DiffractedOptics, "FilterThicknessMm", "DiffractedOptics.Filter.ThicknessMm",
            "Filter thickness", Mm, 0m, 100m, "Thickness of the K-beta filter foil.",
            s => s.DiffractedOptics.Filter.ThicknessMm),
        new DiffractometerField(DiffractometerFieldScope.DiffractedOptics, "FilterMuKAlphaPerMm", "DiffractedOptics.Filter.MuKAlphaPerMm",
            "Filter μ for Kα", PerMm, 0m, 100000m, "Linear attenuation of the foil at Kα.",
            s => s.DiffractedOptics.Filter.MuKAlphaPerMm),
        new DiffractometerField(DiffractometerFieldScope.DiffractedOptics, "FilterMuKBetaPerMm", "DiffractedOptics.Filter.MuKBetaPerMm",
            "Filter μ for Kβ", PerMm, 0m, 100000m, "Linear attenuation of the foil at Kβ.",
            s => s.DiffractedOptics.Filter.MuKBetaPerMm),
        new DiffractometerField(DiffractometerFieldScope.DiffractedOptics, "FilterDistanceToAxisMm", "DiffractedOptics.Filter.DistanceToAxisMm",
            "Filter distance", Mm, 0m, 10000m, "Distance from the filter to the axis.",
            s => s.DiffractedOptics.Filter.DistanceToAxisMm),
        new DiffractometerField(DiffractometerFieldScope.DiffractedOptics, "ReceivingSlitWidthMm", "DiffractedOptics.ReceivingSlit.WidthMm",
            "Receiving slit width", Mm, 0m, 100m, "Opening of the receiving slit.",
            s => s.DiffractedOptics.ReceivingSlit.WidthMm),
        new DiffractometerField(DiffractometerFieldScope.DiffractedOptics, "ReceivingSlitAxialLengthMm", "DiffractedOptics.ReceivingSlit.AxialLengthMm",
            "Receiving slit axial length", Mm, 0m, 1000m, "Length of the receiving slit along the axis.",
            s => s.DiffractedOptics.ReceivingSlit.AxialLengthMm),
        new DiffractometerField(DiffractometerFieldScope.DiffractedOptics, "AnalyzerAcceptanceDeg", "DiffractedOptics.Analyzer.AcceptanceDeg",
            "Analyzer acceptance", Deg, 0m, 90m, "Angular acceptance of the analyzer crystal.",
            s => s.DiffractedOptics.Analyzer.AcceptanceDeg),

        // Detector.
        new DiffractometerField(DiffractometerFieldScope.Detector, "ActiveLengthMm", "Detector.ActiveLengthMm",
            "Active length", Mm, 0m, 10000m, "Length of the sensitive window.",
            s => s.Detector.ActiveLengthMm),
        new DiffractometerField(DiffractometerFieldScope.Detector, "ChannelCount", "Detector.ChannelCount",
            "Channels", "", 1m, 100000m, "Number of strips in the window.",
            s => s.Detector.ChannelCount),
        new DiffractometerField(DiffractometerFieldScope.Detector, "ChannelPitchMm", "Detector.ChannelPitchMm",
            "Channel pitch", Mm, 0m, 100m, "Distance between neighbouring strips.",
            s => s.Detector.ChannelPitchMm),
        new DiffractometerField(DiffractometerFieldScope.Detector, "SensorThicknessMm", "Detector.SensorThicknessMm",
            "Sensor thickness", Mm, 0m, 100m, "Thickness of the sensor.",
            s => s.Detector.SensorThicknessMm),
        new DiffractometerField(DiffractometerFieldScope.Detector, "SensorMuPerMm", "Detector.SensorMuPerMm",
            "Sensor μ", PerMm, 0m, 100000m, "Linear attenuation of the sensor.",
            s => s.Detector.SensorMuPerMm),
        new DiffractometerField(DiffractometerFieldScope.Detector, "UsedWindowMm", "Detector.UsedWindowMm",
            "Used window", Mm, 0m, 10000m, "Part of the window that counts.",
            s => s.Detector.UsedWindowMm),
        new DiffractometerField(DiffractometerFieldScope.Detector, "MaskedInnerAngleDeg", "Detector.MaskedInnerAngleDeg",
            "Masked inner angle", Deg, 0m, 180m, "Angle masked at the inner end of the window.",
            s => s.Detector.MaskedInnerAngleDeg),
        new DiffractometerField(DiffractometerFieldScope.Detector, "AxialHeightMm", "Detector.AxialHeightMm",
            "Axial height", Mm, 0m, 10000m, "Height of the window along the axis.",
            s => s.Detector.AxialHeightMm),
    ];
}
