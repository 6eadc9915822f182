using Pelrenia.ProcessCodeBasic.ProcessTextServices;

namespace Pelrenia.Objects;

/// <summary>
/// One object of a Pelrenia text as read (or as to be written): its class word, its parameter
/// tokens, its child objects and where it stands.
/// </summary>
public class ObjectFields(IPools pools, string objectClass, List<(NodeType Type, string Value, int Index)> parameters,
    List<ObjectFields> children, int line = 0, int level = 0)
{
    public IPools Pools { get; } = pools;

    public string ObjectClass { get; } = objectClass;

    public List<(NodeType Type, string Value, int Index)> Parameters { get; } = parameters ?? [];

    public List<ObjectFields> Children { get; } = children ?? [];

    public int Line { get; } = line;

    public int Level { get; } = level;

    /// <summary>The comment written after the object on its line, with its marker; null for none.</summary>
    public string Comment { get; init; }

    /// <summary>A line that holds only a comment (no class), with its marker.</summary>
    public static ObjectFields CreateTrivia(IPools pools, string comment, int line, ObjectLevel level = ObjectLevel.Low) =>
        new(pools, null, [], [], line, (int)level) { Comment = comment };
}

/// <summary>The depth an object is written at; Low is the top of the text.</summary>
public enum ObjectLevel
{
    Low
}
