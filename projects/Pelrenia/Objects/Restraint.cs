/*
 * Defines the restraint object: a parameter layout of expression, target, sigma and an optional
 * label, a verification step that reports a non-positive sigma, and conversion into a
 * RestraintTerm record. RestraintEvaluation carries the computed value, residual and contribution
 * for one restraint.
 */
using System.Globalization;
using Pelrenia.Enumerators;
using Pelrenia.Math.Nodes;

namespace Pelrenia.Objects;

public sealed class Restraint : ObjectBase
{
    /// <summary>
    /// One layout with four slots: sigma may not be null, and the label must be a string or null.
    /// </summary>
    private static readonly PropertyType[][] _parametersType =
    [
        // Expression | Target | Sigma(; Label)
        [PropertyType.Any, PropertyType.Any, PropertyType.Any | PropertyType.NotNullable,
            PropertyType.String | PropertyType.Nullable]
    ];

    private static readonly string[][] _parameterIdentifier = [["expression", "target", "sigma", "label"]];
    private static readonly (int, object, bool)[][] _parameterMin = [[(3, 0, true)]];
    private static readonly (int, bool[])[][] _parameterDependences = [[(2, [true]), (3, [true])]];

    public Restraint(ObjectFields fields) : base(fields) { }

    protected override PropertyType[][] ParametersType => _parametersType;
    protected override string[][] ParametersIdentifier => _parameterIdentifier;
    protected override (int index, object min, bool isInclude)[][] ParameterMin => _parameterMin;
    protected override (int index, bool[] dependencies)[][] ParameterDependences => _parameterDependences;

    /// <summary>
    /// The label falls back to "restraint_" plus the line number when the fourth parameter is
    /// missing, null, not a PropertyString or blank. The line number is formatted with the
    /// invariant culture.
    /// </summary>
    public string Label => Parameters is { Count: > 3 } && !Parameters[3].IsNull &&
                           Parameters[3] is PropertyString &&
                           !string.IsNullOrWhiteSpace(Parameters[3].ValueString)
        ? Parameters[3].ValueString
        : string.Create(CultureInfo.InvariantCulture, $"restraint_{Line}");

    public override void PreCalculateNode() { }

    protected override void VerifyProcess()
    {
        // With fewer than three parameters, sigma is not checked.
        if (Parameters is not { Count: >= 3 })
            return;
        var sigma = pools.EvaluateNode(Parameters[2].ValueDecimal);
        // Negating sigma > 0 also rejects NaN, which sigma <= 0 would let through.
        if (!(sigma > 0))
            ((IErrorSink)pools).ErrorsWrite(Line, 2220, ObjectClass,
                string.Create(CultureInfo.InvariantCulture, $"Restraint sigma must be more than 0: current {sigma}"));
    }

    /// <summary>
    /// Reads parameters 0 to 2 directly, so at least three must be present. Form is not set here
    /// and stays null.
    /// </summary>
    public RestraintTerm ToTerm() => new(Parameters[0].ValueDecimal, Parameters[1].ValueDecimal,
        Parameters[2].ValueDecimal, Label, Line);
}

public sealed record RestraintTerm(Node Expression, Node Target, Node Sigma, string Label, int Line)
{
    public const string ThermalForm = "thermal";
    /// <summary>
    /// Init-only, so Form can only be given when the record is created or copied with a
    /// with-expression.
    /// </summary>
    public string Form { get; init; }
}

public sealed record RestraintEvaluation(string Label, int Line, double Value, double Target,
    double Sigma, double Residual, double Contribution);
