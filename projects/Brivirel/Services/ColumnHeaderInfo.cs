namespace Brivirel.Services;

/// <summary>Shell-owned column header value retaining the exact title plus operator-facing explanation.</summary>
public sealed class ColumnHeaderInfo
{
    /// <summary>
    /// The title may be empty but not null, while the tooltip must contain visible text.
    /// </summary>
    public ColumnHeaderInfo(string Title, string Text)
    {
        ArgumentNullException.ThrowIfNull(Title);
        ArgumentException.ThrowIfNullOrWhiteSpace(Text);
        this.Title = Title;
        Tooltip = Text;
    }

    public string Title { get; }
    public string Tooltip { get; }
    /// <summary>
    /// Returning the title lets list and header controls display the object directly.
    /// </summary>
    public override string ToString() => Title;
}
