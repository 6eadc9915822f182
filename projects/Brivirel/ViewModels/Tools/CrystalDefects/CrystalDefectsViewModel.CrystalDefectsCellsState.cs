namespace Brivirel.ViewModels.Tools.CrystalDefects;

/// <summary>
/// An immutable snapshot of the crystal defects tool's "New crystal cell" group — the three
/// cell fields.
/// </summary>
public sealed record CrystalDefectsCellsState
{
    /// <summary>
    /// Gets the crystal cell <c>a</c> value.
    /// </summary>
    public int A { get; init; }

    /// <summary>
    /// Gets the crystal cell <c>b</c> value.
    /// </summary>
    public int B { get; init; }

    /// <summary>
    /// Gets the crystal cell <c>c</c> value.
    /// </summary>
    public int C { get; init; }
}
