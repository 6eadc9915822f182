namespace Pelrenia.Objects;

/// <summary>
/// A variable declaration of a Pelrenia text, <c>name = value rest={min 0.1 max 4}</c> or
/// <c>name = equation</c>: where it is and what it says.
/// </summary>
public sealed class VariableFields
{
    public string Identifier { get; init; }

    /// <summary>The line of the declaration, from 1.</summary>
    public int Line { get; init; }

    /// <summary>Offset of the declaration in the text, and its length (the comment left out).</summary>
    public int Index { get; init; }

    public int Length { get; init; }

    /// <summary>The number given as value, with its marker and esd; null for an equation.</summary>
    public string Value { get; init; }

    /// <summary>The expression that defines the variable; null for a value.</summary>
    public string Equation { get; init; }

    /// <summary>The words and values of the restriction group (<c>min</c>, <c>max</c>); null without one.</summary>
    public List<string> RestType { get; init; }

    public List<string> RestValue { get; init; }
}
