namespace Brivirel.Services;

/// <summary>
/// The first word being typed on a line: where it starts and the part typed before the caret.
/// </summary>
public readonly record struct PelreniaCodeCompletionContext(int StartOffset, string Prefix)
{
    /// <summary>Offset just after the typed prefix (the caret).</summary>
    public int EndOffset => StartOffset + Prefix.Length;
}
