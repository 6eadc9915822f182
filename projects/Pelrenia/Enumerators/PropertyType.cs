namespace Pelrenia.Enumerators;

/// <summary>
/// What a property or parameter of a Pelrenia object holds. The value kinds combine with the
/// <see cref="Nullable"/> and <see cref="NotNullable"/> flags.
/// </summary>
[Flags]
public enum PropertyType
{
    /// <summary>A number, an expression or a variable.</summary>
    Any = 1,
    String = 2,
    PropertyInteger = 4,
    PropertyBoolean = 8,
    PropertyDecimal = 16,
    PropertyEnumerator = 32,
    /// <summary>The parameter may be left out.</summary>
    Nullable = 1024,
    /// <summary>The parameter must be given.</summary>
    NotNullable = 2048
}
