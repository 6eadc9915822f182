using Pelrenia.Enumerators;

namespace Pelrenia.Basic;

/// <summary>
/// One object class of the Pelrenia language: where it may stand, whether it is a property of its
/// parent, and the forms (declarations) of its parameters.
/// </summary>
public sealed class ClassInfo(string objectClass, string[] parents, bool isProperty, bool canMultipleDeclaration, DeclarationInfo[] declaration)
{
    public string ObjectClass { get; } = objectClass;

    /// <summary>The classes whose paragraph may hold it; empty for a root of the model.</summary>
    public string[] Parents { get; } = parents;

    /// <summary>True when it sets a property of its parent rather than adding an object.</summary>
    public bool IsProperty { get; } = isProperty;

    public bool CanMultipleDeclaration { get; } = canMultipleDeclaration;

    public DeclarationInfo[] Declaration { get; } = declaration;
}

/// <summary>
/// One form of an object's parameters: kind, name and value text of each (the default value, or
/// the word list of an enumerator), and how often the last one may repeat.
/// </summary>
public sealed class DeclarationInfo((ParameterType, string, string)[] parameters, int repeatLastMin = 0, int repeatLastMax = 0)
{
    public (ParameterType, string, string)[] Parameters { get; } = parameters;

    /// <summary>The fewest times the last parameter is written when it repeats.</summary>
    public int RepeatLastMin { get; } = repeatLastMin;

    /// <summary>The most times the last parameter is written (-1: no limit); 0 when it does not repeat.</summary>
    public int RepeatLastMax { get; } = repeatLastMax;

    /// <summary>The form as written, for example <c>expression target sigma [label]</c>.</summary>
    public override string ToString() => string.Join(" ", Parameters.Select((p, i) =>
        (i == Parameters.Length - 1 && RepeatLastMax != 0 ? p.Item2 + "..." : p.Item2)
        + (p.Item1 == ParameterType.Enumerator ? " " + p.Item3 : string.Empty)));
}
