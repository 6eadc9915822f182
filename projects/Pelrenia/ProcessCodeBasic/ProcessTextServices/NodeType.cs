namespace Pelrenia.ProcessCodeBasic.ProcessTextServices;

/// <summary>
/// The kind of a parameter token of a Pelrenia text. The code names some kinds by more than one
/// word; those words are the same kind.
/// </summary>
public enum NodeType
{
    /// <summary>A plain number.</summary>
    Number,
    Numeric = Number,
    PlainValue = Number,
    /// <summary>A number written with its refinement marker (<c>@</c> or <c>!</c> refined, <c>#</c> fixed).</summary>
    Real,
    /// <summary>A quoted text.</summary>
    Text,
    String = Text,
    ttText = Text,
    /// <summary>A literal constant of an expression.</summary>
    ByConstant,
    /// <summary>A named variable.</summary>
    ByVariable,
    /// <summary>An expression of other values.</summary>
    ByCalculation,
    Expression = ByCalculation,
    /// <summary>An expression whose derivative is taken through its variables.</summary>
    ByCalculationDerivative,
    /// <summary>A parenthesised group of values.</summary>
    List,
    Tuple = List
}
