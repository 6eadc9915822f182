using Pelrenia.Enumerators;

namespace Pelrenia.Basic;

/// <summary>
/// The catalogue of the Pelrenia language's object classes, as the engine's objects declare them
/// (a class's properties are classes of their own under it).
/// </summary>
public static class ClassList
{
    private static (ParameterType, string, string) P(ParameterType type, string name, string value = "") => (type, name, value);

    private static ClassInfo Property(string objectClass, string parent, ParameterType type, string name, string value) =>
        new(objectClass, [parent], true, false, [new DeclarationInfo([P(type, name, value)])]);

    /// <summary>Every class, in catalogue order; a class that may stand under different parents may appear more than once.</summary>
    public static ClassInfo[] Classes { get; } =
    [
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
        // angles in degrees, under the Phase.
        new("Radiation", ["Experimental"], false, true,
        [
            new DeclarationInfo([P(ParameterType.Decimal, "lambda")]),
            new DeclarationInfo([P(ParameterType.Decimal, "lambda"), P(ParameterType.Decimal, "intensity")]),
        ]),
        new("MonochromatorTwoTheta", ["Experimental"], false, false, [new DeclarationInfo([P(ParameterType.Decimal, "twotheta")])]),
        new("Polarization", ["Experimental"], false, false, [new DeclarationInfo([P(ParameterType.Decimal, "polarization")])]),
        new("Filter", ["Experimental"], false, true,
        [
            new DeclarationInfo([P(ParameterType.String, "element"), P(ParameterType.Decimal, "thickness")]),
            new DeclarationInfo([P(ParameterType.String, "element"), P(ParameterType.Decimal, "thickness"), P(ParameterType.Decimal, "stepintensity")]),
        ]),
        new("TubeTails", ["Phase"], false, false,
            [new DeclarationInfo([P(ParameterType.Decimal, "sourcewidth"), P(ParameterType.Decimal, "lefttail"), P(ParameterType.Decimal, "righttail"), P(ParameterType.Decimal, "tailheight")])]),
        new("TargetWidth", ["Phase"], false, false, [new DeclarationInfo([P(ParameterType.Decimal, "wtar")])]),
        new("EquatorialDivergence", ["Phase"], false, false,
        [
            new DeclarationInfo([P(ParameterType.Decimal, "alphadiv")]),
            new DeclarationInfo([P(ParameterType.Decimal, "alphadiv"), P(ParameterType.Decimal, "lsample")]),
        ]),
        new("LPSDContinuousScan", ["Phase"], false, false,
        [
            new DeclarationInfo([P(ParameterType.Decimal, "alphadiv"), P(ParameterType.Decimal, "viewangle")]),
            new DeclarationInfo([P(ParameterType.Decimal, "alphadiv"), P(ParameterType.Decimal, "viewangle"), P(ParameterType.Decimal, "lsample")]),
        ]),
        new("LPSDDefocusing", ["Phase"], false, false,
        [
            new DeclarationInfo([P(ParameterType.Decimal, "alphadiv"), P(ParameterType.Decimal, "viewangle"), P(ParameterType.Decimal, "innerangle")]),
            new DeclarationInfo([P(ParameterType.Decimal, "alphadiv"), P(ParameterType.Decimal, "viewangle"), P(ParameterType.Decimal, "innerangle"), P(ParameterType.Decimal, "lsample")]),
        ]),
        new("ReceivingSlitWidth", ["Phase"], false, false, [new DeclarationInfo([P(ParameterType.Decimal, "wslitrec")])]),
        new("AxialDivergence", ["Phase"], false, false, [new DeclarationInfo([P(ParameterType.Decimal, "lAxial")])]),
        new("AxialDivergenceFull", ["Phase"], false, false,
            [new DeclarationInfo([P(ParameterType.Decimal, "lx"), P(ParameterType.Decimal, "ls"), P(ParameterType.Decimal, "lr"), P(ParameterType.Decimal, "alphaI"), P(ParameterType.Decimal, "alphaD")])]),
        new("Transparency", ["Phase"], false, false,
        [
            new DeclarationInfo([P(ParameterType.Decimal, "mu")]),
            new DeclarationInfo([P(ParameterType.Decimal, "mu"), P(ParameterType.Decimal, "radius"), P(ParameterType.Decimal, "thickness")]),
        ]),
        new("Tilt", ["Phase"], false, false, [new DeclarationInfo([P(ParameterType.Decimal, "delt")])]),
        new("Defocusing", ["Phase"], false, false, [new DeclarationInfo([P(ParameterType.Decimal, "delR")])]),
        new("Capillary", ["Phase"], false, false,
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
