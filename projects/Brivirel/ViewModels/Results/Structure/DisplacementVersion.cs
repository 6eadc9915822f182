namespace Brivirel.ViewModels.Results.Structure;

/// <summary>
/// Version of the displacement table a description refers to (S009 §4.4, S008 R119).
/// </summary>
public enum DisplacementVersion
{
    /// <summary>
    /// Picks which version of the displacement table, total, thermal or static, a description
    /// reads.
    /// </summary>
    Total,

    Thermal,

    Static,
}
