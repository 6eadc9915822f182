namespace Brivirel.ViewModels.Results;

/// <summary>
/// A keyboard step through the run-history tree.
/// </summary>
internal enum RunHistoryMove
{
    /// <summary>
    /// Keyboard steps: Parent and FirstChild move across tree levels, while Up and Down stay among
    /// siblings.
    /// </summary>
    Parent,
    FirstChild,
    Up,
    Down,
}
