using Pelrenia.Math.Nodes;

namespace Pelrenia.Objects;

/// <summary>The value of a parameter or property of a Pelrenia object; null when the text left it out.</summary>
public abstract class PropertyBase
{
    public abstract bool IsNull { get; }

    /// <summary>The value as an expression node (numbers, variables, expressions).</summary>
    public virtual Node ValueDecimal => throw new InvalidOperationException($"{GetType().Name} holds no number.");

    public virtual string ValueString => throw new InvalidOperationException($"{GetType().Name} holds no text.");
}

public sealed class PropertyString(string value) : PropertyBase
{
    public override bool IsNull => value is null;

    public override string ValueString => value;
}

public sealed class PropertyDecimal(Node value) : PropertyBase
{
    public Node Value => value;

    public override bool IsNull => value is null;

    public override Node ValueDecimal => value;
}
