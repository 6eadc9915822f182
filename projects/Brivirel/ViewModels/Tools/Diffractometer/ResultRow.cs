namespace Brivirel.ViewModels.Tools.Diffractometer;

/// <summary>
/// One row of an analysis result, ready to display and to copy.
/// </summary>
/// <param name="Group">The result group the row belongs to.</param>
/// <param name="Name">A short label for the quantity.</param>
/// <param name="Value">The value, already formatted for display.</param>
/// <param name="Unit">The unit of <paramref name="Value"/>, empty for a dimensionless one.</param>
/// <param name="Note">An intermediate the quantity depends on, or a scope note.</param>
/// <param name="Reference">The literature reference for the method behind the quantity.</param>
public sealed record ResultRow(
    string Group,
    string Name,
    string Value,
    string Unit,
    string Note = "",
    string Reference = "")
{
    /// <summary>Note and reference together, in the form they are displayed.</summary>
    public string Remark
        => Note.Length == 0
            ? Reference
            : Reference.Length == 0
                ? Note
                : Note + "; " + Reference;

    /// <summary>
    /// True when the two rows report the same quantity: the same name and unit under
    /// the same note and reference. The value is left out on purpose — it is what
    /// moves as the scan moves.
    /// </summary>
    internal bool IsSameQuantityAs(ResultRow other)
        => Group == other.Group
           && Name == other.Name
           && Unit == other.Unit
           && Note == other.Note
           && Reference == other.Reference;
}
