using Pelrenia.Objects;

namespace Pelrenia.Math.Nodes;

/// <summary>
/// A named variable of a Pelrenia text: either a value (fitted or fixed) or defined by an
/// expression of other variables. The refinement moves fitted values by steps it can take back,
/// and perturbs them to take numerical derivatives.
/// </summary>
public class Variable : Node
{
    private double value;
    private double oldValue;
    private Node expression;

    /// <summary>A variable holding a value.</summary>
    public Variable(string identifier, double value, bool isFit = false)
    {
        Identifier = identifier;
        this.value = oldValue = value;
        fit = isFit;
    }

    /// <summary>A variable defined by an expression of other variables.</summary>
    public Variable(string identifier, Node expression)
    {
        Identifier = identifier;
        this.expression = expression;
        Calculate();
    }

    /// <summary>
    /// A variable declared in the text, explicitly on its own line or implicitly inside a parameter; its
    /// value or expression is read by <see cref="Pools.BuildNode"/>.
    /// </summary>
    public Variable(VariableFields fields)
    {
        Fields = fields;
        Identifier = fields.Identifier;
        IndexSinText = fields.Index;
        Length = fields.Length;
        value = oldValue = double.NaN;
    }

    public string Identifier { get; }

    /// <summary>The declaration the variable was read from; null for one made in code.</summary>
    public VariableFields Fields { get; }

    /// <summary>True once every variable of the text exists, so the names of the definition must resolve.</summary>
    public bool IsDependenceProcessed { get; private set; }

    /// <summary>Drops the definition's expression, to be read again by <see cref="Pools.BuildNode"/>.</summary>
    public void ClearDependence()
    {
        if (Fields?.Equation is not null) expression = null;
        IsDependenceProcessed = false;
    }

    /// <summary>Marks that all variables exist: the next reading of the definition reports the names it cannot resolve.</summary>
    public void ProcessDependence() => IsDependenceProcessed = true;

    /// <summary>Sets a declared value, refined or fixed.</summary>
    internal void Define(double declared, bool isFit)
    {
        value = oldValue = declared;
        fit = isFit;
    }

    /// <summary>Sets a declared definition and calculates it.</summary>
    internal void Define(Node definition)
    {
        expression = definition;
        Calculate();
    }

    /// <summary>The key of the variable in its pool.</summary>
    public int IndexPoolVar { get; private set; }

    /// <summary>Offset of the variable's declaration in the text; -1 when it has none.</summary>
    public int IndexSinText { get; set; } = -1;

    /// <summary>Length of the variable's declaration in the text.</summary>
    public int Length { get; set; }

    private bool fit;

    public override bool IsFit => fit && expression is null;

    /// <summary>True when the variable is refined one at a time rather than in the joint solve.</summary>
    public bool OneByOneFit { get; set; }

    /// <summary>The damping exponent of the variable's last steps; NaN when none.</summary>
    public double Lambda { get; set; } = double.NaN;

    /// <summary>True once the variable's derivatives were fully recalculated after a damped step.</summary>
    public bool JFullyRecalcule { get; set; }

    public void SetIndexPool(int index) => IndexPoolVar = index;

    public override double GetValue() => IsCalculeDerivative ? value + DeltaDeriv : value;

    /// <summary>The variables named by the definition; null for a value.</summary>
    public override IReadOnlyList<Variable> VariablesDependent => expression?.VariablesDependent;

    /// <summary>The fitted variables the definition depends on, directly or through other definitions.</summary>
    public IReadOnlyList<Variable> GetVariablesFitDependence()
    {
        var found = new List<Variable>();
        void Walk(Variable v, HashSet<Variable> seen)
        {
            foreach (Variable d in v.VariablesDependent ?? [])
            {
                if (!seen.Add(d)) continue;
                if (d.IsFit && !found.Contains(d)) found.Add(d);
                Walk(d, seen);
            }
        }
        Walk(this, new HashSet<Variable>(ReferenceEqualityComparer.Instance) { this });
        return found;
    }

    /// <summary>Recomputes a defined variable from its expression.</summary>
    public void Calculate()
    {
        if (expression is not null)
            value = expression.GetValue();
    }

    /// <summary>Moves the value by a step; <see cref="RestoreOldValue"/> takes the step back.</summary>
    public void UpdateDelta(double delta)
    {
        oldValue = value;
        value += delta;
    }

    public void RestoreOldValue() => value = oldValue;

    /// <summary>True while the value is read perturbed by <see cref="DeltaDeriv"/>.</summary>
    public bool IsCalculeDerivative { get; set; }

    /// <summary>The perturbation of the last <see cref="CalculeDeltaDerivative"/>.</summary>
    public double DeltaDeriv { get; private set; }

    /// <summary>
    /// Sets the perturbation for a numerical derivative: 1e-4 of the value, at least 1e-6;
    /// negative for the second side of a two-sided derivative.
    /// </summary>
    public void CalculeDeltaDerivative(bool negative)
    {
        double h = System.Math.Max(1e-6, System.Math.Abs(value) * 1e-4);
        DeltaDeriv = negative ? -h : h;
    }

    /// <summary>The derivative rows of the calculated data by this variable, one set per experimental.</summary>
    public DerivativeRows DerivY { get; } = new();

    public sealed class DerivativeRows
    {
        private readonly List<double[][]> rows = [];

        public double[][] this[int experimental]
        {
            get => experimental < rows.Count ? rows[experimental] : null;
            set
            {
                while (rows.Count <= experimental) rows.Add(null);
                rows[experimental] = value;
            }
        }
    }
}
