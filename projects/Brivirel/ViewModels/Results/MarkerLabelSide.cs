namespace Brivirel.ViewModels.Results;

/// <summary>
/// The side of a marker its label is placed on.
/// </summary>
internal enum MarkerLabelSide
{
    /// <summary>
    /// Which side of its marker a label is drawn on.
    /// </summary>
    Right,
    Left,
}
