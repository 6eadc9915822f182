using Pelrenia.CIF;

namespace Brivirel.ViewModels.Tools.Crystallography;

/// <summary>
/// One row of the hkl reflection list: a lattice plane of the cell with its spacing,
/// diffraction angle and status under the present cell content, space group and setting.
/// </summary>
public sealed record ReflectionListRow(
    string Hkl,
    string D,
    string TwoTheta,
    string Multiplicity,
    string F2,
    ReflectionStatus Status,
    string Reason)
{
    /// <summary>
    /// True where the reflection is absent by the cell or by the occupied sites.
    /// </summary>
    public bool IsSystematicAbsence =>
        Status is ReflectionStatus.AbsentGeneral or ReflectionStatus.AbsentSpecial;

    /// <summary>True where the structure factor modulus is nil by construction.</summary>
    public bool IsZeroByStructure => Status is ReflectionStatus.Weak;

    /// <summary>The verdict on the reflection as text.</summary>
    public string Mark => ReflectionMarks.Text(Status);
}
