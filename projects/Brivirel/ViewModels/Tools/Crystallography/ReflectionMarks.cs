using Pelrenia.CIF;

namespace Brivirel.ViewModels.Tools.Crystallography;

/// <summary>
/// The textual verdict on a reflection: absent by the cell, absent by the occupied sites,
/// nil structure factor, or allowed.
/// </summary>
public static class ReflectionMarks
{
    public const string SystematicAbsence = "Systematic absence";
    public const string SystematicAbsenceOfSites = "Systematic absence, occupied sites";
    public const string ZeroByStructure = "Zero by structure";
    /// <summary>
    /// Text returns these strings. Any status it does not list, including one added to
    /// ReflectionStatus later, falls to Allowed, so a new absence kind would read as allowed until
    /// it gets its own case here.
    /// </summary>
    public const string Allowed = "Allowed";

    /// <summary>The verdict text for the given status.</summary>
    public static string Text(ReflectionStatus status) => status switch
    {
        ReflectionStatus.AbsentGeneral => SystematicAbsence,
        ReflectionStatus.AbsentSpecial => SystematicAbsenceOfSites,
        ReflectionStatus.Weak => ZeroByStructure,
        _ => Allowed,
    };
}
