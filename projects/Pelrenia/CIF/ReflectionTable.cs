namespace Pelrenia.CIF;

/// <summary>
/// One reflection of a listing: its indices, its interplanar spacing, its
/// diffraction angle, its multiplicity, its squared structure factor and
/// its status with the reason for it.
/// </summary>
public sealed record ReflectionRow(
    int H,
    int K,
    int L,
    double D,
    double TwoTheta,
    int Multiplicity,
    double F2,
    ReflectionStatus Status,
    string Reason);

/// <summary>
/// A reflection listing: the diagnostics of the cell, the space group, the
/// bounds used and the rows.
/// </summary>
public sealed record ReflectionTable(
    IReadOnlyList<CellDiagnostic> Diagnostics,
    int SpaceGroupIndex,
    double DMin,
    double Lambda,
    IReadOnlyList<ReflectionRow> Rows) {

    /// <summary>
    /// Whether the listing was produced without any diagnostics.
    /// </summary>
    public bool Success => Diagnostics.Count == 0;
}
