using Pelrenia.Math.Nodes;

namespace Pelrenia.Objects;

/// <summary>The run-time state of a Pelrenia text: its variables, their values and the problems found.</summary>
public interface IPools
{
    /// <summary>The value of a node; NaN when it cannot be evaluated.</summary>
    double EvaluateNode(Node node);

    /// <summary>The lines of the text the pool reads, for error locations.</summary>
    void SetLines(List<string> lines);

    /// <summary>Reads a parameter token of the text into a node.</summary>
    Node ReadNode(string text, int line, int index);

    /// <summary>The variable of a pool key (no locking).</summary>
    Variable VariablesReadNotThreadSafe(int key);

    /// <summary>Recalculates the defined variables that depend, directly or not, on the variable of a key.</summary>
    void CalculeAllVariablesThatDependOf(int key);

    /// <summary>Records a problem of nodes that is not tied to one variable.</summary>
    void ProcessNodeProblemsWhitoutVariables(List<Node> nodes, string parameter, string objectLabel, byte errorType, int terminalLevel);
}

/// <summary>Where the objects of a Pelrenia text write their errors.</summary>
public interface IErrorSink
{
    void ErrorsWrite(int line, int code, string objectClass, string message);

    /// <summary>An error caused by the values of some nodes.</summary>
    void AddErrorNode(int terminalLevel, int line, int code, string objectClass, string message, List<Node> nodes);
}
