/*
 * Rebuilds a diffractometer setup from the objects of an FPA export, starting from a
 * caller-supplied template and replacing only the settings that each recognised object carries.
 * Recover skips comment entries and hands the rest, in order, to one Reader. The Reader holds the
 * changing setup and two lists: the settings it set, and the reasons for what it could not map.
 * Each object is checked against ImportableClasses, its parameters are named through
 * FpaObjectCatalog by their count, and a per-class handler turns lengths given over the radius
 * back into millimetres. Handlers read the setup as earlier objects left it, so the order of the
 * objects matters.
 */
using BaseLibrary.Math;

namespace Pelrenia.Diffractometer;
using Math = System.Math;

/// <summary>The diffractometer setting recovered from an FPA export.</summary>
public static class FpaImport
{
    /// <summary>Recovers the diffractometer setting from the objects of an FPA export.</summary>
    public static FpaImportResult Recover(IReadOnlyList<FpaExportEntry> objects, double radiusMm, DiffractometerSetup template)
    {
        ArgumentNullException.ThrowIfNull(objects);
        ArgumentNullException.ThrowIfNull(template);
        // The negated comparison also rejects NaN, because every comparison with NaN is false;
        // infinity is rejected separately.
        if (!(radiusMm > 0) || double.IsInfinity(radiusMm))
            throw new ArgumentOutOfRangeException(nameof(radiusMm), radiusMm, "The radius must be greater than zero.");

        // A single Reader serves every entry, so a later object sees and can overwrite what an
        // earlier one applied; two TargetWidth objects leave the last width.
        var reader = new Reader(radiusMm, template);
        foreach (var entry in objects)
            if (!entry.IsComment)
                reader.Read(entry);

        // The result carries the reader's own lists, in the order the settings and losses were
        // met.
        return new FpaImportResult(reader.Setup, reader.Recovered, reader.NotRecoverable);
    }

    /// <summary>The classes the reader recognises, under their FPA names.</summary>
    public static IReadOnlyList<string> ImportableClasses { get; } =
        ["TargetWidth", "TubeTails", "EquatorialDivergence", "LPSDContinuousScan", "LPSDDefocusing",
         "ReceivingSlitWidth", "AxialDivergence", "AxialDivergenceFull", "Transparency", "Tilt", "Defocusing", "Capillary"];

    /// <summary>Walks the objects and recovers what can lie in the template.</summary>
    private sealed class Reader
    {
        /// <summary>
        /// The radius in millimetres, used to turn the FPA's lengths over the radius back into
        /// millimetres.
        /// </summary>
        private readonly double _radius;

        public Reader(double radius, DiffractometerSetup template)
        {
            _radius = radius;
            // Every change builds a new record with a with-expression, so the template instance
            // passed in is itself left unchanged.
            Setup = template;
        }

        public DiffractometerSetup Setup { get; private set; }
        public List<string> Recovered { get; } = [];
        public List<string> NotRecoverable { get; } = [];

        public void Read(FpaExportEntry entry)
        {
            var name = entry.ObjectClass;
            // Matching ignores case; Canonical later maps the name to the list's spelling so that
            // the switch cases match.
            if (!ImportableClasses.Contains(name, StringComparer.OrdinalIgnoreCase))
            {
                Lost(name + ": not an object the diffractometer exports.");
                return;
            }

            // Values has already recorded why it returned null, so the entry is dropped without a
            // second message.
            var values = Values(entry);
            if (values is null)
                return;

            // Each of the twelve names in ImportableClasses has a case here, so no default branch
            // is reached.
            switch (Canonical(name))
            {
                case "TargetWidth":
                    SourceWidth(values["wtar"]);
                    break;
                case "TubeTails":
                    TubeTails(values);
                    break;
                case "EquatorialDivergence":
                    EquatorialDivergence(values);
                    break;
                case "LPSDContinuousScan":
                    Lpsd(values, LinearDetectorScanMode.ContinuousScan);
                    break;
                case "LPSDDefocusing":
                    Lpsd(values, LinearDetectorScanMode.StepScan);
                    break;
                case "ReceivingSlitWidth":
                    ReceivingSlitWidth(values["wslitrec"]);
                    break;
                case "AxialDivergence":
                    // The values are still parsed first, so an AxialDivergence with an unknown
                    // parameter count is reported by Values instead.
                    Lost("AxialDivergence lAxial: the illuminated sample width depends on the beam, the mask and the Soller slits, and is not a setting.");
                    break;
                case "AxialDivergenceFull":
                    AxialDivergenceFull(values);
                    break;
                case "Transparency":
                    Transparency(values);
                    break;
                case "Tilt":
                    Tilt(values["delt"]);
                    break;
                case "Defocusing":
                    Lost("Defocusing delR: it gives |R1 - R2| times the slit aperture over R2, and the FPA model has one radius.");
                    break;
                case "Capillary":
                    Capillary(values);
                    break;
            }
        }

        /// <summary>TargetWidth wtar: the width of the focus that FPA projects on the X' axis.</summary>
        private void SourceWidth(double ratio)
        {
            if (Setup.Source is not TubeSource tube)
            {
                Lost("TargetWidth: the source of the template is not a tube.");
                return;
            }

            // For example, wtar 0.0005 on a 240 mm radius gives an apparent width of 0.12 mm.
            var apparent = ratio * _radius;
            // On a line focus the apparent width is divided by sin(take-off): 0.12 mm at 6 degrees
            // gives about 1.148 mm. A point focus keeps the value as read.
            Setup = Setup with { Source = tube with { FocusWidthMm = RealFocusWidth(tube, apparent) } };
            Recovered.Add("Source.FocusWidth");
        }

        /// <summary>TubeTails: the width followed by the two tail lengths and the tail height, every length over the radius.</summary>
        private void TubeTails(IReadOnlyDictionary<string, double> values)
        {
            SourceWidth(values["sourcewidth"]);
            // SourceWidth has already recorded the loss when the source is not a tube, so this
            // returns without a second message.
            if (Setup.Source is not TubeSource tube)
                return;

            // The two tail lengths are scaled by the radius, while tailheight is stored as read.
            var tails = new TubeTailsInput(values["lefttail"] * _radius, values["righttail"] * _radius, values["tailheight"]);
            Setup = Setup with { Source = tube with { Tails = tails } };
            Recovered.Add("Source.TubeTails");
        }

        /// <summary>EquatorialDivergence alphadiv (deg) and lsample.</summary>
        private void EquatorialDivergence(IReadOnlyDictionary<string, double> values)
        {
            Aperture(values["alphadiv"]);
            SampleLength(values);
        }

        /// <summary>LPSDContinuousScan (viewangle is the chord) and LPSDDefocusing (viewangle is the arc).</summary>
        private void Lpsd(IReadOnlyDictionary<string, double> values, LinearDetectorScanMode mode)
        {
            Aperture(values["alphadiv"]);
            SampleLength(values);

            if (Setup.Detector is not LinearDetector detector)
            {
                Lost((mode == LinearDetectorScanMode.ContinuousScan ? "LPSDContinuousScan" : "LPSDDefocusing") + " viewangle: the detector of the template is not a 1D detector.");
                return;
            }

            // The view angle is read in degrees. At 2.5 degrees on a 240 mm radius, the chord
            // 2R·tan(a/2) gives about 10.474 mm and the arc a·R gives about 10.472 mm.
            var angle = MathMethods.Radians(values["viewangle"]);
            var window = mode == LinearDetectorScanMode.ContinuousScan
                ? 2 * _radius * Math.Tan(angle / 2)
                : angle * _radius;

            detector = detector with { UsedWindowMm = window, ScanMode = mode };
            // innerangle exists only in some forms of the class; it is stored in degrees without
            // conversion.
            if (values.TryGetValue("innerangle", out var innerDeg))
                detector = detector with { MaskedInnerAngleDeg = innerDeg };

            Setup = Setup with { Detector = detector };
            Recovered.Add("Detector.Window");
            Recovered.Add("Detector.ScanMode");
            if (values.ContainsKey("innerangle")) Recovered.Add("Detector.MaskedInnerAngle");
        }

        /// <summary>The divergence slit aperture, given where it lies on the fixed mask.</summary>
        private void Aperture(double alpha)
        {
            var antiScatter = Setup.IncidentOptics.AntiScatterSlit;

            // When the template's anti-scatter slit is what limits a fixed divergence slit, and
            // alphadiv equals that effective aperture within a relative 1e-6 (5e-7 degrees at 0.5
            // degrees), the template slit already explains the value and stays as it is.
            if (Setup.IncidentOptics.DivergenceSlit is FixedDivergenceSlit fixedSlit)
            {
                var effective = EffectiveIncidentAperture.Resolve(
                    fixedSlit.ApertureDeg, fixedSlit.DistanceToAxisMm, antiScatter);
                if (effective.LimitedByAntiScatter
                    && Math.Abs(alpha - effective.ApertureDeg) <= 1e-6 * effective.ApertureDeg)
                {
                    AddOnce("IncidentOptics.DivergenceAperture");
                    return;
                }
            }

            // The loss is only noted; the divergence slit is still set to alpha below, even though
            // the anti-scatter slit still limits the beam.
            if (antiScatter is not null && antiScatter.ApertureDeg < alpha)
                Lost($"alphadiv: the incident anti-scatter slit of the template ({FpaExportBuilder.Number(antiScatter.ApertureDeg)} deg) is narrower than {FpaExportBuilder.Number(alpha)} deg and limits the beam.");

            // The template's slit distance is kept, or the default of a new FixedDivergenceSlit
            // when the template has none; any slit type becomes a fixed slit.
            var distance = Setup.IncidentOptics.DivergenceSlit?.DistanceToAxisMm ?? new FixedDivergenceSlit().DistanceToAxisMm;
            Setup = Setup with
            {
                IncidentOptics = Setup.IncidentOptics with
                {
                    DivergenceSlit = new FixedDivergenceSlit { ApertureDeg = alpha, DistanceToAxisMm = distance }
                }
            };
            // AddOnce is needed because EquatorialDivergence and both LPSD classes call Aperture,
            // and a file may hold several of them.
            AddOnce("IncidentOptics.DivergenceAperture");
        }

        /// <summary>lsample: the sample length along the beam.</summary>
        private void SampleLength(IReadOnlyDictionary<string, double> values)
        {
            // lsample is optional; when it is absent the sample is left untouched and nothing is
            // recorded.
            if (!values.TryGetValue("lsample", out var dimensionless))
                return;

            if (Setup.Sample is not FlatSample flat)
            {
                Lost("lsample: the sample of the template is not a flat reflection sample.");
                return;
            }

            // A circular sample takes the length as its diameter, and any other shape takes it as
            // its length.
            var millimetres = dimensionless * _radius;
            Setup = Setup with
            {
                Sample = flat.Shape == FlatSampleShape.Circular
                    ? flat with { DiameterMm = millimetres }
                    : flat with { LengthMm = millimetres }
            };
            AddOnce("Sample.Length");
        }

        /// <summary>ReceivingSlitWidth wslitrec: the receiving slit of a 1D detector, or the slit in front of a point detector.</summary>
        private void ReceivingSlitWidth(double ratio)
        {
            var millimetres = ratio * _radius;

            switch (Setup.Detector)
            {
                case LinearDetector detector:
                    // On a 1D detector the width becomes the channel pitch, and ChannelCount is
                    // cleared so that it does not contradict the new pitch.
                    Setup = Setup with { Detector = detector with { ChannelPitchMm = millimetres, ChannelCount = null } };
                    Recovered.Add("Detector.ChannelPitch");
                    break;
                case PointDetector:
                    Setup = Setup with
                    {
                        DiffractedOptics = Setup.DiffractedOptics with
                        {
                            ReceivingSlit = (Setup.DiffractedOptics.ReceivingSlit ?? new ReceivingSlit()) with { WidthMm = millimetres }
                        }
                    };
                    Recovered.Add("DiffractedOptics.ReceivingSlitWidth");
                    break;
                default:
                    Lost("ReceivingSlitWidth: the detector of the template has no receiving slit.");
                    break;
            }
        }

        /// <summary>AxialDivergenceFull: ls is not a setting, but lr and the two Soller slits are.</summary>
        private void AxialDivergenceFull(IReadOnlyDictionary<string, double> values)
        {
            // A source that is neither a tube nor a synchrotron is skipped with no loss recorded.
            SourceAxialLength(values["lx"] * _radius);
            Lost("AxialDivergenceFull ls: the illuminated sample width depends on the beam, the mask and the Soller slits, and is not a setting.");

            ReceiverAxialLength(values["lr"] * _radius);

            // Both Soller slits are set in one step. When the template lacks one, Soller records
            // the loss and returns null, which leaves that side without a slit.
            Setup = Setup with
            {
                IncidentOptics = Setup.IncidentOptics with
                {
                    Soller = Soller(Setup.IncidentOptics.Soller, values["alphaI"], "alphaI", "incident", "IncidentOptics.Soller")
                },
                DiffractedOptics = Setup.DiffractedOptics with
                {
                    Soller = Soller(Setup.DiffractedOptics.Soller, values["alphaD"], "alphaD", "diffracted", "DiffractedOptics.Soller")
                }
            };
        }

        /// <summary>One Soller slit of AxialDivergenceFull: the aperture is given, and the spacing and length the template carries are not.</summary>
        private SollerSlit? Soller(SollerSlit? current, double aperture, string identifier, string side, string field)
        {
            if (current is null)
            {
                Lost($"AxialDivergenceFull {identifier}: the template has no {side} Soller slit, and without one the export writes the recommended aperture.");
                return null;
            }

            Recovered.Add(field);
            // Spacing and length are cleared, so that the aperture alone defines the slit.
            return current with { ApertureDeg = aperture, SpacingMm = null, LengthMm = null };
        }

        /// <summary>lx is divided by sin(theta) on a point focus, the way the source writes the axial focus.</summary>
        private void SourceAxialLength(double axialMm)
        {
            if (Setup.Source is TubeSource tube)
            {
                // On a point focus the axial length is divided by sin(take-off), mirroring
                // RealFocusWidth, which divides on a line focus instead.
                var lengthMm = tube.Focus == FocusShape.Point
                    ? axialMm / Math.Sin(MathMethods.Radians(tube.TakeOffAngleDeg))
                    : axialMm;
                Setup = Setup with { Source = tube with { FocusLengthMm = lengthMm } };
            }
            else if (Setup.Source is SynchrotronSource synchrotron)
            {
                // With a horizontal diffraction plane the axial direction is vertical, so lx sets
                // the vertical beam size; otherwise it sets the horizontal size.
                Setup = Setup with
                {
                    Source = synchrotron.DiffractionPlane == DiffractionPlane.Horizontal
                        ? synchrotron with { BeamVerticalMm = axialMm }
                        : synchrotron with { BeamHorizontalMm = axialMm }
                };
            }
            else return;

            Recovered.Add("Source.AxialLength");
        }

        /// <summary>lr: the receiver length along the beam, seen by the receiving slit of a point detector or by the 1D detector.</summary>
        private void ReceiverAxialLength(double lengthMm)
        {
            if (Setup.Detector is LinearDetector detector)
                Setup = Setup with { Detector = detector with { AxialHeightMm = lengthMm } };
            else if (Setup.Detector is PointDetector)
                Setup = Setup with
                {
                    DiffractedOptics = Setup.DiffractedOptics with
                    {
                        ReceivingSlit = (Setup.DiffractedOptics.ReceivingSlit ?? new ReceivingSlit()) with { AxialLengthMm = lengthMm }
                    }
                };
            else
            {
                Lost("AxialDivergenceFull lr: on an area detector the receiver length is the extent of the Debye ring arc, not a setting.");
                return;
            }

            Recovered.Add("Detection.ReceiverAxialLength");
        }

        /// <summary>Transparency: linear mu per millimetre, over mu*t; the FPA thickness is the sample keyword.</summary>
        private void Transparency(IReadOnlyDictionary<string, double> values)
        {
            if (Setup.Sample is not FlatSample flat)
            {
                Lost("Transparency: the sample of the template is not a flat reflection sample.");
                return;
            }

            // With a thickness parameter, mu is taken as per millimetre. Without one, it is
            // divided by the radius: 24 on 240 mm gives 0.1 per mm.
            var overThickness = values.ContainsKey("thickness");
            var mu = overThickness ? values["mu"] : values["mu"] / _radius;

            // Mass attenuation and density are cleared, so that the linear mu alone sets the
            // attenuation.
            flat = flat with { MuPerMm = mu, MassAttenuationCm2PerG = null, DensityGPerCm3 = null };
            if (overThickness)
                flat = flat with { ThicknessMm = values["thickness"] };

            Setup = Setup with { Sample = flat };
            Recovered.Add("Sample.Attenuation");
            if (overThickness) Recovered.Add("Sample.Thickness");
        }

        /// <summary>Tilt delt is tan(delta)*lsample with lsample over the radius; the object does not say whether the plane is tilted one way or the other, so the sign is not recovered.</summary>
        private void Tilt(double ratio)
        {
            if (Setup.Sample is not FlatSample flat)
            {
                Lost("Tilt: the sample of the template is not a flat reflection sample.");
                return;
            }

            // The tilt is atan(delt·R / equatorial extent). For example, delt 0.0001 on 240 mm
            // gives 0.024 mm, and over a 20 mm extent that is about 0.0688 degrees.
            var magnitude = MathMethods.Degrees(Math.Atan(ratio * _radius / flat.EquatorialExtentMm));
            // The sign comes from the template: a negative template tilt gives a negative angle,
            // while zero or positive gives a positive one.
            Setup = Setup with { Sample = flat with { TiltDeg = flat.TiltDeg < 0 ? -magnitude : magnitude } };
            Recovered.Add("Sample.Tilt");
            // The sign loss is recorded every time, alongside the recovered tilt.
            Lost("Tilt delt: the object has no sign; the sign of the template tilt is kept.");
        }

        /// <summary>Capillary mur is mu*R; the two displacements are angles in degrees on the radius.</summary>
        private void Capillary(IReadOnlyDictionary<string, double> values)
        {
            if (Setup.Sample is not CapillarySample capillary)
            {
                Lost("Capillary: the sample of the template is not a capillary.");
                return;
            }

            // mur is divided by the capillary radius: mur 1.5 with a 0.5 mm diameter gives 6 per
            // mm.
            capillary = capillary with { MuPerMm = values["mur"] / (capillary.DiameterMm / 2), MassAttenuationCm2PerG = null, DensityGPerCm3 = null };
            Recovered.Add("Sample.Attenuation");

            // dispv is read only when displ is present; each is converted from degrees to an arc
            // on the radius, so 0.01 degrees on 240 mm gives about 0.042 mm.
            if (values.TryGetValue("displ", out var along))
            {
                capillary = capillary with
                {
                    DisplacementAlongBeamMm = MathMethods.Radians(along) * _radius,
                    DisplacementAcrossBeamMm = MathMethods.Radians(values["dispv"]) * _radius
                };
                Recovered.Add("Sample.CapillaryDisplacement");
            }

            Setup = Setup with { Sample = capillary };
        }

        /// <summary>The parameters of an entry, by name; null when the form of the class is not the one this reader expects.</summary>
        private Dictionary<string, double>? Values(FpaExportEntry entry)
        {
            var objectClass = entry.ObjectClass;

            IReadOnlyList<string> identifiers;
            try
            {
                // The three-parameter Capillary form is named here directly rather than through
                // the catalog.
                identifiers = Canonical(objectClass) == "Capillary" && entry.Parameters.Count == 3
                    ? ["mur", "displ", "dispv"]
                    : FpaObjectCatalog.Identifiers(objectClass, entry.Parameters.Count);
            }
            catch (InvalidOperationException)
            {
                // The catalog throws InvalidOperationException both for an unknown class and for a
                // count it has no form for; either way the entry is dropped.
                Lost($"{objectClass}: the engine has no form with {entry.Parameters.Count} parameters.");
                return null;
            }

            // Keys ignore case, so the handlers' lookups need not match the catalog's spelling.
            var values = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            for (var i = 0; i < identifiers.Count; i++)
            {
                var value = entry.Parameters[i].Value;
                // A single non-finite value, such as NaN or infinity, rejects the whole object,
                // including the values already read.
                if (!double.IsFinite(value))
                {
                    Lost($"{objectClass} {identifiers[i]}: '{entry.Parameters[i].Text}' is not a number.");
                    return null;
                }
                values[identifiers[i]] = value;
            }
            return values;
        }

        /// <summary>The name a class is matched under in <see cref="ImportableClasses"/>.</summary>
        private static string Canonical(string objectClass) =>
            ImportableClasses.First(name => string.Equals(name, objectClass, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// The width on the X' axis is the real width foreshortened by sin(take-off) on a line
        /// focus, so dividing restores it; a point focus is taken as seen.
        /// </summary>
        private static double RealFocusWidth(TubeSource tube, double apparentMm) =>
            tube.Focus == FocusShape.Point
                ? apparentMm
                : apparentMm / Math.Sin(MathMethods.Radians(tube.TakeOffAngleDeg));

        /// <summary>
        /// Keeps a setting from being listed twice when more than one object sets it.
        /// </summary>
        private void AddOnce(string field)
        {
            if (!Recovered.Contains(field))
                Recovered.Add(field);
        }

        /// <summary>
        /// Each reason is appended in the order the objects are read.
        /// </summary>
        private void Lost(string reason) => NotRecoverable.Add(reason);
    }
}

/// <summary>The diffractometer setting recovered from an FPA export.</summary>
/// <param name="Setup">The template with every recovered setting applied.</param>
/// <param name="Recovered">What was read back, named by the setting it sets.</param>
/// <param name="NotRecoverable">What the objects carry and the diffractometer has no setting for.</param>
public sealed record FpaImportResult(
    DiffractometerSetup Setup,
    IReadOnlyList<string> Recovered,
    IReadOnlyList<string> NotRecoverable);
