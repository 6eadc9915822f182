using System.Globalization;
using Pelrenia.Math.Nodes;

namespace Pelrenia.Objects;

/// <summary>
/// The run-time state of a Pelrenia text: the variables by pool key, the nodes read from the
/// parameters, and the errors and node problems the objects report.
/// </summary>
public class Pools : IPools, IErrorSink
{
    private readonly SortedDictionary<int, Variable> variables = [];
    private readonly List<Error> errors = [];
    private readonly List<(List<Node> Nodes, string Parameter, string ObjectLabel, byte ErrorType)> nodeProblems = [];
    private int[] variableKeys = [];
    private readonly IPelreniaTextServices pelreniaTextServices;

    public Pools() : this(null)
    {
    }

    /// <summary>A pool whose declared variables are read with <paramref name="pelreniaTextServices"/> (the default ones when null).</summary>
    public Pools(IPelreniaTextServices pelreniaTextServices) =>
        this.pelreniaTextServices = pelreniaTextServices ?? new PelreniaTextServices();

    /// <summary>The lines of the text the pool reads, for error locations.</summary>
    public List<string> Lines { get; private set; } = [];

    public void SetLines(List<string> lines) => Lines = lines ?? [];

    /// <summary>A file of bond valence parameters the cell's sums read; null for the built-in table.</summary>
    public string BondValenceTablePath { get; set; }

    /// <summary>The pool keys of the variables, in key order (after <see cref="VariablesProcessKeyList"/>).</summary>
    public int[] VariableKeys => variableKeys;

    /// <summary>Adds a variable under its pool key; false when the key is taken.</summary>
    public bool VariablesTryAdd(Variable variable)
    {
        if (!variables.TryAdd(variable.IndexPoolVar, variable)) return false;
        VariablesProcessKeyList();
        return true;
    }

    public void VariablesProcessKeyList() => variableKeys = [.. variables.Keys];

    public bool VariablesIsNull(int key) => !variables.TryGetValue(key, out Variable v) || v is null;

    public Variable VariablesRead(int key) => variables[key];

    public Variable VariablesReadNotThreadSafe(int key) => variables[key];

    public IReadOnlyDictionary<int, Variable> VariablesRead() => variables;

    /// <summary>Recalculates every defined variable, in key order.</summary>
    public void CalculeAllVariables()
    {
        foreach (Variable v in variables.Values) v.Calculate();
    }

    public void CalculeAllVariablesThatDependOf(int key)
    {
        if (!variables.TryGetValue(key, out Variable changed)) return;
        // Definitions are recalculated in key order; a definition that names a variable of a later
        // key takes another pass, so the passes repeat until no value moves.
        for (int pass = 0; pass <= variables.Count; pass++)
        {
            bool moved = false;
            foreach (Variable v in variables.Values)
            {
                if (!DependsOn(v, changed)) continue;
                double before = v.GetValue();
                v.Calculate();
                moved |= !before.Equals(v.GetValue());
            }
            if (!moved) break;
        }
    }

    private static bool DependsOn(Variable v, Variable target)
    {
        var seen = new HashSet<Variable>(ReferenceEqualityComparer.Instance);
        var stack = new Stack<Variable>(v.VariablesDependent ?? []);
        while (stack.Count > 0)
        {
            Variable d = stack.Pop();
            if (ReferenceEquals(d, target)) return true;
            if (seen.Add(d)) foreach (Variable e in d.VariablesDependent ?? []) stack.Push(e);
        }
        return false;
    }

    public double EvaluateNode(Node node)
    {
        if (node is null) return double.NaN;
        try
        {
            return node.GetValue();
        }
        catch (ArithmeticException)
        {
            return double.NaN;
        }
    }

    public void ErrorsWrite(int line, int code, string objectClass, string message) =>
        errors.Add(new Error { Line = line, Code = code, ObjectClass = objectClass ?? string.Empty, MessageError = message ?? string.Empty,
            MessageObject = line >= 1 && line <= Lines.Count ? Lines[line - 1].Trim() : string.Empty });

    public void AddErrorNode(int terminalLevel, int line, int code, string objectClass, string message, List<Node> nodes) =>
        ErrorsWrite(line, code, objectClass, message);

    /// <summary>The errors written so far, in order.</summary>
    public IReadOnlyList<Error> ErrorsRead() => [.. errors];

    public int ErrorsCount() => errors.Count;

    public void ErrorsClear() => errors.Clear();

    public void ProcessNodeProblemsWhitoutVariables(List<Node> nodes, string parameter, string objectLabel, byte errorType, int terminalLevel) =>
        nodeProblems.Add((nodes, parameter, objectLabel, errorType));

    public int NodesProblemWithoutVariablesCount() => nodeProblems.Count;

    /// <summary>
    /// Reads a parameter token into a node: a number (<c>@</c> or <c>!</c> before it makes it a refined
    /// variable of its own, <c>#</c> a fixed one), a variable name, or an expression of
    /// numbers, variables, <c>+ - * / ^</c>, parentheses and the functions of <see cref="Node.Functions"/>.
    /// </summary>
    public Node ReadNode(string text, int line, int index)
    {
        var reader = new ExpressionReader(this, text);
        Node node = reader.Read();
        node.Line = line;
        node.IndexParameter = index;
        return node;
    }

    /// <summary>
    /// Reads a declared variable's value (<c>@</c>, <c>!</c> refined, <c>!</c> one by one; plain or <c>#</c> fixed; an esd
    /// in braces ignored) or its definition. A definition naming a variable not yet there is left unread until
    /// <see cref="Variable.ProcessDependence"/>, after which it is an error.
    /// </summary>
    public void BuildNode(Variable variable)
    {
        VariableFields fields = variable.Fields;
        if (fields is null) return;
        if (fields.Value is not null)
        {
            string number = fields.Value;
            int brace = number.IndexOf('{');
            if (brace > 0) number = number[..brace];
            bool? isNumber = pelreniaTextServices.IsNumber(number, 0);
            string digits = number.TrimStart('@', '!', '#');
            if (isNumber == false || !double.TryParse(digits, NumberStyles.Float, CultureInfo.InvariantCulture, out double declared))
            {
                ErrorsWrite(fields.Line, 1241, fields.Identifier, $"'{fields.Value}' is no number");
                return;
            }
            variable.Define(declared, isNumber is null);
            variable.OneByOneFit = number.StartsWith('!');
            return;
        }
        try
        {
            variable.Define(ReadNode(fields.Equation ?? string.Empty, fields.Line, -1));
        }
        catch (FormatException e)
        {
            if (variable.IsDependenceProcessed) ErrorsWrite(fields.Line, 1242, fields.Identifier, e.Message);
        }
    }

    internal Variable FindVariable(string identifier) =>
        variables.Values.FirstOrDefault(v => string.Equals(v.Identifier, identifier, StringComparison.Ordinal));

    private sealed class ExpressionReader(Pools pools, string text)
    {
        private int pos;

        public Node Read()
        {
            Node node = Sum();
            Skip();
            if (pos != text.Length) throw new FormatException($"Unexpected '{text[pos]}' in '{text}'.");
            return node;
        }

        private void Skip()
        {
            while (pos < text.Length && char.IsWhiteSpace(text[pos])) pos++;
        }

        private bool Take(char c)
        {
            Skip();
            if (pos < text.Length && text[pos] == c) { pos++; return true; }
            return false;
        }

        private Node Sum()
        {
            Node left = Product();
            while (true)
            {
                if (Take('+')) left = new Node("+", left, Product());
                else if (Take('-')) left = new Node("-", left, Product());
                else return left;
            }
        }

        private Node Product()
        {
            Node left = Power();
            while (true)
            {
                if (Take('*')) left = new Node("*", left, Power());
                else if (Take('/')) left = new Node("/", left, Power());
                else return left;
            }
        }

        private Node Power()
        {
            Node left = Unary();
            return Take('^') ? new Node("^", left, Power()) : left;
        }

        private Node Unary()
        {
            if (Take('-')) return new Node("neg", Unary());
            if (Take('+')) return Unary();
            return Primary();
        }

        private Node Primary()
        {
            Skip();
            if (Take('('))
            {
                Node inner = Sum();
                if (!Take(')')) throw new FormatException($"Missing ')' in '{text}'.");
                return inner;
            }
            if (pos >= text.Length) throw new FormatException($"Missing value in '{text}'.");

            char marker = text[pos];
            if (marker is '@' or '#' or '!')
            {
                pos++;
                double value = Number();
                // A marked number is a variable of its own, under a key below every declared one.
                int key = pools.variables.Count == 0 ? -1 : System.Math.Min(-1, pools.variables.Keys.First() - 1);
                var variable = new Variable($"{marker}{value.ToString(CultureInfo.InvariantCulture)}", value, marker != '#');
                variable.SetIndexPool(key);
                pools.VariablesTryAdd(variable);
                return variable;
            }
            if (char.IsDigit(marker) || marker == '.') return new Node(Number());

            int start = pos;
            while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_')) pos++;
            if (start == pos) throw new FormatException($"Unexpected '{marker}' in '{text}'.");
            string name = text[start..pos];
            if (Take('('))
            {
                var arguments = new List<Node> { Sum() };
                while (Take(',')) arguments.Add(Sum());
                if (!Take(')')) throw new FormatException($"Missing ')' after {name} in '{text}'.");
                if (!Node.Functions.Contains(name, StringComparer.OrdinalIgnoreCase)) throw new FormatException($"Unknown function '{name}'.");
                return new Node(name, [.. arguments]);
            }
            return pools.FindVariable(name) ?? throw new FormatException($"Unknown variable '{name}'.");
        }

        private double Number()
        {
            int start = pos;
            while (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.'
                   || ((text[pos] is 'e' or 'E') && pos + 1 < text.Length && (char.IsDigit(text[pos + 1]) || text[pos + 1] is '-' or '+'))
                   || ((text[pos] is '-' or '+') && pos > start && text[pos - 1] is 'e' or 'E')))
                pos++;
            if (!double.TryParse(text[start..pos], NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                throw new FormatException($"'{text[start..pos]}' is no number.");
            // An esd in braces after a number, as a run writes it back ("@5.43{±0.0001}"), is ignored.
            if (pos < text.Length && text[pos] == '{' && text.IndexOf('}', pos) is > 0 and int end) pos = end + 1;
            return value;
        }
    }
}
