using BaseLibrary.Numbers;

namespace Pelrenia.Math.Nodes;

/// <summary>A variable of the inscription in the results: its name, refined value with esd, whether it was fitted, where it is declared and its equation.</summary>
public sealed class ResultsVariable
{
    public string DisplayIdentifier { get; set; }

    public NumberESD Value { get; set; }

    public bool Fit { get; set; }

    /// <summary>The line of its declaration; 0 when it has none.</summary>
    public int Line { get; set; }

    /// <summary>The equation that defines it; empty for a value.</summary>
    public string Attribution { get; set; }

    /// <summary>Whether it is declared in line, as <c>(name = value)</c> in a parameter, rather than as its own variable.</summary>
    public bool IsImplicit { get; set; }
}
