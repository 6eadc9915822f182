namespace Brivirel.ViewModels.Results;

/// <summary>
/// The shape a run-history item is drawn with.
/// </summary>
public enum RunHistoryShape
{
    /// <summary>
    /// Drawing shape of a run-history item; SmallCircle is its own value, apart from Circle.
    /// </summary>
    SmallCircle,
    Circle,
    Diamond,
    Square,
}
