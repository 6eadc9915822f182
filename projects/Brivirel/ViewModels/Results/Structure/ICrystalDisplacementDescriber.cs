namespace Brivirel.ViewModels.Results.Structure;

/// <summary>
/// Writes out an atom displacement from the named version of the data's displacement table
/// (S009 §4.4; S008 R119) — signed components in ucf, tensors, and the matching
/// eigen-components (R62, S007 §2.11).
/// </summary>
public interface ICrystalDisplacementDescriber
{
    /// <summary>
    /// The same atom gives different text for each table version, since every version is read
    /// separately.
    /// </summary>
    string DescribeDisplacement(int atomIndex, DisplacementVersion version);
}
