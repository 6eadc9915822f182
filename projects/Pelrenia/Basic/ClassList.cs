/*
 * Declares, as static data, every object class the Pelrenia language accepts. Each entry names the
 * class, the parent classes it may stand under, two Boolean arguments, and the parameter lists
 * (declarations) the class may take. Parents are given by name only, so the tree exists only
 * through matching names, and a class listed with several parents, or listed twice, may appear
 * under each of them. Classes is built once, when the type is first used, and its order matters:
 * GetClassInfo returns the first entry whose name matches ignoring case, so for Radiation it
 * yields the Experimental-level entry. GetClassInfos returns every match, trims the name and gives
 * an empty list for null or blank input, while GetClassInfo does not trim, so a padded name finds
 * nothing there.
 */
using Pelrenia.Enumerators;

namespace Pelrenia.Basic;

/// <summary>
/// The catalogue of the Pelrenia language's object classes, as the engine's objects declare them
/// (a class's properties are classes of their own under it).
/// </summary>
public static class ClassList
{
    /// <summary>
    /// Builds the (type, name, value) triple of one parameter. The value is the default text the
    /// catalogue gives and is left empty when none is passed. For an Enumerator parameter such as
    /// Mode or CollinearityAnalysis, the value holds the bracketed list of choices instead.
    /// </summary>
    private static (ParameterType, string, string) P(ParameterType type, string name, string value = "") => (type, name, value);

    /// <summary>
    /// Shorthand for a class that is a single setting of one parent: one parent name, the Boolean
    /// arguments fixed to true and false, and one declaration of exactly one parameter. The
    /// Calculation settings, CenteredInMiddle, Z and Origin are built this way. Names are compared
    /// ignoring case, so the lower-case dynamicLambda still matches a lookup for DynamicLambda.
    /// </summary>
    private static ClassInfo Property(string objectClass, string parent, ParameterType type, string name, string value) =>
        new(objectClass, [parent], true, false, [new DeclarationInfo([P(type, name, value)])]);

    /// <summary>The paragraphs that hold the pattern and its instrument: Experimental and its two other names.</summary>
    private static readonly string[] Experimentals = ["Experimental", "Data", "Simulation"];

    /// <summary>["label"] x y z occupancy [Uiso]: the forms of an atom line and of a Site.</summary>
    private static DeclarationInfo[] Position() =>
    [
        new([P(ParameterType.Decimal, "x"), P(ParameterType.Decimal, "y"), P(ParameterType.Decimal, "z"), P(ParameterType.Decimal, "occupancy")]),
        new([P(ParameterType.Decimal, "x"), P(ParameterType.Decimal, "y"), P(ParameterType.Decimal, "z"), P(ParameterType.Decimal, "occupancy"), P(ParameterType.Decimal, "Uiso")]),
        new([P(ParameterType.String, "label"), P(ParameterType.Decimal, "x"), P(ParameterType.Decimal, "y"), P(ParameterType.Decimal, "z"), P(ParameterType.Decimal, "occupancy")]),
        new([P(ParameterType.String, "label"), P(ParameterType.Decimal, "x"), P(ParameterType.Decimal, "y"), P(ParameterType.Decimal, "z"), P(ParameterType.Decimal, "occupancy"), P(ParameterType.Decimal, "Uiso")]),
    ];

    /// <summary>Every class, in catalogue order; a class that may stand under different parents may appear more than once.</summary>
    public static ClassInfo[] Classes { get; } =
    [
        // The pattern: its data files (none for a Simulation, whose grid is its Interval), its instrument and its phases (054 InscriptionReader).
        new("Experimental", [], false, true, [new DeclarationInfo([P(ParameterType.String, "file")], 1, -1)]),
        new("Data", [], false, true, [new DeclarationInfo([P(ParameterType.String, "file")], 1, -1)]),
        new("Simulation", [], false, true, []),
        new("Lambda", Experimentals, false, true, [new DeclarationInfo([P(ParameterType.Decimal, "lambda")])]),
        new("Monochromator", Experimentals, false, false, [new DeclarationInfo([P(ParameterType.Decimal, "cos2theta")])]),
        new("VariableSlit", Experimentals, true, false, [new DeclarationInfo([P(ParameterType.Boolean, "variableSlit", "false")])]),
        new("BackgroundFile", Experimentals, false, true, [new DeclarationInfo([P(ParameterType.String, "file")])]),
        // The profile: FWHM² = U tan²θ + V tanθ + W + P/cos²θ with η = eta0 + eta1·2θ + eta2·(2θ)², or Thompson-Cox-Hastings X Y,
        // or a single peak's fwhm eta; the defaults are the seed of the profile fits (018/057 ProfileFitScriptBuilder).
        new("psVoigt", [.. Experimentals, "Phase", "ReflectionXI"], false, false,
        [
            new DeclarationInfo([P(ParameterType.Decimal, "U", "0.00001"), P(ParameterType.Decimal, "V", "-0.00001"), P(ParameterType.Decimal, "W", "0.00001"), P(ParameterType.Decimal, "P", "0"),
                P(ParameterType.Decimal, "eta0", "0.1"), P(ParameterType.Decimal, "eta1", "0"), P(ParameterType.Decimal, "eta2", "0")]),
            new DeclarationInfo([P(ParameterType.Decimal, "U", "0.00001"), P(ParameterType.Decimal, "V", "-0.00001"), P(ParameterType.Decimal, "W", "0.00001"), P(ParameterType.Decimal, "P", "0"),
                P(ParameterType.Decimal, "X", "0"), P(ParameterType.Decimal, "Y", "0")]),
            new DeclarationInfo([P(ParameterType.Decimal, "fwhm"), P(ParameterType.Decimal, "eta")]),
        ]),
        new("Chebyshev", Experimentals, false, false, [new DeclarationInfo([P(ParameterType.Decimal, "c")], 1, 40)]),
        new("Polynomial", Experimentals, false, false, [new DeclarationInfo([P(ParameterType.Decimal, "c")], 1, 40)]),
        Property("CenteredInMiddle", "Polynomial", ParameterType.Boolean, "centeredInMiddle", "false"),
        new("CosineFourier", Experimentals, false, false, [new DeclarationInfo([P(ParameterType.Decimal, "c")], 1, 40)]),
        new("CagliotiFWHM", Experimentals, false, false,
        [
            new DeclarationInfo([P(ParameterType.Decimal, "U", "0.00001"), P(ParameterType.Decimal, "V", "-0.00001"), P(ParameterType.Decimal, "W", "0.00001")]),
            new DeclarationInfo([P(ParameterType.Decimal, "U", "0.00001"), P(ParameterType.Decimal, "V", "-0.00001"), P(ParameterType.Decimal, "W", "0.00001"), P(ParameterType.Decimal, "P", "0")]),
        ]),
        new("Temperature", Experimentals, false, false, [new DeclarationInfo([P(ParameterType.Decimal, "kelvin")])]),
        new("Zero", Experimentals, false, false, [new DeclarationInfo([P(ParameterType.Decimal, "zero")])]),
        new("Displacement", Experimentals, false, false, [new DeclarationInfo([P(ParameterType.Decimal, "displacement")])]),
        new("Interval", Experimentals, false, false,
        [
            new DeclarationInfo([P(ParameterType.Decimal, "from"), P(ParameterType.Decimal, "to"), P(ParameterType.Decimal, "step")]),
            new DeclarationInfo([P(ParameterType.Decimal, "from"), P(ParameterType.Decimal, "to"), P(ParameterType.Decimal, "step"), P(ParameterType.String, "file")]),
        ]),
        new("IncidentAngle", Experimentals, false, false, [new DeclarationInfo([P(ParameterType.Decimal, "angle")])]),

        // A phase: its scale, own source and profile, single peaks, cell, preferred orientation and microstructure.
        new("Phase", Experimentals, false, true, [new DeclarationInfo([P(ParameterType.String, "label")])]),
        new("Scale", ["Phase"], false, false, [new DeclarationInfo([P(ParameterType.Decimal, "scale", "1")])]),
        new("ReflectionXI", ["Phase"], false, true, [new DeclarationInfo([P(ParameterType.Decimal, "twotheta"), P(ParameterType.Decimal, "area")])]),
        new("MarchDollase", ["Phase"], false, false,
        [
            new DeclarationInfo([P(ParameterType.ArrayInteger, "[u v w]"), P(ParameterType.Decimal, "ratio")]),
            new DeclarationInfo([P(ParameterType.ArrayInteger, "[u v w]"), P(ParameterType.Decimal, "ratio"), P(ParameterType.Decimal, "fraction")]),
        ]),
        new("POSphericalHarmonic", ["Phase"], false, false, [new DeclarationInfo([P(ParameterType.Decimal, "c")], 1, 200)]),
        new("VoigtianSize", ["Phase"], false, false, [new DeclarationInfo([P(ParameterType.Decimal, "size"), P(ParameterType.Decimal, "eta")])]),
        new("VoigtianStrain", ["Phase"], false, false, [new DeclarationInfo([P(ParameterType.Decimal, "strain"), P(ParameterType.Decimal, "eta")])]),
        new("Fault", ["Phase"], false, false, [new DeclarationInfo([P(ParameterType.Decimal, "alpha"), P(ParameterType.Decimal, "beta")])]),

        // The cell: its space group and the lattice parameters its system takes (a α for a rhombohedral group), its atoms
        // (an element symbol as the class word, AtomSymbol here), shared sites and rigid bodies.
        new("Cell", ["Phase"], false, false,
        [
            new DeclarationInfo([P(ParameterType.String, "spacegroup"), P(ParameterType.Decimal, "a")]),
            new DeclarationInfo([P(ParameterType.String, "spacegroup"), P(ParameterType.Decimal, "a"), P(ParameterType.Decimal, "c")]),
            new DeclarationInfo([P(ParameterType.String, "spacegroup"), P(ParameterType.Decimal, "a"), P(ParameterType.Decimal, "b"), P(ParameterType.Decimal, "c")]),
            new DeclarationInfo([P(ParameterType.String, "spacegroup"), P(ParameterType.Decimal, "a"), P(ParameterType.Decimal, "b"), P(ParameterType.Decimal, "c"), P(ParameterType.Decimal, "beta")]),
            new DeclarationInfo([P(ParameterType.String, "spacegroup"), P(ParameterType.Decimal, "a"), P(ParameterType.Decimal, "b"), P(ParameterType.Decimal, "c"),
                P(ParameterType.Decimal, "alpha"), P(ParameterType.Decimal, "beta"), P(ParameterType.Decimal, "gamma")]),
        ]),
        Property("Z", "Cell", ParameterType.Integer, "z", ""),
        new("AtomSymbol", ["Cell"], false, true, Position()),
        new("Site", ["Cell"], false, true, Position()),
        new("SiteElement", ["Site"], false, true, [new DeclarationInfo([P(ParameterType.Decimal, "fraction")])]),
        new("Uanis", ["AtomSymbol", "Site"], false, false,
            [new DeclarationInfo([P(ParameterType.Decimal, "U11"), P(ParameterType.Decimal, "U22"), P(ParameterType.Decimal, "U33"), P(ParameterType.Decimal, "U12"), P(ParameterType.Decimal, "U13"), P(ParameterType.Decimal, "U23")])]),
        new("RigidBody", ["Cell"], false, true, [new DeclarationInfo([P(ParameterType.String, "name")])]),
        Property("Origin", "RigidBody", ParameterType.String, "label", ""),
        new("Rotation", ["RigidBody"], true, false, [new DeclarationInfo([P(ParameterType.Decimal, "rx"), P(ParameterType.Decimal, "ry"), P(ParameterType.Decimal, "rz")])]),
        new("Shift", ["RigidBody"], true, false, [new DeclarationInfo([P(ParameterType.Decimal, "sx"), P(ParameterType.Decimal, "sy"), P(ParameterType.Decimal, "sz")])]),
        new("Distortion", ["RigidBody"], true, false,
        [
            new DeclarationInfo([P(ParameterType.Decimal, "s")]),
            new DeclarationInfo([P(ParameterType.Decimal, "e1"), P(ParameterType.Decimal, "e2"), P(ParameterType.Decimal, "e3"), P(ParameterType.Decimal, "e4"), P(ParameterType.Decimal, "e5"), P(ParameterType.Decimal, "e6")]),
        ]),
        new("ReferenceCell", ["RigidBody"], true, false,
            [new DeclarationInfo([P(ParameterType.Decimal, "a"), P(ParameterType.Decimal, "b"), P(ParameterType.Decimal, "c"), P(ParameterType.Decimal, "alpha"), P(ParameterType.Decimal, "beta"), P(ParameterType.Decimal, "gamma")])]),
        new("Members", ["RigidBody"], true, true, [new DeclarationInfo([P(ParameterType.String, "label")], 1, -1)]),
        new("MemberImage", ["RigidBody"], true, true, [new DeclarationInfo([P(ParameterType.String, "label"), P(ParameterType.String, "image")])]),

        // Calculation: the least-squares refinement and its settings (033 Calculation).
        new("Calculation", [], false, false, []),
        Property("Cycles", "Calculation", ParameterType.Integer, "cycles", "15"),
        Property("IsDualSideDerivate", "Calculation", ParameterType.Boolean, "isDualSideDerivate", "false"),
        Property("Mode", "Calculation", ParameterType.Enumerator, "mode", "[marquardt, damping, none, lm_BFGS, lm_SR1]"),
        Property("IsRapidRecalcule", "Calculation", ParameterType.Boolean, "isRapidRecalcule", "false"),
        Property("IsCalculeProfileInPeak", "Calculation", ParameterType.Boolean, "isCalculeProfileInPeak", "false"),
        Property("dynamicLambda", "Calculation", ParameterType.Boolean, "dynamicLambda", "false"),
        Property("HighCorrelation", "Calculation", ParameterType.Boolean, "highCorrelation", "false"),
        Property("HighCorrelationLimit", "Calculation", ParameterType.Decimal, "highCorrelationLimit", "1"),
        Property("Tolerance", "Calculation", ParameterType.Decimal, "tolerance", "1e-9"),
        Property("IsFinalPolish", "Calculation", ParameterType.Boolean, "isFinalPolish", "false"),
        Property("RestraintWeight", "Calculation", ParameterType.Decimal, "restraintWeight", "1"),
        Property("CollinearityAnalysis", "Calculation", ParameterType.Enumerator, "collinearityAnalysis", "[off, reactive, preventive]"),

        // Restraint: a penalty ((expression - target) / sigma)^2 added to the sum of squares (033 Restraint).
        new("Restraint", ["Calculation"], false, true,
        [
            new DeclarationInfo([P(ParameterType.Decimal, "expression"), P(ParameterType.Decimal, "target"), P(ParameterType.Decimal, "sigma")]),
            new DeclarationInfo([P(ParameterType.Decimal, "expression"), P(ParameterType.Decimal, "target"), P(ParameterType.Decimal, "sigma"), P(ParameterType.String, "label")]),
        ]),

        // The instrument (fundamental-parameters) objects a diffractometer export writes: the source lines and the beam's
        // polarization and filter under the Experimental; the profile and sample aberrations, lengths over the radius and
        // angles in degrees, under the Experimental or its Phase (a Phase's own ones hold for it).
        new("Radiation", Experimentals, false, true,
        [
            new DeclarationInfo([P(ParameterType.Decimal, "lambda")]),
            new DeclarationInfo([P(ParameterType.Decimal, "lambda"), P(ParameterType.Decimal, "intensity")]),
        ]),
        // A phase's own source, in place of the Experimental's.
        new("Radiation", ["Phase"], false, true,
        [
            new DeclarationInfo([P(ParameterType.Decimal, "lambda")]),
            new DeclarationInfo([P(ParameterType.Decimal, "lambda"), P(ParameterType.Decimal, "intensity")]),
        ]),
        new("LorentzWavelength", ["Radiation"], false, true, [new DeclarationInfo([P(ParameterType.Decimal, "lambda"), P(ParameterType.Decimal, "width")])]),
        new("PsvoigtWavelength", ["Radiation"], false, true, [new DeclarationInfo([P(ParameterType.Decimal, "lambda"), P(ParameterType.Decimal, "width"), P(ParameterType.Decimal, "eta")])]),
        new("MonochromatorTwoTheta", Experimentals, false, false, [new DeclarationInfo([P(ParameterType.Decimal, "twotheta")])]),
        new("Polarization", Experimentals, false, false, [new DeclarationInfo([P(ParameterType.Decimal, "polarization")])]),
        new("Filter", Experimentals, false, true,
        [
            new DeclarationInfo([P(ParameterType.String, "element"), P(ParameterType.Decimal, "thickness")]),
            new DeclarationInfo([P(ParameterType.String, "element"), P(ParameterType.Decimal, "thickness"), P(ParameterType.Decimal, "stepintensity")]),
        ]),
        new("TubeTails", [.. Experimentals, "Phase"], false, false,
            [new DeclarationInfo([P(ParameterType.Decimal, "sourcewidth"), P(ParameterType.Decimal, "lefttail"), P(ParameterType.Decimal, "righttail"), P(ParameterType.Decimal, "tailheight")])]),
        new("TargetWidth", [.. Experimentals, "Phase"], false, false, [new DeclarationInfo([P(ParameterType.Decimal, "wtar")])]),
        new("EquatorialDivergence", [.. Experimentals, "Phase"], false, false,
        [
            new DeclarationInfo([P(ParameterType.Decimal, "alphadiv")]),
            new DeclarationInfo([P(ParameterType.Decimal, "alphadiv"), P(ParameterType.Decimal, "lsample")]),
        ]),
        new("LPSDContinuousScan", [.. Experimentals, "Phase"], false, false,
        [
            new DeclarationInfo([P(ParameterType.Decimal, "alphadiv"), P(ParameterType.Decimal, "viewangle")]),
            new DeclarationInfo([P(ParameterType.Decimal, "alphadiv"), P(ParameterType.Decimal, "viewangle"), P(ParameterType.Decimal, "lsample")]),
        ]),
        new("LPSDDefocusing", [.. Experimentals, "Phase"], false, false,
        [
            new DeclarationInfo([P(ParameterType.Decimal, "alphadiv"), P(ParameterType.Decimal, "viewangle"), P(ParameterType.Decimal, "innerangle")]),
            new DeclarationInfo([P(ParameterType.Decimal, "alphadiv"), P(ParameterType.Decimal, "viewangle"), P(ParameterType.Decimal, "innerangle"), P(ParameterType.Decimal, "lsample")]),
        ]),
        new("ReceivingSlitWidth", [.. Experimentals, "Phase"], false, false, [new DeclarationInfo([P(ParameterType.Decimal, "wslitrec")])]),
        new("AxialDivergence", [.. Experimentals, "Phase"], false, false, [new DeclarationInfo([P(ParameterType.Decimal, "lAxial")])]),
        new("AxialDivergenceFull", [.. Experimentals, "Phase"], false, false,
            [new DeclarationInfo([P(ParameterType.Decimal, "lx"), P(ParameterType.Decimal, "ls"), P(ParameterType.Decimal, "lr"), P(ParameterType.Decimal, "alphaI"), P(ParameterType.Decimal, "alphaD")])]),
        new("Transparency", [.. Experimentals, "Phase"], false, false,
        [
            new DeclarationInfo([P(ParameterType.Decimal, "mu")]),
            new DeclarationInfo([P(ParameterType.Decimal, "mu"), P(ParameterType.Decimal, "radius"), P(ParameterType.Decimal, "thickness")]),
        ]),
        new("Tilt", [.. Experimentals, "Phase"], false, false, [new DeclarationInfo([P(ParameterType.Decimal, "delt")])]),
        new("Defocusing", [.. Experimentals, "Phase"], false, false, [new DeclarationInfo([P(ParameterType.Decimal, "delR")])]),
        new("Capillary", [.. Experimentals, "Phase"], false, false,
        [
            new DeclarationInfo([P(ParameterType.Decimal, "mur")]),
            new DeclarationInfo([P(ParameterType.Decimal, "mur"), P(ParameterType.Decimal, "displ"), P(ParameterType.Decimal, "dispv")]),
        ]),
    ];

    /// <summary>The first class of that name (ignoring case); null when the language has none.</summary>
    public static ClassInfo? GetClassInfo(string objectClass) =>
        Classes.FirstOrDefault(c => string.Equals(c.ObjectClass, objectClass, StringComparison.OrdinalIgnoreCase));

    /// <summary>Every class entry of that name (ignoring case), one per place it may stand.</summary>
    public static IReadOnlyList<ClassInfo> GetClassInfos(string objectClass) =>
        string.IsNullOrWhiteSpace(objectClass) ? [] :
        Classes.Where(c => string.Equals(c.ObjectClass, objectClass.Trim(), StringComparison.OrdinalIgnoreCase)).ToArray();
}
