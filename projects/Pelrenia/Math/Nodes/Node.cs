namespace Pelrenia.Math.Nodes;

/// <summary>
/// A node of a Pelrenia expression: a number, a variable, or an operator or function applied
/// to child nodes. Evaluating a node reads the current values of the variables it names.
/// </summary>
public class Node
{
    private readonly double constant;
    private readonly string operation;
    private readonly Node[] children;
    private IReadOnlyList<Variable> variablesDependent;

    /// <summary>A literal number.</summary>
    public Node(double value)
    {
        constant = value;
        children = [];
    }

    /// <summary>
    /// An operator or function of child nodes: <c>+ - * / ^</c>, <c>neg</c>, or one of
    /// <see cref="Functions"/>.
    /// </summary>
    public Node(string operation, params Node[] children)
    {
        if (!Operations.ContainsKey(operation))
            throw new ArgumentException($"Unknown operation '{operation}'.", nameof(operation));
        this.operation = operation;
        this.children = children;
    }

    protected Node()
    {
        children = [];
    }

    private static readonly Dictionary<string, Func<double[], double>> Operations = new(StringComparer.OrdinalIgnoreCase)
    {
        ["+"] = a => a[0] + a[1],
        ["-"] = a => a[0] - a[1],
        ["*"] = a => a[0] * a[1],
        ["/"] = a => a[0] / a[1],
        ["^"] = a => System.Math.Pow(a[0], a[1]),
        ["neg"] = a => -a[0],
        ["sqrt"] = a => System.Math.Sqrt(a[0]),
        ["exp"] = a => System.Math.Exp(a[0]),
        ["ln"] = a => System.Math.Log(a[0]),
        ["log"] = a => System.Math.Log10(a[0]),
        ["abs"] = a => System.Math.Abs(a[0]),
        ["sin"] = a => System.Math.Sin(a[0] * System.Math.PI / 180),
        ["cos"] = a => System.Math.Cos(a[0] * System.Math.PI / 180),
        ["tan"] = a => System.Math.Tan(a[0] * System.Math.PI / 180),
        ["asin"] = a => System.Math.Asin(a[0]) * 180 / System.Math.PI,
        ["acos"] = a => System.Math.Acos(a[0]) * 180 / System.Math.PI,
        ["atan"] = a => System.Math.Atan(a[0]) * 180 / System.Math.PI,
        ["min"] = a => System.Math.Min(a[0], a[1]),
        ["max"] = a => System.Math.Max(a[0], a[1]),
    };

    /// <summary>The functions an expression may call (angles in degrees).</summary>
    public static IEnumerable<string> Functions => Operations.Keys.Where(k => char.IsLetter(k[0]) && k != "neg");

    /// <summary>The line of the text the node was read from; -1 when it comes from no text.</summary>
    public int Line { get; set; } = -1;

    /// <summary>The position of the node among the parameters of its line; -1 when it is none.</summary>
    public int IndexParameter { get; set; } = -1;

    /// <summary>True for a variable the refinement fits.</summary>
    public virtual bool IsFit => false;

    /// <summary>The value of the node at the current values of its variables.</summary>
    public virtual double GetValue()
    {
        if (operation is null) return constant;
        var values = new double[children.Length];
        for (int i = 0; i < children.Length; i++) values[i] = children[i].GetValue();
        return Operations[operation](values);
    }

    /// <summary>The variables the node names directly (not through their own definitions); null when none.</summary>
    public virtual IReadOnlyList<Variable> VariablesDependent
    {
        get
        {
            if (variablesDependent is null && children.Length > 0)
            {
                var found = new List<Variable>();
                foreach (Node child in children)
                    if (child is Variable v) { if (!found.Contains(v)) found.Add(v); }
                    else if (child.VariablesDependent is { } inner)
                        foreach (Variable w in inner) if (!found.Contains(w)) found.Add(w);
                variablesDependent = found.Count > 0 ? found : null;
            }
            return variablesDependent;
        }
    }
}
