namespace Pelrenia.Enumerators;

/// <summary>The kind of a parameter in a declared form of a Pelrenia object.</summary>
public enum ParameterType
{
    /// <summary>A number, a variable or an expression.</summary>
    Decimal,
    Integer,
    Boolean,
    /// <summary>One word of a fixed list (the list is the parameter's value text).</summary>
    Enumerator,
    String,
    ArrayInteger
}
