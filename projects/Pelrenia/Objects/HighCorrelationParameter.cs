namespace Pelrenia.Objects;

/// <summary>
/// A parameter taking part in a high correlation, identified by its identifier, line and
/// index in the line.
/// </summary>
public sealed class HighCorrelationParameter
{
	public HighCorrelationParameter(string identifier, int line, int indexInLine, int order, double value)
	{
		// Values are stored as given; the constructor checks nothing and allows a null identifier.
		Identifier = identifier;
		Line = line;
		IndexInLine = indexInLine;
		Order = order;
		Value = value;
	}

	/// <summary>Identifier of the parameter.</summary>
	public string Identifier { get; }

	/// <summary>Line of the parameter.</summary>
	public int Line { get; }

	/// <summary>Index of the parameter in its line.</summary>
	public int IndexInLine { get; }

	/// <summary>Order of the parameter.</summary>
	public int Order { get; }

	/// <summary>Value of the parameter.</summary>
	public double Value { get; }
}
